using CustomerMessageBox;
using DebugLog;
using DFUU.Status;
using DockFirmwareUpdateUtility.ViewModels.GuiViewModels;
using Dorvilia.Pack;
using Navigators;
using Silent;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using XmlParser;

namespace DockFirmwareUpdateUtility
{
    /// <summary>
    /// The start. Beside a ToolBox folder the unpacked exe packs itself; the packed exe unpacks its
    /// ToolBox and runs silent mode with arguments, the window without. The Status is the exit
    /// code. Main itself touches no WPF type, so all before the window also runs without WPF.
    /// </summary>
    public static class Program
    {
        private const string caption = "Dock Firmware Update Utility";

        private const string mutexName = "DockFirmwareUpdateUtility";

        private const string toolBoxName = "ToolBox";

        private const string appInfoName = "AppInfo.xml";

        [STAThread]
        public static int Main(string[] args)
        {
            using (var mutex = new Mutex(true, mutexName, out bool isFirst))
            {
                if (!isFirst)
                {
                    return Report(args, Status.ERR_TOOL_MULTIPLE_EXECUTE, "The utility is already running.");
                }
                DebugMsg.IsCheckDebug();

                var packFunction = new PackFunction();
                if (!packFunction.GetMetaDataInformation())
                {
                    return PackToolBox(args, packFunction);
                }
                if (!packFunction.packInformation.mainValid || !packFunction.packInformation.packageVaild)
                {
                    return Report(args, Status.ERR_TOOL_PACKAGE_INVALID, "The package of the utility is damaged.");
                }
                if (!packFunction.UnPack())
                {
                    return Report(args, Status.ERR_TOOL_UNPACK_FAILURE, packFunction.GetExceptionMessage());
                }

                var appContent = new AppContent { DataPath = packFunction.extractPath };
                if (File.Exists(Path.Combine(appContent.DataPath, appInfoName)))
                {
                    AppInfo appInfo = new UiXmlParser(appInfoName, appContent.DataPath).GetAppInfo();
                    appContent.ViewType = (ViewType)appInfo.GuiLayoutType;
                    appContent.ShowCompomentType = appInfo.ShowCompomentType;
                }

                if (args.Length != 0)
                {
                    SilentMode.ShowWindow(SilentMode.GetConsoleWindow(), SilentMode.SW_SHOW);
                    var silentMode = new SilentMode(appContent.DataPath);
                    return (int)silentMode.Start(silentMode.ParseArgs(args), appContent);
                }
                SilentMode.ShowWindow(SilentMode.GetConsoleWindow(), SilentMode.SW_HIDE);
                return OpenWindow(appContent);
            }
        }

        /// <summary>
        /// Zips ./ToolBox and appends it to a copy of this exe in Release_Packed.
        /// </summary>
        private static int PackToolBox(string[] args, PackFunction packFunction)
        {
            string toolBox = Path.Combine(Environment.CurrentDirectory, toolBoxName);
            if (!Directory.Exists(toolBox))
            {
                return Report(args, Status.ERR_TOOL_BOX_DOES_NOT_EXIST, $"There is no {toolBox} folder to pack.");
            }
            Directory.CreateDirectory(packFunction.GetPackDirectory());
            if (!packFunction.Zip(toolBox))
            {
                return Report(args, Status.ERR_TOOL_NOT_PACKAGED, $"{toolBox} lacks ProductInfo.xml or DorviliaInterfaceTool.exe.");
            }

            string selfPath = Assembly.GetEntryAssembly().Location;
            string packedPath = Path.Combine(packFunction.GetPackDirectory(), Path.GetFileName(selfPath));
            // CopyToPack does not overwrite, so a copy from an earlier packing goes first.
            File.Delete(packedPath);
            packFunction.CopyToPack(selfPath, packedPath);
            packFunction.Pack(packedPath, packFunction.zipPath);
            return Report(args, Status.SUCCESS, $"Packed into {packedPath}.");
        }

        /// <summary>
        /// With arguments the outcome is one console line in SilentMode's form, without them a
        /// message box.
        /// </summary>
        private static int Report(string[] args, Status status, string reason)
        {
            if (args.Length != 0)
            {
                DebugMsg.WriteLine($"Status = {status}, ReturnCode = 0x{status:X} ");
            }
            else
            {
                ShowBox(status, new StringBuilder(reason));
            }
            return (int)status;
        }

        private static void ShowBox(Status status, StringBuilder reason)
        {
            var messageBox = new ShowMessageBox();
            switch (status)
            {
                case Status.SUCCESS:
                    messageBox.ShowInformationWithBtnOK(caption, reason);
                    break;
                case Status.ERR_TOOL_MULTIPLE_EXECUTE:
                    messageBox.ShowWarningWithBtnOK(caption, reason);
                    break;
                default:
                    messageBox.ShowErrorWithBtnOK(caption, reason);
                    break;
            }
        }

        /// <summary>
        /// The navigator picks the layout's view model from the AppContent and is the window's
        /// DataContext. Closing the window ends Run.
        /// </summary>
        private static int OpenWindow(AppContent appContent)
        {
            var application = new Application();
            var navigator = new Navigator();
            navigator.UpdateCurrentViewModelCommand.Execute(appContent);
            application.Run(new MainWindow { DataContext = navigator });
            return (int)((DorviliaViewModel)navigator.CurrentViewModel).Status;
        }
    }
}
