using System.IO;

using com.cyvilix.admin.common;

namespace com.cyvilix.common
{
	/// <summary>
	/// The admin's part of AutoUpdater: patch, originator and update server from quabeRelConfig.xml.
	/// </summary>
	public partial class AutoUpdater
	{
		public static string updateText = "An update of XConsole has been downloaded. Install it now?";
		public static string updateErrorText = "The signature on the update did not check out. The update was not installed.";

		private static string Originator
		{
			get { return XmlAdminConfig.Originator; }
		}

		private static string PatchFilename
		{
			get { return XmlAdminConfig.PatchFilename; }
		}

		/// <summary>
		/// download first fetches update number NextUpdate from PatchUrl/NextUpdate/PatchFilename
		/// unless a patch is already waiting.
		/// </summary>
		public static UpdateStatus GetUpdateStatus(bool download)
		{
			if (download && !File.Exists(PatchPath))
			{
				HttpClient.url = XmlAdminConfig.PatchUrl + "/" + XmlAdminConfig.NextUpdate + "/" + PatchFilename;
				HttpClient.file = PatchPath;
				HttpClient.CreateJob(null);
				if (File.Exists(PatchPath))
					XmlAdminConfig.NextUpdate += 1;
			}
			return GetUpdateStatus();
		}
	}
}
