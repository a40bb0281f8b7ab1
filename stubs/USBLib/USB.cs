// Stand-in for USBLib, the Windows USB device-tree library, which no registry serves. It lists the
// hubs and devices of the simulated dock in the file that the environment variable DFUU_DOCK names:
// a line "hub <instance id>" is a hub, a line "dev <instance id> [friendly name]" a connected
// device. Other lines belong to the DorviliaInterfaceTool stand-in. With DFUU_DOCK unset or its
// file missing, nothing is attached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace USBLib
{
    public static class USB
    {
        public class USBHub
        {
            public string HubInstanceID { get; set; } = "";
        }

        public class USBDevice
        {
            public string DeviceInstanceID { get; set; } = "";
            public string DeviceFriendlyName { get; set; } = "";
        }

        public static List<USBHub> GetHubList()
        {
            return DockLines("hub").Select(x => new USBHub { HubInstanceID = x[1] }).ToList();
        }

        public static List<USBDevice> GetConnectedDevices()
        {
            return DockLines("dev").Select(x => new USBDevice { DeviceInstanceID = x[1], DeviceFriendlyName = x.Length > 2 ? x[2] : "" }).ToList();
        }

        /// <summary>
        /// The lines of the dock file that start with the kind, split into kind, instance id and
        /// the rest of the line.
        /// </summary>
        private static IEnumerable<string[]> DockLines(string kind)
        {
            string dock = Environment.GetEnvironmentVariable("DFUU_DOCK");
            if (string.IsNullOrEmpty(dock) || !File.Exists(dock))
            {
                return new string[0][];
            }
            return File.ReadAllLines(dock)
                .Select(line => line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries))
                .Where(x => x.Length > 1 && x[0] == kind);
        }
    }
}
