using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using com.cyvilix.admin.common;
using com.cyvilix.common;

namespace com.cyvilix.tests
{
	/// <summary>
	/// Starts the admin server as AdminManager.setupAdmin does after the licence check: the
	/// config in a home folder of its own, then the TCP listener and AdminClient.
	/// </summary>
	public static class AdminServer
	{
		public static readonly string Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xconsole-" + Path.GetRandomFileName())).FullName;
		private static bool _started = false;

		public static void Start()
		{
			if (_started)
				return;
			_started = true;
			CyvilixConstants.IsAdmin = true;
			CyvilixConstants.CyvilixHome = Home;

			// A test host has no strong-named entry exe to make the default config from.
			XmlConfigStatus config = new XmlConfigStatus();
			config.transportParams.hostListeningPort = 65001;
			config.transportParams.mcastAddress = "224.0.0.10";
			config.transportParams.mcastPort = 9925;
			config.transportParams.pgmAddress = "224.0.0.20";
			config.transportParams.pgmPort = 9945;
			config.transportParams.p2pChainPort = 9235;
			config.activityTimeout = 180;
			config.disablePing = true;
			Directory.CreateDirectory(Path.Combine(Home, "config"));
			using (TextWriter writer = new StreamWriter(Path.Combine(Home, "config", "quabeRelConfig.xml")))
				new XmlSerializer(typeof(XmlConfigStatus)).Serialize(writer, config);

			IPHostEntry host = Dns.GetHostByName(Dns.GetHostName());
			CyvilixConstants.HostIPAddress = host.AddressList[0].ToString();
			CyvilixConstants.HostName = host.HostName.ToUpper();
			CyvilixConstants.HostListeningPort = config.transportParams.hostListeningPort;
			CyvilixConstants.McastAddress = config.transportParams.mcastAddress;
			CyvilixConstants.McastPort = config.transportParams.mcastPort;
			CyvilixConstants.PGMAddress = config.transportParams.pgmAddress;
			CyvilixConstants.PGMPort = config.transportParams.pgmPort;
			CyvilixConstants.P2pChainPort = config.transportParams.p2pChainPort;
			// as setupAdmin does; it loads the config above while the home folder is this one
			ActivityTimer.calledOnce = true;

			TCPListener.GetInstance().Initialize(IPAddress.Parse(CyvilixConstants.HostIPAddress), CyvilixConstants.HostListeningPort).Start();
			AdminClient.GetInstance().Initialize();
		}

		/// <summary>
		/// Waits up to 30 s for the task's report to be complete.
		/// </summary>
		public static TaskRecord WaitForReport(string taskID)
		{
			for (int i = 0; i < 300; i++, Thread.Sleep(100))
			{
				TaskRecord record = TaskManager.getStatus(taskID);
				if (record != null && record.IsComplete())
					return record;
			}
			throw new TimeoutException("No complete report for " + taskID);
		}
	}
}
