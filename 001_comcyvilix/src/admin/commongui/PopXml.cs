using System.IO;

namespace com.cyvilix.admin.commongui
{
	/// <summary>
	/// Shows a task report: setting XmlPath loads the report file's XML into the text window.
	/// </summary>
	public class PopXml : PopText
	{
		public string XmlPath
		{
			set
			{
				Title = "Task Report - " + Path.GetFileName(value);
				RichText = File.ReadAllText(value);
			}
		}
	}
}
