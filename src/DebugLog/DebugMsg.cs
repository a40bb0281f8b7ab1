/*
 * Static console and file logger shared by the whole process. Overloads without a Level always
 * write to the console, and append a timestamped line to the log file only after IsCheckDebug has
 * found its marker file. Level overloads ignore that switch and send output to the console, the
 * file or both. The log path starts under the current directory until SetPath replaces it, so
 * SetPath must run before any write meant for another folder. Every write ends with a 10 ms sleep.
 */
using System;
using System.Text;
using System.Threading;

namespace DebugLog
{
    public class DebugMsg
    {
        public enum Level
        {
            ConsoleOnly = 0,
            LogOnly = 1,
            Console_Log = 2,
            /// <summary>
            /// No switch below has a case for this value, so a write at this level outputs nothing
            /// and only sleeps.
            /// </summary>
            Level_4 = 3
        };

        /// <summary>
        /// Only IsCheckDebug turns this on, and nothing turns it off; it gates file output for the
        /// overloads that take no Level.
        /// </summary>
        private static bool _enable = false;
        /// <summary>
        /// Only WriteLine(Level, string) reads this: when false, Console_Log lines still go to the
        /// file but are not echoed to the console.
        /// </summary>
        private static bool _full_log = true;
        private static string _fileName = "DFUU.log";
        private static string _filePath = System.IO.Path.Combine(Environment.CurrentDirectory, _fileName);
        private static string _debug = "debug.dorvilia";
        /// <summary>
        /// Fixed from the current directory when the type initializes; SetPath does not move it.
        /// </summary>
        private static string _fileDebug = System.IO.Path.Combine(Environment.CurrentDirectory, _debug);

        public static void IsCheckDebug()
        {
            if (System.IO.File.Exists(_fileDebug))
            {
                _enable = true;
            }
        }

        public static void EnableFullLog(bool enable)
        {
            _full_log = enable;
        }

        public static void SetPath(string path)
        {
            _filePath = System.IO.Path.Combine(path, _fileName);
        }

        public static void Write(string message)
        {
            if (_enable)
            {
                DateTime NowDateTime = DateTime.Now;
                System.IO.File.AppendAllText(_filePath, $"{NowDateTime} : {message}\r\n");
            }
            Console.Write($"{message}");
            // Each write blocks the calling thread for 10 ms, so 100 log lines add about a second.
            Thread.Sleep(10);
        }

        public static void Write(Level level, string message)
        {
            DateTime NowDateTime = DateTime.Now;
            switch (level)
            {
                case Level.ConsoleOnly:
                    Console.Write($"{message}");
                    break;
                case Level.LogOnly:
                    System.IO.File.AppendAllText(_filePath, $"{NowDateTime} : {message}\r\n");
                    break;
                case Level.Console_Log:
                    System.IO.File.AppendAllText(_filePath, $"{NowDateTime} : {message}\r\n");
                    Console.Write($"{message}");
                    break;
                default:
                    break;
            }
            Thread.Sleep(10);
        }

        public static void WriteLine(string message, object arg0)
        {
            if (_enable)
            {
                string formattedMessage = string.Format(message, arg0);
                DateTime NowDateTime = DateTime.Now;
                System.IO.File.AppendAllText(_filePath, $"{NowDateTime} : {formattedMessage} \r\n");
            }
            // The message is formatted separately for the console, so a placeholder above {0}
            // makes string.Format throw a FormatException here or in the file branch above.
            Console.WriteLine(string.Format(message, arg0));
            Thread.Sleep(10);
        }

        public static void WriteLine(Level level, string message)
        {
            DateTime NowDateTime = DateTime.Now;
            switch (level)
            {
                case Level.ConsoleOnly:
                    Console.WriteLine($"{message}");
                    break;
                case Level.LogOnly:
                    System.IO.File.AppendAllText(_filePath, $"{NowDateTime} : {message}\r\n");
                    break;
                case Level.Console_Log:
                    System.IO.File.AppendAllText(_filePath, $"{NowDateTime} : {message}\r\n");
                    if (_full_log)
                    {
                        Console.WriteLine($"{message}");
                    }
                    break;
                default:
                    break;
            }
            Thread.Sleep(10);
        }

        public static void WriteLine(string message)
        {
            if (_enable)
            {
                DateTime NowDateTime = DateTime.Now;
                System.IO.File.AppendAllText(_filePath, $"{NowDateTime} : {message}\r\n");
            }
            Console.WriteLine($"{message}");
            Thread.Sleep(10);
        }

        public static void WriteLine(Level level, string message, string[] subMessage)
        {
            DateTime NowDateTime = DateTime.Now;
            string prefix = $"{NowDateTime} : ";
            StringBuilder sResult = new StringBuilder(prefix);

            sResult.Append(message);
            // Each part is followed by a space and nothing precedes the first, so message "A" with
            // parts "x","y" gives "Ax y " before the line break.
            foreach (string mSub in subMessage)
                sResult.Append(mSub + " ");

            sResult.Append("\r\n");

            switch (level)
            {
                case Level.ConsoleOnly:
                    Console.Write(sResult.Remove(0, prefix.Length));
                    break;
                case Level.LogOnly:
                    System.IO.File.AppendAllText(_filePath, $"{sResult}");
                    break;
                case Level.Console_Log:
                    System.IO.File.AppendAllText(_filePath, $"{sResult}");
                    // StringBuilder.Remove strips the timestamp from sResult in place, so the file
                    // has to be written first; swapping these two lines would drop the timestamp
                    // from the file as well.
                    Console.Write(sResult.Remove(0, prefix.Length));
                    break;
                default:
                    break;
            }
            Thread.Sleep(10);
        }

        public static void WriteLine(string[] message)
        {
            DateTime NowDateTime = DateTime.Now;
            StringBuilder sResult = new StringBuilder($"{NowDateTime} : ");
            foreach (string mSub in message)
                sResult.Append(mSub + " ");

            if (_enable)
            {
                sResult.Append("\r\n");
                System.IO.File.AppendAllText(_filePath, $"{sResult}");
            }

            // The console copy keeps the timestamp, and when file logging is on it also carries
            // the appended line break, so WriteLine prints an extra empty line.
            Console.WriteLine(sResult);
            Thread.Sleep(10);
        }
    }
}
