using System;
using System.Threading;
using com.cyvilix.common;
using com.cyvilix.xc.api.client;

namespace com.cyvilix.xc.api.example
{
	/// <summary>
	/// Copies two files to an agent through the admin, then prints each task's status.
	/// Usage: XConsoleExample adminHost adminPort agentHost sourceFolder destinationFolder file1 file2
	/// </summary>
	public class Example
	{
		public static int Main(string[] args)
		{
			if (args.Length != 7)
			{
				Console.WriteLine("Usage: XConsoleExample adminHost adminPort agentHost sourceFolder destinationFolder file1 file2");
				return 2;
			}
			using (XConsoleService service = new XConsoleService(args[0], int.Parse(args[1])))
			{
				TaskServiceInterface tasks = service.GetTaskService();
				string[] receivers = new string[] { args[2] };
				string[] ids = new string[2];
				for (int i = 0; i < ids.Length; i++)
					ids[i] = tasks.CreateFileCopyTask(args[5 + i], args[3], args[4], "tcp", receivers);

				foreach (string id in ids)
				{
					TaskReportDataInterface report = null;
					for (int tries = 0; tries < 30; tries++)
					{
						try
						{
							report = tasks.GetTaskStatus(id);
							if (report.getStatus() == CyvilixConstants.TASK_STATUS_COMPLETED)
								break;
						}
						catch (CyvilixException)
						{
							// The admin has not filed the task yet.
						}
						Thread.Sleep(1000);
					}
					if (report == null)
					{
						Console.WriteLine(id + ": no report");
						continue;
					}
					Console.WriteLine(id + ": " + report.getStatus());
					foreach (string host in report.getHostnames())
						Console.WriteLine("  " + host + ": " + report.getHostStatus(host) + " " + report.getHostExceptionMessage(host));
				}
			}
			return 0;
		}
	}
}
