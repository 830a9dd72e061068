using System.ServiceProcess;

namespace com.cyvilix.admin
{
	/// <summary>
	///    This is the access class for Admin GUI Connects to admin server to query all the
	///    remote agents.
	/// </summary>
	public class RemoteQueryManager
	{
		/// <summary>
		/// Lists the services on the named machine; the current user needs rights on that machine
		/// or the call throws.
		/// </summary>
		public static ServiceController [] GetRemoteServices(string machineName)
		{
			return System.ServiceProcess.ServiceController.GetServices(machineName);
		}
	}
}
