/*
 * Runs UpdateProcess against the DorviliaInterfaceTool built beside the tests. Each test gets a
 * fresh dock file with one GL3590 line and two VL822 hub lines. Other cases feed /bin/echo output
 * of a chosen form to check how a read cuts out the version.
 */
using System;
using System.IO;
using UserProcess;
using Xunit;

namespace DFUU.Tests
{
    /// <summary>
    /// UpdateProcess through the built DorviliaInterfaceTool stand-in and a simulated dock.
    /// </summary>
    public class UpdateProcessTests
    {
        private static readonly string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorviliaInterfaceTool.exe");

        public UpdateProcessTests()
        {
            // Each test writes a new file with a GUID name, so no test reads what another test
            // wrote.
            string dock = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllLines(dock, new[] { "fw GL3590 1.03", "fw VL822[1] 0.9.0", "fw VL822[2] 0.9.1" });
            // The child process inherits this process's environment, so DFUU_DOCK must be set
            // before CreateProcess starts the tool.
            Environment.SetEnvironmentVariable("DFUU_DOCK", dock);
        }

        [Fact]
        public void AReadGivesTheVersion()
        {
            Assert.Equal(UpdateProcess.ReturnCode.Success, new UpdateProcess().CreateProcess(UpdateProcess.CmdType.Read, tool, "-v GL3590 05E3 0610", out string version));
            Assert.Equal("1.03", version);
        }

        [Fact]
        public void AReadOfATokenTheDockLacksFails()
        {
            // The tool exits 1 when the dock has no fw line for the token. CreateProcess then
            // returns Fail with an empty version.
            Assert.Equal(UpdateProcess.ReturnCode.Fail, new UpdateProcess().CreateProcess(UpdateProcess.CmdType.Read, tool, "-v GL3590_OLD 05E3 0610", out string version));
            Assert.Equal("", version);
        }

        /// <summary>
        /// /bin/echo stands in for a tool that exits 0 with output of another form.
        /// </summary>
        [Theory]
        [InlineData("-n X [X] Version=1.03", UpdateProcess.ReturnCode.Success, "1.03")]
        [InlineData("-n X no version", UpdateProcess.ReturnCode.Fail, "")]
        public void AReadTakesTheVersionBehindItsMarkerToTheEnd(string command, UpdateProcess.ReturnCode returnCode, string expected)
        {
            Assert.Equal(returnCode, new UpdateProcess().CreateProcess(UpdateProcess.CmdType.Read, "/bin/echo", command, out string version));
            Assert.Equal(expected, version);
        }

        [Fact]
        public void ACollectionReadGivesTheWholeOutput()
        {
            // Each block describes one hub. The tool builds the tokens VL822[1] and VL822[2] from
            // chip and hub and ignores the other keys.
            string command = "-v COLLECTION_VIA hub=1,chip=VL822,vid=2109,pid=0822,layer=1,index=1 hub=2,chip=VL822,vid=2109,pid=2822,layer=2,index=2";

            Assert.Equal(UpdateProcess.ReturnCode.Success, new UpdateProcess().CreateProcessForCollection(UpdateProcess.CmdType.Read, tool, command, out string output));
            // Unlike a single read, a collection read returns the tool's whole output unparsed,
            // with one line ending in \n for each block.
            Assert.Equal("[VL822][1] Version=0.9.0\n[VL822][2] Version=0.9.1\n", output);
        }
    }
}
