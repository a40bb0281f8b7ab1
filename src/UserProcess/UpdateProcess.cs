using System;
using System.Diagnostics;
using System.IO;

namespace UserProcess
{
    /// <summary>
    /// Runs the external flashing tool as a child process and maps its exit code onto ReturnCode.
    /// </summary>
    public class UpdateProcess
    {
        public enum CmdType
        {
            None = 0,
            Read,
            Update
        }

        public enum ReturnCode
        {
            Success = 0,
            Fail = 1
        }

        /// <summary>
        /// For Read commands the version is cut out of the tool's standard output. The second
        /// space-separated token of the command must be the model name. For example, "-v ABC 1234
        /// 5678" looks for "[ABC] Version=" and takes the text up to the next CRLF, or to the
        /// end of the output. Output without that marker makes the read fail.
        /// </summary>
        public ReturnCode CreateProcess(CmdType cmdType, string toolName, string command, out string devcieVersion)
        {
            DebugLog.DebugMsg.WriteLine(DebugLog.DebugMsg.Level.LogOnly, string.Format("Execute {0}", command));
            devcieVersion = "";
            using Process process = new Process();
            ProcessStartInfo startInfo = process.StartInfo;
            // The tool runs from its own folder, so files it opens by relative path resolve next
            // to it rather than next to this program.
            startInfo.WorkingDirectory = Path.GetDirectoryName(toolName);
            // UseShellExecute must be false for RedirectStandardOutput to be allowed.
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.FileName = toolName;
            startInfo.Arguments = command;
            startInfo.CreateNoWindow = true;

            process.Start();
            // The wait is at most 2000 ms. ReadToEnd on the next line then blocks until the tool
            // closes its output, so a longer run still completes here.
            process.WaitForExit(2000);
            string line = process.StandardOutput.ReadToEnd();
            if (process.ExitCode == (int)ReturnCode.Success && cmdType == CmdType.Read)
            {
                string[] commandParaArray = command.Split(' ');
                string parseStr = string.Format("[{0}] Version=", commandParaArray[1]);
                int spot = line.IndexOf(parseStr);
                // Output without the marker holds no version, so the read fails.
                if (spot == -1)
                {
                    return ReturnCode.Fail;
                }
                int spotNewLine = line.IndexOf("\r\n", spot + 1);
                if (spotNewLine == -1)
                {
                    spotNewLine = line.Length;
                }
                devcieVersion = line.Substring(spot + parseStr.Length, spotNewLine - (spot + parseStr.Length));
            }
            // Any exit code other than 0 or 1 is cast through unchanged and will not match either
            // named value.
            ReturnCode returnCode = (ReturnCode)process.ExitCode;

            return returnCode;

        }
        /// <summary>
        /// Collection variant: the whole standard output is returned as the version text without
        /// parsing, and only when the exit code is 0.
        /// </summary>
        public ReturnCode CreateProcessForCollection(CmdType cmdType, string toolName, string command, out string devcieVersion)
        {
            DebugLog.DebugMsg.WriteLine(DebugLog.DebugMsg.Level.LogOnly, string.Format("Execute {0}", command));
            devcieVersion = "";
            using Process process = new Process();
            ProcessStartInfo startInfo = process.StartInfo;
            startInfo.WorkingDirectory = Path.GetDirectoryName(toolName);
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.FileName = toolName;
            startInfo.Arguments = command;
            startInfo.CreateNoWindow = true;

            process.Start();
            process.WaitForExit(2000);
            string line = process.StandardOutput.ReadToEnd();
            if (process.ExitCode == (int)ReturnCode.Success )
            {
               //直接印出版本資料
                devcieVersion = line;
            }
            ReturnCode returnCode = (ReturnCode)process.ExitCode;

            return returnCode;

        }

    }
}
