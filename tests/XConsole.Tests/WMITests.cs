using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.cyvilix.admin.common;
using com.cyvilix.common;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// WMI-Actions as the console runs them: RemoteServiceController queues the work, WMI answers
	/// through the System.Management stand-in, the outcome reaches GUILog. Services, products and
	/// hotfixes live in the stand-in's state file (CYVILIX_STUB_STATE).
	/// </summary>
	public class WMITests : IDisposable, GUILogInterface
	{
		private readonly string _state = Path.GetTempFileName();
		private readonly List<string> _texts = new List<string>();
		/// <summary>
		/// Two names for this machine, so each query shows two hosts.
		/// </summary>
		private readonly string[] _hosts = { "localhost", Environment.MachineName };

		public WMITests()
		{
			AdminServer.Start();
			Environment.SetEnvironmentVariable("CYVILIX_STUB_STATE", _state);
			// One record per line, tab-separated, the kind of record first.
			File.WriteAllText(_state, "service\tLorleNex\tLorleNex\tStopped\nhotfix\tKB100\tSecurity Update\n");
			// This class receives the GUI log output until Dispose resets it.
			GUILog.GUILogImpl = this;
		}

		public void Dispose()
		{
			GUILog.GUILogImpl = null;
			File.Delete(_state);
		}

		/// <summary>
		/// Locked because the logged texts arrive from the controller's worker threads while Logged
		/// reads them.
		/// </summary>
		void GUILogInterface.logText(string s) { lock (_texts) _texts.Add(s); }
		void GUILogInterface.refreshTaskReport(string taskID) { }
		void GUILogInterface.popText(string title, string text) { lock (_texts) _texts.Add(text); }

		/// <summary>
		/// The first text logged that contains part, waiting up to 10 s.
		/// </summary>
		private string Logged(string part)
		{
			// Polls up to 100 times at 100 ms, about 10 s.
			for (int i = 0; i < 100; i++, Thread.Sleep(100))
				lock (_texts)
					foreach (string s in _texts)
						if (s.Contains(part))
							return s;
			// The failure message lists everything logged so far.
			throw new Exception("Nothing logged with: " + part + " in: " + String.Join("|", _texts));
		}

		/// <summary>
		/// The first value indexes the queries array below, so their orders must match.
		/// </summary>
		[Theory]
		[InlineData(0, "DeviceID: /")]
		[InlineData(1, "Name: LorleNex")]
		[InlineData(2, "Select Hosts from the AllTab to view Installed Software")]
		[InlineData(3, "HotFixID: KB100")]
		[InlineData(4, "ProcessId: 1\t")]
		public void QueryShowsEachHost(int query, string expected)
		{
			Action<string[]>[] queries = { RemoteServiceController.queryDisk, RemoteServiceController.queryService,
				RemoteServiceController.queryInstalledSoftware, RemoteServiceController.queryInstalledHotFixes, RemoteServiceController.queryProcess };
			queries[query](_hosts);
			// Each query's shown result contains this phrase, so it finds the output of any of the
			// five.
			string shown = Logged("Select Hosts");
			// Every host gets a section of its own.
			Assert.Contains("On Host: localhost\n", shown);
			Assert.Contains("On Host: " + Environment.MachineName + "\n", shown);
			Assert.Contains(expected, shown);
		}

		[Fact]
		public void StartStopServiceChangesTheServiceState()
		{
			RemoteServiceController.manageRemoteServiceAll(new string[] { "localhost" }, "LorleNex", true);
			Logged("LorleNex started successfully");
			Assert.Contains("State: Running", WMI.queryService("localhost"));
			RemoteServiceController.manageRemoteServiceAll(new string[] { "localhost" }, "LorleNex", false);
			Logged("LorleNex stopped successfully");
			Assert.Contains("State: Stopped", WMI.queryService("localhost"));
		}

		[Fact]
		public void StartOnAllKnownHostsNamesEachHost()
		{
			// Registers this machine so the overload without a host list has a host to act on.
			RemoteEndPointHandler.GetInstance().AddRemoteClient(Environment.MachineName, true);
			RemoteServiceController.manageRemoteServiceAll("LorleNex", true);
			// The message names the host in upper case.
			Logged("LorleNex started successfully on : " + Environment.MachineName.ToUpper());
		}

		[Fact]
		public void GetRemoteServicesListsTheHostsServices()
		{
			Assert.Equal("LorleNex", com.cyvilix.admin.RemoteQueryManager.GetRemoteServices(Environment.MachineName)[0].DisplayName);
		}

		/// <summary>
		/// Client-Admin, Install Agent By WMI: the runtime first, as the host lacks it, then the agent's
		/// msi, both from the console's CA folder.
		/// </summary>
		[Fact]
		public void InstallAgentInstallsTheRuntimeThenTheAgent()
		{
			string home = CyvilixConstants.CyvilixHome;
			// CyvilixHome is static, so it is set for this test and restored in the finally.
			CyvilixConstants.CyvilixHome = Path.Combine(AdminServer.Home, "wmitest");
			string ca = Directory.CreateDirectory(Path.Combine(CyvilixConstants.CyvilixHome, "CA")).FullName;
			try
			{
				foreach (string file in new string[] { "netfx.msi", "netfx1.cab", "draveNex.msi" })
					File.WriteAllText(Path.Combine(ca, file), "package");
				RemoteServiceController.installAgent(new string[] { "localhost" });
				Logged("Agent Installed successfully on : localhost");
				Logged(".NET successfully installed");
				string installed = WMI.queryInstalledSoftware("localhost");
				// The tab makes this match the product netfx exactly.
				Assert.Contains("Name: netfx\t", installed);
				Assert.Contains("Name: draveNex", installed);
			}
			finally
			{
				Directory.Delete(ca, true);
				CyvilixConstants.CyvilixHome = home;
			}
		}

		[Fact]
		public void StartOfAnUnknownServiceFails()
		{
			RemoteServiceController.manageRemoteServiceAll(new string[] { "localhost" }, "NoSuchService", true);
			Logged("Remote start/stop operation failed for service: NoSuchService");
		}

		[Fact]
		public void InstallThenUninstallShowsInInstalledSoftware()
		{
			string msi = Path.Combine(Path.GetTempPath(), "WMITestPackage.msi");
			File.WriteAllText(msi, "package");
			RemoteServiceController.installRemoteSoftware(new string[] { "localhost" }, msi, "msi", "");
			Logged("Software Installed successfully");
			Assert.Contains("Name: WMITestPackage", WMI.queryInstalledSoftware("localhost"));
			RemoteServiceController.uninstallRemoteSoftware(new string[] { "localhost" }, "WMITestPackage");
			Logged("UnInstalled successfully");
			Assert.DoesNotContain("WMITestPackage", WMI.queryInstalledSoftware("localhost"));
		}

		[Fact]
		public void InstallOfAMissingInstallerFails()
		{
			RemoteServiceController.installRemoteSoftware(new string[] { "localhost" }, "/no/such/package.msi", "msi", "");
			// The message has two spaces before the path, as logged.
			Logged("Remote install operation failed for:  /no/such/package.msi");
		}

		[Fact]
		public void StartProcessRunsItAndEndProcessEndsIt()
		{
			string exe = Path.Combine(AdminServer.Home, "wmitestsleep");
			// A copy under its own name, so the process query finds only this process.
			File.Copy("/bin/sleep", exe, true);
			// Sleeps 300 s, so it is still running when queried.
			RemoteServiceController.createRemoteProcess(new string[] { "localhost" }, exe, "300");
			Logged("Process created successfully");
			// Gives the process time to appear; the sleep after ending it gives it time to go.
			Thread.Sleep(500);
			Assert.Contains("Name: wmitestsleep", WMI.queryProcess("localhost"));
			RemoteServiceController.endRemoteProcess(new string[] { "localhost" }, "wmitestsleep", "");
			Logged("terminate process completed successfully");
			Thread.Sleep(500);
			Assert.DoesNotContain("Name: wmitestsleep", WMI.queryProcess("localhost"));
		}
	}
}
