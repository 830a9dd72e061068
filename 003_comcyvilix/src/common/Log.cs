/*
 * Appends leveled log lines to a single file. The static constructor fixes the file path from
 * CyvilixHome and creates the folder and file. Message, Warning and Error all go through log. That
 * method recreates the file if it disappeared, empties it once it grows past a size limit, and
 * then writes one line plus any exception details. Errors while setting up the file are ignored.
 * Errors while writing are printed to the console, so no logging call throws to its caller.
 */
using System;
using System.ServiceProcess;
using System.Runtime.CompilerServices;

namespace com.cyvilix.common
{	
	/// <summary>
	/// Appends timestamped lines to one shared file under CyvilixHome/logs. Every write locks on
	/// the path string, so writers from all threads are serialized.
	/// </summary>
	public class Log 
	{
		private const int MESSAGE = 1;
		private const int WARNING = 2;
		private const int ERROR = 3;
		private const int FATAL = 4;
		private static String _path;

		static Log()
		{
			_path = null;
			init();
		}

		private static void init()
		{
			String path = CyvilixConstants.CyvilixHome + System.IO.Path.DirectorySeparatorChar + "logs";
			// _path is set only once. If CyvilixHome changes after the first log call, the log
			// file does not move.
			if (_path == null)
			{
			    _path = path + System.IO.Path.DirectorySeparatorChar + "cyviLixLog.txt";	
			}
			if (!System.IO.Directory.Exists(path))
			{
				// A failure here is ignored; the later append in log then fails too, and that
				// error goes to the console.
				try{
				System.IO.Directory.CreateDirectory (path);
				} catch (Exception) {}
			}
			if (!System.IO.File.Exists(_path))
			{
				try{
				System.IO.FileStream stream = System.IO.File.Create(_path);
				stream.Close();
				} catch (Exception) {}
			}			
		}

		public static void Message(String logMessage)
		{
			log(MESSAGE, logMessage, null);
		}

		public static void Error(String logMessage, Exception ex)
		{
			log(ERROR, logMessage, ex);
		}
		public static void Warning(String logMessage, Exception ex)
		{
			log(WARNING, logMessage, ex);
		}

		private static void log(int type, String message, Exception ex)
		{
			// init never reassigns _path after its first call, so every writer locks the same
			// string instance.
			lock (_path)
			{
				try
				{
					if (!System.IO.File.Exists(_path))
						init();
					System.IO.FileInfo file = new System.IO.FileInfo(_path);
					// Past the limit, the file is deleted and recreated empty, so older entries
					// are discarded rather than kept in a second file.
					if (file.Length > 204857600)
					{
						try
						{
							file.Delete();
							init();
							file = new System.IO.FileInfo(_path);
						}
						catch (Exception) {}
					}
						
					
					using (System.IO.StreamWriter objWriter = System.IO.File.AppendText(_path))
					{
						// Line layout is timestamp, level tag, the current thread's hash code,
						// then the message; exception source, message and stack trace follow on
						// separate lines.
						objWriter.WriteLine(GetCurrentTimestamp() + " " + GetLogLevel(type) + " " + System.Threading.Thread.CurrentThread.GetHashCode() + " "+ message);
						if (ex != null)
						{
						     objWriter.WriteLine(ex.Source);
						     objWriter.WriteLine(ex.Message);
							objWriter.WriteLine(ex.StackTrace);
						}
						objWriter.Flush();
					}
				}
				catch(Exception e) { Console.WriteLine(e); }				
			}			
		}

		public static String GetCurrentTimestamp()
		{
			// Uses the current culture's short date and long time formats, and reads the clock
			// twice.
			return System.DateTime.Now.ToShortDateString().ToString() + " " + System.DateTime.Now.ToLongTimeString().ToString();
		}

		private static String GetLogLevel(int level)
		{
			String log = "";
			
			// Any level without a case, including FATAL, is written as <UNKNOWN>.
			switch (level)
			{
				case MESSAGE:
					log = "<MESSAGE>";
					break;
				case WARNING:
					log = "<WARNING>";
					break;
				case ERROR:
					log = "<ERROR>";
					break;
				default:
					log = "<UNKNOWN>";
					break;

			}

			return log;
		}
	}
}
