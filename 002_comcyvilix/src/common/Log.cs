/*
 * Appends timestamped, leveled lines to one log file in a logs folder under CyvilixHome, shared by
 * all callers through static methods. The static constructor fixes the path and creates the folder
 * and file. Each write runs under a lock, recreates the file if it has vanished, and deletes and
 * restarts it once it passes a size limit. Errors while writing are printed to the console rather
 * than thrown to the caller.
 */
using System;
using System.IO;

namespace com.cyvilix.common
{
    public class Log
    {
        private const int MESSAGE = 1;
        private const int WARNING = 2;
        private const int ERROR = 3;
        private const int FATAL = 4;

        /// <summary>
        /// Full path of the log file; it is set once and also serves as the lock object that
        /// serializes writers.
        /// </summary>
        private static string _path; 

        static Log()
        {
            _path = null; 
            init();
        }

        private static void init()
        {
            string directoryName = CyvilixConstants.CyvilixHome + Path.DirectorySeparatorChar + "logs";
            // Only the first call chooses the path, so later calls from log reuse it and just
            // recreate any missing folder or file.
            if (_path == null)
            _path = directoryName + Path.DirectorySeparatorChar + "cyviLixLog.txt";

            if (!Directory.Exists(directoryName))
            {
                try
                {
                    Directory.CreateDirectory(directoryName);
                }
                catch (Exception ex)
                { }
            }

            // Creation errors are swallowed here; if the file is still missing, the write in log
            // fails and its catch prints the error to the console.
            if (!File.Exists(_path))
            {
                try
                {
                    FileStream stream = File.Create(_path);
                    stream.Close();
                }
                catch (Exception ex) { }
            }
        }

        public static void Message(string logMessage)
        {
            log(MESSAGE, logMessage, null);
        }

        public static void Error(string logMessage, Exception ex)
        {
            log(ERROR, logMessage, ex);
        }

        public static void Warning(string logMessage, Exception ex)
        {
            log(WARNING, logMessage, ex);
        }
        
        private static void log(int type, string message, Exception ex)
        {
            try
            {
                lock (_path)
                {
                    if (!File.Exists(_path))
                        init();

                    FileInfo info = new FileInfo(_path);
                    // Once the file exceeds this many bytes it is deleted and recreated empty, so
                    // no older entries are kept.
                    if (info.Length > 204857600L)
                    {
                        try
                        {
                            info.Delete();
                            init();

                            info = new FileInfo(_path);
                        }
                        catch (Exception) { }
                    }

                    using (StreamWriter sw = File.AppendText(_path))
                    {
                        // Each entry is one line with date, time, level tag, the writing thread's
                        // hash code and the message; an exception adds its source, message and
                        // stack trace lines after it.
                        sw.WriteLine(GetCurrentTimestamp() + " " + GetLogLevel(type) + " " +
                            System.Threading.Thread.CurrentThread.GetHashCode() +
                            " " + message);
                        if (ex != null)
                        {
                            sw.WriteLine(ex.Source);
                            sw.WriteLine(ex.Message);
                            sw.WriteLine(ex.StackTrace);
                        }

                        sw.Flush();
                    }
                }
            }
            catch (Exception loggedEx)
            {
                Console.WriteLine(loggedEx);
            }
        }

        public static string GetCurrentTimestamp()
        {
            return DateTime.Now.ToShortDateString() + " " +
                DateTime.Now.ToLongTimeString();
        }

        private static string GetLogLevel(int level)
        {
            string logLevel = "";
            switch (level)
            {
                case MESSAGE:
                    logLevel = "<MESSAGE>";
                    break;
                case WARNING:
                    logLevel = "<WARNING>";
                    break;
                case ERROR:
                    logLevel = "<ERROR>";
                    break;
                default:
                    logLevel = "<UNKNOWN>";
                    break;
            }
            return logLevel;
        }
    }
}
