namespace com.cyvilix.common
{
	/// <summary>
	/// Summary description for GUILogInterface.
	/// </summary>
	public interface GUILogInterface
	{
		void logText(string s);
		void refreshTaskReport(string taskID);
		void popText(string title,string text);
	}
}
