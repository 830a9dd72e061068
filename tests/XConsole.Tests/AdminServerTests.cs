using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.cyvilix.admin.common;
using com.cyvilix.admin.commongui;
using com.cyvilix.common;
using Microsoft.CSharp;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The admin server behind the licence with a real agent.
	/// </summary>
	public class AdminServerTests
	{
		static string Host { get { return CyvilixConstants.HostName; } }

		internal static void Until(Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++)
				Thread.Sleep(100);
			Assert.True(done());
		}

		static string NewFile(string dir, string name, int seed)
		{
			byte[] data = new byte[150000];
			new Random(seed).NextBytes(data);
			File.WriteAllBytes(Path.Combine(dir, name), data);
			return Path.Combine(dir, name);
		}

		static string Folder(string home, string name)
		{
			return Directory.CreateDirectory(Path.Combine(home, name)).FullName;
		}

		[Fact]
		public void RemoteCopyOverTcpArrivesAndIsReported()
		{
			AdminServer.Start();
			using (AgentProcess agent = new AgentProcess())
			{
				string source = Folder(AdminServer.Home, "copy");
				string target = Folder(agent.Home, "in");
				string file = NewFile(source, "a.bin", 1);

				TaskHandler.GetInstance().AddCopyFileTask("tcp-copy", "FileCopy", "a.bin", source, target, "tcp", new ArrayList { Host });
				TaskHandler.GetInstance().AddCopyFileTask("tcp-missing", "FileCopy", "missing.bin", source, target, "tcp", new ArrayList { Host });

				TaskRecord report = AdminServer.WaitForReport("tcp-copy");
				Assert.Equal("Success", report.getHostStatus(Host));
				Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(target, "a.bin")));
				Assert.Contains("Status=\"Success\"", File.ReadAllText(Path.Combine(AdminServer.Home, "report", "FileCopy", "tcp-copy.txt")));
				Assert.Equal("Failure", AdminServer.WaitForReport("tcp-missing").getHostStatus(Host));
			}
		}

		/// <summary>
		/// Add Host pings the agent into the active list; Refresh pings it back after it dropped out;
		/// Delete Host removes it.
		/// </summary>
		[Fact]
		public void HostListsFollowTheAgentsAnswers()
		{
			AdminServer.Start();
			RemoteEndPointHandler hosts = RemoteEndPointHandler.GetInstance();
			using (new AgentProcess())
			{
				hosts.AddRemoteClient(Host, true);
				Until(() => hosts.isActive(Host));

				hosts.removeFromActiveList(Host);
				ActivityTimer.pingAll(false);
				Until(() => hosts.isActive(Host));

				hosts.RemoveRemoteClient(Host);
				Assert.False(hosts.isActive(Host) || hosts.Exists(Host));
			}
		}

		/// <summary>
		/// A subnet's hosts that answer go to the PingHandler, network and broadcast addresses left out;
		/// an entry that can't be read is skipped, and the sweep goes on with the others.
		/// Without the console the handler's own worker takes the first address ever queued and waits.
		/// </summary>
		[Fact]
		public void PingSweepSkipsABadEntryAndHandsTheSubnetsAnsweringHostsToThePingHandler()
		{
			AdminServer.Start();
			PingHandler handler = PingHandler.GetInstance();
			// the form's Add Subnet (the config class is internal to the admin)
			Type config = typeof(TaskManager).Assembly.GetType("com.cyvilix.admin.common.XmlAdminConfig");
			config.GetMethod("AddIPAndMask").Invoke(null, new object[] { "127.0.0.0", "not-a-mask" });
			config.GetMethod("AddIPAndMask").Invoke(null, new object[] { "127.0.0.0", "255.255.255.252" });
			List<string> found = new List<string>();
			try
			{
				PingMonitor.ping();
				Thread.Sleep(3000); // the two loopback hosts answer at once
				PingMonitor.syncStop();
			}
			finally
			{
				config.GetProperty("Masks").SetValue(null, null);
			}
			handler.AddIPAddress(IPAddress.None);
			Thread drain = new Thread(() => { for (IPAddress a; !(a = handler.RemoveNextIPAddress()).Equals(IPAddress.None); ) found.Add(a.ToString()); });
			drain.IsBackground = true;
			drain.Start();
			Assert.True(drain.Join(10000));
			Assert.Contains("127.0.0.2", found);
			Assert.Subset(new HashSet<string> { "127.0.0.1", "127.0.0.2" }, new HashSet<string>(found));
		}

		/// <summary>
		/// The console's bulk copy: a CSV row names an active host and its files.
		/// </summary>
		[Fact]
		public void BulkCsvCopyArrivesAtTheActiveHost()
		{
			AdminServer.Start();
			RemoteEndPointHandler hosts = RemoteEndPointHandler.GetInstance();
			using (AgentProcess agent = new AgentProcess())
			{
				string source = Folder(AdminServer.Home, "bulk");
				string target = Folder(agent.Home, "bulk");
				string[] files = { NewFile(source, "b1.bin", 2), NewFile(source, "b2.bin", 3) };
				string csv = Path.Combine(source, "files.csv");
				File.WriteAllText(csv, Host + ",b1.bin,b2.bin\n");
				hosts.AddRemoteClient(Host, true);
				try
				{
					Until(() => hosts.isActive(Host));
					CopyFileParser.ParseCSV(csv, source, target, "tcp");
				}
				finally
				{
					hosts.RemoveRemoteClient(Host);
				}

				foreach (string id in TaskManager.getTaskIDListByType("BulkFileCopy"))
					Assert.Equal("Success", AdminServer.WaitForReport(id).getHostStatus(Host));
				foreach (string file in files)
					Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(target, Path.GetFileName(file))));
			}
		}

		/// <summary>
		/// Install Software runs an exe installer on the agent; List Remote Files reports its folder.
		/// </summary>
		[Fact]
		public void AgentActionsInstallAnExeAndListRemoteFiles()
		{
			AdminServer.Start();
			using (AgentProcess agent = new AgentProcess())
			{
				string marker = Path.Combine(agent.Home, "installed.txt");
				string installer = Path.Combine(Folder(AdminServer.Home, "setup"), "setup-" + Guid.NewGuid().ToString("N") + ".exe");
				new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = installer },
					"class S { static void Main() { System.IO.File.WriteAllText(@\"" + marker + "\", \"ok\"); } }");

				TaskHandler.GetInstance().AddCyvilixWMIInstallComandTask("install", installer, true, null, "tcp", null, "exe", new ArrayList { Host });
				TaskRecord report = AdminServer.WaitForReport("install");
				Assert.Equal("Success", report.getHostStatus(Host));
				Assert.Contains("exe installation success", report.getHostResult(Host));
				Assert.True(File.Exists(marker));

				TaskHandler.GetInstance().AddListFilesCommandTask("list", agent.Home, "tcp", new ArrayList { Host });
				Assert.Contains(marker, AdminServer.WaitForReport("list").getHostFileList(Host));
			}
		}

		/// <summary>
		/// One record to the admin's listener, as an agent or the XConsole API sends it.
		/// </summary>
		static TaskRecord Send(Task record, bool reply)
		{
			using (TcpClient client = new TcpClient(CyvilixConstants.HostIPAddress, CyvilixConstants.HostListeningPort))
			{
				record.FlushXml(client.GetStream());
				return reply ? new TaskRecord(client.GetStream()) : null;
			}
		}

		static Task Request(string id, string name)
		{
			Task request = new Task(id, name, "tcp", new ArrayList { "NO-AGENT-HOST" }, false);
			request.Originator = CyvilixConstants.OriginatorServiceClient;
			return request;
		}

		[Fact]
		public void ListenerHandlesAgentsAndServiceClients()
		{
			AdminServer.Start();
			// an agent's report of a task
			TaskManager.addTask(new TaskRecord("reported", "FileCopy", "multicast", new ArrayList { "HOSTA" }, false));
			Task agentReport = new Task();
			agentReport.Originator = "Agent";
			agentReport.TaskID = "reported";
			agentReport.TaskName = "FileCopy";
			agentReport.SenderHostname = "HOSTA";
			agentReport.SenderTaskStatus = "Success";
			Send(agentReport, false);
			Until(() => TaskManager.getStatus("reported").SuccessCount == 1);

			// an agent's TcpPing of a known host that its own ping missed
			RemoteEndPointHandler hosts = RemoteEndPointHandler.GetInstance();
			hosts.AddRemoteClient(Host, false);
			try
			{
				Until(() => hosts.isOffline(Host));
				Task ping = new Task();
				ping.Originator = "Agent";
				ping.TaskName = "TcpPing";
				ping.SenderHostname = Host;
				Send(ping, false);
				Until(() => hosts.isActive(Host));
			}
			finally
			{
				hosts.RemoveRemoteClient(Host);
			}

			// the API's requests are queued as the admin's own tasks
			Task copy = Request("api-copy", "FileCopy");
			copy.CopyFileName = "a.bin";
			copy.CopyFileLocalDir = "/in";
			copy.CopyFileRemoteDir = "/out";
			Task exe = Request("api-exe", "CommandType");
			exe.CommandType = "exe";
			exe.InstallFilePath = "/in/setup.exe";
			Task msi = Request("api-msi", "CommandType");
			msi.CommandType = "msi";
			msi.InstallFilePath = "/in/setup.msi";
			Task list = Request("api-list", "ListFiles");
			list.ListFilesDirName = "/out";
			Task delete = Request("api-delete", "DeleteFiles");
			delete.DeleteFileName = "/out/a.bin";
			foreach (Task request in new[] { copy, exe, msi, list, delete })
				Send(request, false);
			Until(() => TaskManager.getStatus("api-delete") != null);
			Assert.Equal("/out/a.bin", TaskManager.getStatus("api-delete").DeleteFileName);
			Assert.Equal("/out", TaskManager.getStatus("api-list").ListFilesDirName);
			Assert.Equal("setup.msi", TaskManager.getStatus("api-msi").InstallFileName);
			Assert.Equal("msi", TaskManager.getStatus("api-msi").CommandType);
			Assert.Equal("exe", TaskManager.getStatus("api-exe").CommandType);
			Assert.Equal("/out", TaskManager.getStatus("api-copy").CopyFileRemoteDir);

			// a status query is answered with the admin's record, and queues nothing
			Task query = Request("reported", "CommandType");
			query.CommandType = "Query";
			TaskRecord answer = Send(query, true);
			Assert.Equal("FileCopy", answer.TaskName);
			Assert.Equal("Success", answer.getHostStatus("HOSTA"));
		}
	}
}
