/*
 * Runs the command-line flow. ParseArgs maps the first argument to a CommandType and sets console
 * echo for update commands, and Start drives a DorviliaViewModel built from the AppContent. Start
 * waits while the view model's IsReadExecute flag is true and takes its Status; for upgrades it
 * then calls the update handlers and waits on IsUpdateExecute the same way. The constructor points
 * the shared DebugMsg log at the given folder, so it must come before any logging meant for that
 * folder. The final Status is logged and returned.
 */
using System.Runtime.InteropServices;
using System;
using DFUU.Status;
using System.Threading.Tasks;
using Navigators;
using DockFirmwareUpdateUtility.ViewModels.GuiViewModels;
using DebugLog;

namespace Silent
{
    public enum CommandType
    {
        ReadVersion = 0,
        ReadWait,
        Upgrade,
        UpgradeWait,
        ForceUpgrade,
        ForceUpgradeWait,
        Help,
        NotSupport,
    }

    class SilentMode
    {
        /// <summary>
        /// nCmdShow values for ShowWindow: 0 hides a window and 5 shows it.
        /// </summary>
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;

        /// <summary>
        /// Set by ParseArgs; Start works from its own command parameter instead.
        /// </summary>
        CommandType command;

        /// <summary>
        /// Returns the handle of the console window attached to the process, or zero if there is
        /// none.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public SilentMode(string path)
        {
            // DebugMsg state is static, so this moves the log file for every later write in the
            // process.
            DebugLog.DebugMsg.SetPath(path);
        }

        public static void Help()
        {
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"Usage:");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $@"{AppDomain.CurrentDomain.FriendlyName} [command]");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"command:");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"  -h,-help\t\t - Displays help page ");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"  -v,-version\t\t - Read FW of Dock version");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"  -u,-update\t\t - upgrade fw of dock.");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"  -ul,-update-log\t - upgrade fw of dock with log.");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"  -f,-force\t\t - force upgrade all fw of dock.");
            DebugMsg.WriteLine(DebugMsg.Level.ConsoleOnly, $"  -fl,-force-log\t - force upgrade with log.");
        }

        public CommandType ParseArgs(string[] args)
        {
            bool showLog = false;
            try
            {
                // Only args[0] is read and case is ignored, so -V also works; an empty array
                // throws, and the catch turns that into help output before rethrowing.
                switch (args[0].ToLower())
                {
                    case "-h":
                    case "-help":
                        command = CommandType.Help;
                        break;
                    case "-v":
                    case "-version":
                        command = CommandType.ReadVersion;
                        break;
                    case "-u":
                    case "-update":
                        command = CommandType.Upgrade;
                        break;
                    case "-ul":
                    case "-update-log":
                        command = CommandType.Upgrade;
                        showLog = true;
                        break;
                    case "-f":
                    case "-force":
                        command = CommandType.ForceUpgrade;
                        break;
                    case "-fl":
                    case "-force-log":
                        command = CommandType.ForceUpgrade;
                        showLog = true;
                        break;
                    default:
                        command = CommandType.NotSupport;
                        break;
                }

                // Only update commands print the warning and set echo: -u turns echo off so later
                // Console_Log lines go only to the file, while -ul keeps it on.
                if (command == CommandType.Upgrade ||
                    command == CommandType.ForceUpgrade)
                {
                    // Written before EnableFullLog changes anything, so the warning reaches the
                    // console even for -u.
                    DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Update in process, please don't disconnect or power off docking station ...");
                    DebugLog.DebugMsg.EnableFullLog(showLog);
                }
                return command;
            }
            catch
            {
                Help();
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        public Status Start(CommandType command, AppContent content)
        {
            Status ReturnCode = Status.ERR_COMMAND_NOT_SUPPORT;

            switch (command)
            {
                case CommandType.ReadVersion:
                    {
                        DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Start Read version process ...");
                        var dorvilia = new DorviliaViewModel(content);
                        // Task.Run(...).Wait() blocks this thread, checking the flag every 500 ms
                        // with no time limit; Status is read only after the flag turns false.
                        Task.Run(async delegate
                        {
                            while (dorvilia.IsReadExecute)
                            {
                                await Task.Delay(500);
                            }
                        }).Wait();
                        ReturnCode = dorvilia.Status;
                    }
                    break;
                case CommandType.Upgrade:
                    {
                        DebugMsg.WriteLine(DebugMsg.Level.Console_Log, $"Start Upgrade process...");
                        var dorvilia = new DorviliaViewModel(content);
                        Task.Run(async delegate
                        {
                            while (dorvilia.IsReadExecute)
                            {
                                await Task.Delay(500);
                            }
                        }).Wait();

                        ReturnCode = dorvilia.Status;
                        // Only a need-to-update result triggers the update; any other read result,
                        // for example ALL_DOCK_FW_UP_TO_DATE (2), is returned unchanged.
                        if (ReturnCode == Status.DOCK_FW_NEED_TO_UPDATE)
                        {
                            // The handler is called directly with a null argument, and the loop
                            // below then waits for IsUpdateExecute to clear, checking every 100
                            // ms.
                            dorvilia.OnUpdateClicked(null);
                            Task.Run(async delegate
                            {
                                while (dorvilia.IsUpdateExecute)
                                {
                                    await Task.Delay(100);
                                }
                            }).Wait();
                            ReturnCode = dorvilia.Status;
                        }
                    }
                    break;
                case CommandType.ForceUpgrade:
                    {
                        DebugLog.DebugMsg.WriteLine(DebugLog.DebugMsg.Level.Console_Log, $"Start Force upgrade process ...");
                        var dorvilia = new DorviliaViewModel(content);
                        Task.Run(async delegate
                        {
                            while (dorvilia.IsReadExecute)
                            {
                                await Task.Delay(100);
                            }
                        }).Wait();
                        ReturnCode = dorvilia.Status;

                        // The forced update goes ahead after every read result except a missing
                        // dock, including ERR_READ_VERSION_FAILURE and ALL_DOCK_FW_UP_TO_DATE.
                        if (ReturnCode != Status.ERR_DOCK_NOT_DETECTED)
                        {
                            // The flag is set before either handler runs, and the force handler is
                            // called before the update handler.
                            dorvilia.IsForceUpdateChecked = true;
                            dorvilia.OnForceUpdateClicked(null);
                            dorvilia.OnUpdateClicked(null);
                            Task.Run(async delegate
                            {
                                while (dorvilia.IsUpdateExecute)
                                {
                                    await Task.Delay(100);
                                }
                            }).Wait();
                            ReturnCode = dorvilia.Status;
                        }
                    }
                    break;
                case CommandType.Help:
                    {
                        Help();
                        ReturnCode = Status.SUCCESS;
                    }
                    break;
                // NotSupport and every CommandType without its own case, including the Wait
                // members, print help and return ERR_COMMAND_NOT_SUPPORT.
                default:
                    Help();
                    ReturnCode = Status.ERR_COMMAND_NOT_SUPPORT;
                    break;
            }

            if (command == CommandType.Upgrade ||
                command == CommandType.ForceUpgrade)
            {
                // Turns console echo back on after -u or -f switched it off, so the closing lines
                // below appear on screen.
                DebugLog.DebugMsg.EnableFullLog(true);
                DebugLog.DebugMsg.WriteLine(DebugLog.DebugMsg.Level.Console_Log, $"Update process completed.");
            }

            // Hex formatting of an Int32-based enum pads to eight digits, so ERR_UPDATE_FAILURE
            // prints 0x000000F2 and ERR_COMMAND_NOT_SUPPORT prints 0xFFFFFFFF.
            DebugLog.DebugMsg.WriteLine(DebugLog.DebugMsg.Level.Console_Log, $"Status = {ReturnCode.ToString()}, ReturnCode = 0x{ReturnCode:X} ");
            return ReturnCode;
        }
    }
}
