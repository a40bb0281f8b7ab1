/*
 * Runs the built DFUU.exe in a fresh working folder with one argument, so each outcome comes back
 * as a status line on standard output. The tests cover a successful pack and a repeat pack, the
 * two ToolBox failures, and a packed exe whose appended bytes were changed.
 */
using Dorvilia.Pack;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DFUU.Tests
{
    /// <summary>
    /// The start, through the built DFUU.exe run as a process with an argument, so that its outcome
    /// is the status line. One class, so that no two instances run at once.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// DFUU.exe is looked up beside the test assembly.
        /// </summary>
        private static readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DFUU.exe");

        /// <summary>
        /// These are the two files that packing requires, plus one in a subfolder, so that nested
        /// paths must survive the zip.
        /// </summary>
        private static readonly string[] toolBoxFiles = { "ProductInfo.xml", "DorviliaInterfaceTool.exe", Path.Combine("ui", "logo.png") };

        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// The copy that PackToolBox writes, under Release_Packed in the working folder that Run
        /// sets.
        /// </summary>
        private string PackedExe => Path.Combine(folder, "Release_Packed", "DFUU.exe");

        private void WriteToolBox(params string[] files)
        {
            foreach (string file in files)
            {
                string path = Path.Combine(folder, "ToolBox", file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Each file's text contains its own name, so the check after unpacking can tell
                // every file apart.
                File.WriteAllText(path, $"content of {file}");
            }
        }

        private string Run(string program)
        {
            // Any argument makes Report print the status line instead of showing a message box.
            // The unpacked exe packs whatever the argument is, so -v only keeps the run away from
            // the GUI.
            var startInfo = new ProcessStartInfo(program, "-v") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                // The output is read to the end before WaitForExit, so a full pipe cannot stall
                // the child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void PackingBesideAToolBoxGivesAnExeThatCarriesIt()
        {
            WriteToolBox(toolBoxFiles);

            Assert.Contains("Status = SUCCESS, ReturnCode = 0x00000000", Run(exe));
            // Packing again replaces the packed exe of the first time.
            Assert.Contains("Status = SUCCESS", Run(exe));

            var packFunction = new PackFunction();
            Assert.True(packFunction.UnPack(PackedExe, true));
            Assert.True(packFunction.packInformation.mainValid && packFunction.packInformation.packageVaild);
            foreach (string file in toolBoxFiles)
            {
                // Every ToolBox file must come back from extractPath with the text that
                // WriteToolBox gave it.
                Assert.Equal($"content of {file}", File.ReadAllText(Path.Combine(packFunction.extractPath, file)));
            }
        }

        /// <summary>
        /// With no ToolBox folder, PackToolBox stops at its first check. With only ProductInfo.xml,
        /// Zip fails because DorviliaInterfaceTool.exe is missing.
        /// </summary>
        [Theory]
        [InlineData(null, "ERR_TOOL_BOX_DOES_NOT_EXIST, ReturnCode = 0x00000F02")]
        [InlineData("ProductInfo.xml", "ERR_TOOL_NOT_PACKAGED, ReturnCode = 0x00000F03")]
        public void PackingWithoutAWholeToolBoxFails(string file, string status)
        {
            if (file != null)
            {
                WriteToolBox(file);
            }

            Assert.Contains($"Status = {status}", Run(exe));
            // Both failures return before CopyToPack is called, so no packed exe is left behind.
            Assert.False(File.Exists(PackedExe));
        }

        [Fact]
        public void APackedExeWithAChangedPackageIsInvalid()
        {
            WriteToolBox(toolBoxFiles);
            Run(exe);
            byte[] packed = File.ReadAllBytes(PackedExe);
            // Flipping one byte near the end changes the data appended after the exe. Its validity
            // check then fails, and the packed exe reports ERR_TOOL_PACKAGE_INVALID instead of
            // unpacking.
            packed[packed.Length - 30] ^= 0xFF;
            File.WriteAllBytes(PackedExe, packed);

            Assert.Contains("Status = ERR_TOOL_PACKAGE_INVALID", Run(PackedExe));
        }
    }
}
