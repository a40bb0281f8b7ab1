// Stand-in for DorviliaInterfaceTool.exe, the dock's flashing tool, which no registry serves. It is
// written from its callers (DorviliaInterfaceFunction's commands, UpdateProcess's parsing) and keeps
// the simulated dock's firmware in the file that the environment variable DFUU_DOCK names, as lines
// "fw <model token> <version>" beside the hub and dev lines of the USBLib stand-in. An image is a
// file in the tool's folder of lines "<model token> <version>".
//   -v <token> ...                               prints "[<token>] Version=<version>"
//   -u <token> ... <image> ...                   sets the fw lines that the images name
//   -v COLLECTION_VIA hub=I,chip=C,...           prints "[C][I] Version=<version>" for each block
//   -u COLLECTION_VIA hub=I,chip=C,...,image=F   sets "C[I]" to the version that F gives for C
// It exits 1 when a version to print is missing or an update names no image, else 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorviliaInterfaceTool
{
    public static class Program
    {
        private static List<string> dock = new List<string>();

        public static int Main(string[] args)
        {
            string dockPath = Environment.GetEnvironmentVariable("DFUU_DOCK");
            if (File.Exists(dockPath))
            {
                dock = File.ReadAllLines(dockPath).ToList();
            }

            int result = args[1].StartsWith("COLLECTION_") ? Collection(args) : Single(args);
            if (result == 0 && args[0] == "-u" && dockPath != null)
            {
                File.WriteAllLines(dockPath, dock);
            }
            return result;
        }

        private static int Single(string[] args)
        {
            if (args[0] == "-v")
            {
                string version = GetFirmware(args[1]);
                if (version == null)
                {
                    return 1;
                }
                Console.Write($"[{args[1]}] Version={version}\r\n");
                return 0;
            }

            string[] images = args.Where(File.Exists).ToArray();
            foreach (string image in images)
            {
                foreach (var firmware in ReadImage(image))
                {
                    SetFirmware(firmware.Key, firmware.Value);
                }
            }
            return images.Length == 0 ? 1 : 0;
        }

        /// <summary>
        /// Each block after the command is "key=value,key=value,...", one hub of the collection.
        /// </summary>
        private static int Collection(string[] args)
        {
            foreach (string block in args.Skip(2))
            {
                var fields = block.Split(',').Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : "");
                string token = $"{fields["chip"]}[{fields["hub"]}]";
                if (args[0] == "-v")
                {
                    string version = GetFirmware(token);
                    if (version == null)
                    {
                        return 1;
                    }
                    Console.Write($"[{fields["chip"]}][{fields["hub"]}] Version={version}\n");
                }
                else if (File.Exists(fields["image"]) && ReadImage(fields["image"]).TryGetValue(fields["chip"], out string imageVersion))
                {
                    SetFirmware(token, imageVersion);
                }
            }
            return 0;
        }

        private static Dictionary<string, string> ReadImage(string image)
        {
            return File.ReadAllLines(image)
                .Select(Words)
                .Where(x => x.Length == 2)
                .ToDictionary(x => x[0], x => x[1]);
        }

        private static string[] Words(string line)
        {
            return line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static int FindFirmware(string token)
        {
            return dock.FindIndex(line =>
            {
                string[] words = Words(line);
                return words.Length == 3 && words[0] == "fw" && words[1] == token;
            });
        }

        private static string GetFirmware(string token)
        {
            int index = FindFirmware(token);
            return index == -1 ? null : Words(dock[index])[2];
        }

        private static void SetFirmware(string token, string version)
        {
            int index = FindFirmware(token);
            if (index == -1)
            {
                dock.Add($"fw {token} {version}");
            }
            else
            {
                dock[index] = $"fw {token} {version}";
            }
        }
    }
}
