using System.Reflection;

using com.cyvilix.agent;

namespace com.cyvilix.common
{
	/// <summary>
	/// The agent's part of AutoUpdater: patch and originator from draveNexConfig.xml.
	/// </summary>
	public partial class AutoUpdater
	{
		private static string Originator
		{
			get { return XmlAgentConfig.Originator; }
		}

		private static string PatchFilename
		{
			get { return XmlAgentConfig.PatchFilename; }
		}

		/// <summary>
		/// This exe's version packed into an int, sent as Sender@AgentVersion.
		/// </summary>
		public static int GetThisVersion()
		{
			return CyvilixUtil.getVersion(Assembly.GetExecutingAssembly().GetName().Version);
		}
	}
}
