/*
 * Turns a component or collection description into the argument string for the interface tool.
 * Each public method branches on component type, vendor, tool type and often the parent's vendor.
 * It then picks a format template from the shared static Commands table and fills the numbered
 * placeholders with the component's fields. The builders keep no state between calls and never
 * read toolPath, which only the constructors set. Combinations that no branch covers yield an
 * empty string, so callers must treat "" as no command.
 */
using System;
using System.Collections.Generic;
using XmlParser;
using System.IO;

namespace Dorvilia.lib
{
    /// <summary>
    /// Builds argument strings for DorviliaInterfaceTool.exe from component and collection
    /// descriptions. The tool path is relative to the working directory unless a folder is passed
    /// in.
    /// </summary>
    class DorviliaInterfaceFunction
    {
        /// <summary>
        /// Field initializers run before either constructor body, so both constructors can combine
        /// this name.
        /// </summary>
        private string _toolName = "DorviliaInterfaceTool.exe";
        private string _packageDirectory = "ToolBox";
        /// <summary>
        /// Public and writable, so it can be replaced after construction.
        /// </summary>
        public string toolPath = "";

        public DorviliaInterfaceFunction()
        {
            // The default constructor gives "ToolBox\DorviliaInterfaceTool.exe", resolved against
            // the current directory.
            toolPath = Path.Combine(_packageDirectory, _toolName);
        }

        /// <summary>
        /// An absolute folder makes the result independent of the current directory, e.g.
        /// "C:\Tools" gives "C:\Tools\DorviliaInterfaceTool.exe".
        /// </summary>
        public DorviliaInterfaceFunction(string path)
        {
            toolPath = Path.Combine(path, _toolName);
        }
        // 不能用 Enumeration，因為會連續依序輸出
        private static readonly Dictionary<Command, string> Commands =
            new Dictionary<Command, string>
            {
                {Command.Version,"-v {0} {1} {2}"},
                {Command.UpdateHub,"-u {0} {1} {2} {3} {4}"},
                {Command.UpdateViaHub,"-u {0}_OLD {1} {2} {3} {4}"},
                {Command.UpdateViaHubPdOld,"-u {0}_OLD {1} {2} {3} {4} {5} {6}"},
                {Command.UpdatePd,"-u {0} {1} {2} {3}"},//{0}:MODEL,{1}:Vid,{2}:Pid,{3}:IMAGE,
                {Command.UpdateDevice,"-u {0} {1} {2} {3}"},
                {Command.VersionMstRtk,"-v {0} {1} {2} {3}"},
                {Command.UpdateMstRtk,"-u {0} {1} {2} {3} {4}"},
                {Command.VersionPdMstRtk,"-v {0} {1} {2} {3} {4}"},
                {Command.UpdatePdMstRtk,"-u {0} {1} {2} {3} {4} {5}"},//{0}:MODEL,{1}:Vid,{2}:Pid,{3}:HUB_LAYER,{4}:SLAVE_ADDR,{5}:IMAGE
                {Command.VersionMcu_1,"-v {0}_1 {1} {2}"},
                {Command.UpdateMcu_1,"-u {0}_1 {1} {2} {3}"},
                {Command.VersionCollectionVia,"-v COLLECTION_{0}"},
                {Command.UpdateCollectionVia,"-u COLLECTION_{0}"},
            };

        /// <summary>
        /// Keys into Commands; None has no entry there and no builder looks it up.
        /// </summary>
        public enum Command
        {
            None,
            Version,
            UpdateHub,
            UpdateViaHub,
            UpdateViaHubPdOld,
            UpdatePd,
            UpdateDevice,
            VersionMstRtk,
            UpdateMstRtk,
            VersionPdMstRtk,
            UpdatePdMstRtk,
            VersionMcu_1,
            UpdateMcu_1,
            VersionCollectionVia,
            UpdateCollectionVia
        }

        /// <summary>
        /// Only the "VIA" vendor is handled, and the match is case-sensitive; any other vendor
        /// returns "".
        /// </summary>
        public string GetReadCollectionCommand(Collection collection)
        {
            string cmd = "";
            switch (collection.Vendor)
            {
                case "VIA":

                    Commands.TryGetValue(Command.VersionCollectionVia, out cmd);

                    // Vendor already equals "VIA", so ToUpper leaves it unchanged and the header
                    // becomes "-v COLLECTION_VIA".
                    cmd = string.Format(cmd, collection.Vendor.ToUpper());
                    // Each component appends a space and one comma-separated key=value group, so
                    // an empty list leaves just the header. Example: index 0, ModelName H1, Vid
                    // 1234, Pid 5678, HubLayer 1, PortIndex 2 appends "
                    // hub=0,chip=H1,vid=1234,pid=5678,layer=1,index=2".
                    foreach (ComponentInfo item in collection.ComponetInfoList)
                    {
                        string tmpCmd = string.Format(" hub={0},chip={1},vid={2},pid={3},layer={4},index={5}", item.index, item.ModelName, item.Vid, item.Pid, item.HubLayer, item.PortIndex);
                        cmd += tmpCmd;
                    }
                break;
            }

            return cmd;
        }

        /// <summary>
        /// Same layout as the read command, but uses the update template and adds an image key to
        /// each group.
        /// </summary>
        public string GetUpdateCollectionCommand(Collection collection)
        {
            string cmd = "";
            switch (collection.Vendor)
            {
                case "VIA":

                    Commands.TryGetValue(Command.UpdateCollectionVia, out cmd);

                    cmd = string.Format(cmd, collection.Vendor.ToUpper());
                    foreach (ComponentInfo item in collection.ComponetInfoList)
                    {
                        // Components not flagged IsUpdate are still listed, with image=x.bin in
                        // place of their own image.
                        string tmpCmd = string.Format(" hub={0},chip={1},vid={2},pid={3},layer={4},index={5},image={6}", item.index, item.ModelName, item.Vid, item.Pid, item.HubLayer, item.PortIndex, item.IsUpdate?item.Image:"x.bin");
                        cmd += tmpCmd;
                    }
                    break;
            }

            return cmd;
        }

        /// <summary>
        /// Branches on ComponentType, then Vendor, then ToolsType or the parent's vendor. Branches
        /// that read component.parents need a non-null parent. string.Format throws if a template
        /// has more placeholders than arguments and ignores extra arguments.
        /// </summary>
        public string GetUpdateCommand(ComponentInfo component)
        {
            string cmd;
            string command = "";
            switch (component.ComponentType)
            {
                case "USB_HUB":
                    switch (component.Vendor)
                    {
                        case "VIA":
                            // Any ToolsType other than "" counts as set, including null, and
                            // selects the _OLD templates. Only an empty string uses plain
                            // UpdateHub.
                            if (component.ToolsType != "")
                            {
                                // With MemoryShare, the child's image is sent with the hub image,
                                // so Childs must be non-null.
                                if (component.MemoryShare)
                                {
                                    Commands.TryGetValue(Command.UpdateViaHubPdOld, out cmd);

                                    // Seven arguments fill {0} to {6}. With ModelName H1, Vid
                                    // 1234, Pid 5678, HubLayer 2, Image h.bin and Childs.Image
                                    // p.bin, the result is "-u H1_OLD 1234 5678 2 h.bin p.bin 1".
                                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.HubLayer, component.Image, component.Childs.Image, 1);
                                }
                                else
                                {
                                    Commands.TryGetValue(Command.UpdateViaHub, out cmd);

                                    // Differs from UpdateHub only in that the template appends
                                    // _OLD to the model, e.g. "-u H1_OLD 1234 5678 2 h.bin".
                                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.HubLayer, component.Image);
                                }
                            }
                            else
                            {
                                Commands.TryGetValue(Command.UpdateHub, out cmd);

                                command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.HubLayer, component.Image);
                            }
                            break;
                        // Non-VIA hubs always use UpdateHub, whatever ToolsType holds.
                        default:
                            Commands.TryGetValue(Command.UpdateHub, out cmd);

                            command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.HubLayer, component.Image);
                            break;

                    }
                    break;

                case "PD":
                    switch (component.Vendor)
                    {
                        case "VIA":
                            // If ToolsType is set but MemoryShare is false, no branch assigns
                            // command, and the method returns "".
                            if (component.ToolsType != "")
                            {
                                if (component.MemoryShare)
                                {
                                    Commands.TryGetValue(Command.UpdateViaHubPdOld, out cmd);

                                    // Roles are reversed from the hub case: the parent's image
                                    // goes in {4] and this component's image in {5}. The model
                                    // becomes ModelName_ParentVendor, so P1 under VIA gives "-u
                                    // P1_VIA_OLD ...".
                                    command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid, component.HubLayer, component.parents.Image, component.Image, 1);
                                }
                            }
                            else
                            {
                                Commands.TryGetValue(Command.UpdatePd, out cmd);

                                // The bare model name gives "-u ModelName Vid Pid Image".
                                command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.Image);
                            }
                            break;
                        case "RTK":
                            Commands.TryGetValue(Command.UpdatePdMstRtk, out cmd);

                            // Six placeholders: the model with the parent vendor suffix, then Vid,
                            // Pid, HubLayer, SlaveAddr and Image.
                            command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid, component.HubLayer, component.SlaveAddr, component.Image);
                            break;
                        case "CY":
                            if (component.parents.Vendor == "AT32")
                            {
                                // ToolsType must equal "1" exactly. The Mcu_1 template then
                                // appends _1, e.g. C1 under AT32 gives "-u C1_AT32_1 1234 5678
                                // c.bin".
                                if (component.ToolsType == "1")
                                {
                                    Commands.TryGetValue(Command.UpdateMcu_1, out cmd);

                                    command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid, component.Image);
                                }
                                else
                                {
                                    // UpdateDevice and UpdatePd share the same four-placeholder
                                    // layout.
                                    Commands.TryGetValue(Command.UpdateDevice, out cmd);

                                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.Image);
                                }
                            }
                            else
                            {
                                Commands.TryGetValue(Command.UpdateDevice, out cmd);

                                command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.Image);
                            }
                            break;
                        // Other PD vendors use UpdatePd, but unlike the VIA path they add the
                        // parent vendor to the model, e.g. "-u P1_VIA 1234 5678 p.bin".
                        default:
                            Commands.TryGetValue(Command.UpdatePd, out cmd);

                            command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid, component.Image);
                            break;
                    }
                    break;

                case "MST_HUB":
                    switch (component.Vendor)
                    {
                        case "RTK":
                            if (component.parents.Vendor == "VIA")
                            {
                                Commands.TryGetValue(Command.UpdateMstRtk, out cmd);

                                // Under a VIA parent, the billboard IDs replace Vid and Pid.
                                command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Billboard_Vid, component.Billboard_Pid, component.HubLayer, component.Image);
                            }
                            else if (component.parents.Vendor == "AT32")
                            {
                                if (component.ToolsType == "1")
                                {
                                    Commands.TryGetValue(Command.UpdateMcu_1, out cmd);

                                    command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid, component.Image);
                                }
                                else
                                {
                                    Commands.TryGetValue(Command.UpdateDevice, out cmd);

                                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.Image);
                                }
                            }
                            else
                            {
                                Commands.TryGetValue(Command.UpdateMstRtk, out cmd);
                                // Without a VIA or AT32 parent, the regular Vid and Pid are used
                                // with the parent-vendor suffix.
                                command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid, component.HubLayer, component.Image);
                            }
                            break;
                        case "SYNAPTICS":
                            Commands.TryGetValue(Command.UpdatePdMstRtk, out cmd);

                            // Only {0} appears in "{0}_RTK", so Vendor is ignored and the model
                            // always ends in _RTK, e.g. S1 gives S1_RTK.
                            var modelName = string.Format("{0}_RTK", component.ModelName, component.Vendor);
                            command = string.Format(cmd, modelName, component.Vid, component.Pid, component.HubLayer, component.SlaveAddr, component.Image);
                            break;
                    }
                    // MST_HUB vendors other than RTK and SYNAPTICS reach here with command still
                    // "".
                    break;

                // Any other ComponentType uses UpdateDevice and needs no parent.
                default:
                    Commands.TryGetValue(Command.UpdateDevice, out cmd);

                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.Image);
                    break;
            }
            return command;
        }
        /// <summary>
        /// Mirrors the branches of GetUpdateCommand but uses -v templates without an image. Some
        /// model names differ from the update side. Uncovered vendor cases return "".
        /// </summary>
        public string GetVersionCommand(ComponentInfo component)
        {
            string cmd = "";
            string command = "";
            switch (component.ComponentType)
            {
                case "USB_HUB":
                    switch (component.Vendor)
                    {
                        case "VIA":
                           
                            // The plain Version template serves both branches. The _OLD suffix
                            // goes into the model string here, whereas the update side builds it
                            // into the UpdateViaHub template.
                            Commands.TryGetValue(Command.Version, out cmd);
                            //此處需判斷 目前的工具是否為跨平台工具，是的話需在Model夾帳字串"OLD"
                            if (component.ToolsType != "")
                            {
                                // For example, ModelName H1 gives "-v H1_OLD 1234 5678".
                                command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, "OLD"), component.Vid, component.Pid);
                            }
                            else //不是跨平台FW
                            { 
                                command = string.Format(cmd, component.ModelName, component.Vid, component.Pid);
                            }
                            break;

                        default:
                            Commands.TryGetValue(Command.Version, out cmd);

                            command = string.Format(cmd, component.ModelName, component.Vid, component.Pid);
                            break;
                    }
                    break;

                case "PD":
                    switch (component.Vendor)
                    {
                        case "VIA":
                            Commands.TryGetValue(Command.Version, out cmd);

                            // Unlike the update side, PD VIA needs no MemoryShare flag and no
                            // parent. The model becomes ModelName_VIA_OLD or ModelName_VIA.
                            if (component.ToolsType != "")
                            {
                                command = string.Format(cmd, string.Format("{0}_{1}_OLD", component.ModelName, component.Vendor), component.Vid, component.Pid);
                            }
                            else
                            {
                                command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.Vendor), component.Vid, component.Pid);
                            }
                            break;

                        case "RTK":
                            Commands.TryGetValue(Command.VersionPdMstRtk, out cmd);

                            // RTK PD reads also need HubLayer and SlaveAddr as {3} and {4}.
                            command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid, component.HubLayer, component.SlaveAddr);
                            break;

                        case "CY":
                            if (component.parents.Vendor == "AT32")
                            {
                                if (component.ToolsType == "1")
                                {
                                    Commands.TryGetValue(Command.VersionMcu_1, out cmd);

                                    // The Mcu_1 template appends _1 after the parent-vendor
                                    // suffix, e.g. "-v C1_AT32_1 1234 5678".
                                    command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid);
                                }
                                else
                                {
                                    Commands.TryGetValue(Command.Version, out cmd);

                                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid);
                                }
                            }
                            else
                            {
                                Commands.TryGetValue(Command.Version, out cmd);

                                // Version has only three placeholders, so the Image argument is
                                // ignored.
                                command = string.Format(cmd, component.ModelName, component.Vid, component.Pid, component.Image);
                            }
                            break;

                        default:
                            Commands.TryGetValue(Command.Version, out cmd);

                            // As on the update side, other PD vendors add the parent vendor to the
                            // model.
                            command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid);
                            break;
                    }
                    break;
                case "MST_HUB":
                    switch (component.Vendor)
                    {
                        case "RTK":
                            if (component.parents.Vendor == "VIA")
                            {
                                Commands.TryGetValue(Command.VersionMstRtk, out cmd);

                                // Under a VIA parent, the billboard IDs replace Vid and Pid, and
                                // HubLayer fills {3}.
                                command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Billboard_Vid, component.Billboard_Pid, component.HubLayer);
                            }
                            else if (component.parents.Vendor == "AT32")
                            {
                                if (component.ToolsType == "1")
                                {
                                    Commands.TryGetValue(Command.VersionMcu_1, out cmd);

                                    command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.parents.Vendor), component.Vid, component.Pid);
                                }
                                else
                                {
                                    Commands.TryGetValue(Command.Version, out cmd);

                                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid);
                                }
                            }
                            else
                            {
                                Commands.TryGetValue(Command.VersionMstRtk, out cmd);
                                // The suffix here is the component's own vendor, which is RTK in
                                // this branch; the matching update path uses the parent's vendor.
                                command = string.Format(cmd, string.Format("{0}_{1}", component.ModelName, component.Vendor), component.Vid, component.Pid, component.HubLayer);

                            }
                            break;
                        case "SYNAPTICS":
                            Commands.TryGetValue(Command.VersionPdMstRtk, out cmd);

                            // Vendor is ignored again, and _RTK is always appended.
                            command = string.Format(cmd, string.Format("{0}_RTK", component.ModelName, component.Vendor), component.Vid, component.Pid, component.HubLayer, component.SlaveAddr);
                            break;
                    }
                    // MST_HUB vendors other than RTK and SYNAPTICS reach here with command still
                    // "".
                    break;
                default:
                    // Any other ComponentType uses the three-placeholder Version template and
                    // needs no parent.
                    Commands.TryGetValue(Command.Version, out cmd);

                    command = string.Format(cmd, component.ModelName, component.Vid, component.Pid);
                    break;
            }
            return command;
        }

    }
}
