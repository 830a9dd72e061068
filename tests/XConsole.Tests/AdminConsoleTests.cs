using System.Collections.Generic;
using System.IO;
using com.cyvilix.admin.common;
using com.cyvilix.common;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The admin console behind the licence, without a display.
	/// </summary>
	public class AdminConsoleTests
	{
		private class RecordingConsole : GUILogInterface
		{
			public readonly List<string> Refreshed = new List<string>();
			public void logText(string s) { }
			public void refreshTaskReport(string taskID) { Refreshed.Add(taskID); }
			public void popText(string title, string text) { }
		}

		/// <summary>
		/// A task report reaches the console only once the console is set; before that (AdminClient
		/// starts before the form) GUILog drops it.
		/// </summary>
		[Fact]
		public void TaskReportRefreshReachesTheConsoleOnceItIsSet()
		{
			if (CyvilixConstants.CyvilixHome == null)
				CyvilixConstants.CyvilixHome = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			GUILog.GUILogImpl = null;
			TaskManager.reportStatus("before-form", "ListFiles", "HOSTA", "Success", null, null, null);

			RecordingConsole console = new RecordingConsole();
			GUILog.GUILogImpl = console;
			try
			{
				TaskManager.reportStatus("task-1", "ListFiles", "HOSTA", "Success", null, null, null);
			}
			finally
			{
				GUILog.GUILogImpl = null;
			}
			Assert.Equal(new[] { "task-1" }, console.Refreshed);
		}
	}
}
