/*
 * Checks that DebugMsg.WriteLine, given an array of parts, writes them to the console after " : ",
 * separated by single spaces.
 */
using DebugLog;
using System;
using System.IO;
using Xunit;

namespace DFUU.Tests
{
    public class DebugMsgTests
    {
        [Fact]
        public void WriteLineOfPartsPrintsEveryPartWithoutTheLogFile()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                DebugMsg.WriteLine(new[] { "Read", "done" });
            }
            finally
            {
                // Console.Out is shared by the whole process, so it is put back even if the write
                // throws.
                Console.SetOut(console);
            }

            Assert.Contains(" : Read done ", output.ToString());
        }
    }
}
