namespace com.cyvilix.common
{
	/// <summary>
	/// Passes log lines, task report refreshes and popups to the console form, which sets
	/// GUILogImpl. Calls made before the form exists are dropped.
	/// </summary>
	public class GUILog
	{
		public static GUILogInterface GUILogImpl = null;

		public static void logText(string s)
		{
			GUILogInterface impl = GUILogImpl;
			if (impl != null)
				impl.logText(s);
		}

		public static void refreshTaskReport(string taskID)
		{
			GUILogInterface impl = GUILogImpl;
			if (impl != null)
				impl.refreshTaskReport(taskID);
		}

		public static void popText(string title, string text)
		{
			GUILogInterface impl = GUILogImpl;
			if (impl != null)
				impl.popText(title, text);
		}
	}
}
