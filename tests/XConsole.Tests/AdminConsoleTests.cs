using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using com.cyvilix.admin.common;
using com.cyvilix.admin.commongui;
using com.cyvilix.admin.gui;
using com.cyvilix.common;
using Microsoft.CSharp;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The admin console behind the licence. Tests of the form need an X display: without DISPLAY
	/// they start Xvfb, which ends with this process.
	/// </summary>
	public class AdminConsoleTests : IDisposable
	{
		private class RecordingConsole : GUILogInterface
		{
			public readonly List<string> Refreshed = new List<string>();
			public void logText(string s) { }
			public void refreshTaskReport(string taskID) { Refreshed.Add(taskID); }
			public void popText(string title, string text) { }
		}

		private static readonly string Registry = Path.Combine(AdminServer.Home, "registry");

		static AdminConsoleTests()
		{
			// Mono's registry (HKLM) lives where MONO_REGISTRY_PATH says; it is read on first use.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
			if (Environment.GetEnvironmentVariable("DISPLAY") == null)
			{
				ProcessStartInfo xvfb = new ProcessStartInfo("/bin/sh", "-c \"Xvfb -displayfd 3 -nolisten tcp 3>&1 >/dev/null 2>&1 & while kill -0 "
					+ Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 1; done; kill $!\"");
				xvfb.UseShellExecute = false;
				xvfb.RedirectStandardOutput = true;
				Environment.SetEnvironmentVariable("DISPLAY", ":" + Process.Start(xvfb).StandardOutput.ReadLine());
			}
		}

		/// <summary>
		/// The form takes GUILog and WMI's credentials prompt; other tests must not see it.
		/// </summary>
		public void Dispose()
		{
			GUILog.GUILogImpl = null;
			WMI.setIDFunction(null);
			QuabeRel._instance = null;
		}

		private static QuabeRel Console()
		{
			AdminServer.Start();
			Form form = new AdminApplicationContext().MainForm;
			form.Show();
			return (QuabeRel)form;
		}

		private static MenuItem Menu(Form form, string menu, string item)
		{
			return form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == menu).MenuItems.Cast<MenuItem>().Single(m => m.Text == item);
		}

		private static IEnumerable<T> All<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T)
					yield return (T)c;
				foreach (T inner in All<T>(c))
					yield return inner;
			}
		}

		/// <summary>
		/// Runs action, answering each modal window it opens with answer; returns their captions.
		/// </summary>
		private static List<string> Answering(DialogResult answer, Action action)
		{
			List<string> captions = new List<string>();
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
			{
				timer.Interval = 200;
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
					{
						captions.Add(f.Text);
						f.DialogResult = answer;
					}
				};
				timer.Start();
				action();
			}
			return captions;
		}

		private static TaskRecord CompletedTask(string taskID)
		{
			TaskManager.addTask(new TaskRecord(taskID, "ListFiles", "TCP", new ArrayList(new string[] { "HOSTA" })));
			TaskManager.reportStatus(taskID, "ListFiles", "HOSTA", "Success", null, null, "C:\\report.txt");
			return TaskManager.getTaskDataByID(taskID);
		}

		private static XmlConfigStatus Config()
		{
			Type config = typeof(AdminManager).Assembly.GetType("com.cyvilix.admin.common.XmlAdminConfig");
			config.GetProperty("Filename").GetValue(null, null);
			return (XmlConfigStatus)config.GetField("xml", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		private static XmlConfigStatus ConfigFile()
		{
			return ConfigFile(AdminServer.Home);
		}

		private static XmlConfigStatus ConfigFile(string home)
		{
			using (TextReader reader = new StreamReader(Path.Combine(home, "config", "quabeRelConfig.xml")))
				return (XmlConfigStatus)new XmlSerializer(typeof(XmlConfigStatus)).Deserialize(reader);
		}

		/// <summary>
		/// Threads named as the ping handler's worker, "cyviLix Ping Handler" (Linux keeps 15 characters).
		/// </summary>
		private static int PingWorkers()
		{
			int count = 0;
			foreach (string thread in Directory.GetDirectories("/proc/self/task"))
				try
				{
					if (File.ReadAllText(Path.Combine(thread, "comm")).Trim() == "cyviLix Ping Ha")
						count++;
				}
				catch (IOException)
				{
					// the thread ended meanwhile
				}
			return count;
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
			TaskManager.reportStatus("task-1", "ListFiles", "HOSTA", "Success", null, null, null);
			Assert.Equal(new[] { "task-1" }, console.Refreshed);
		}

		/// <summary>
		/// Started as a user starts it, without a key from the vendor, the admin stops at the
		/// licence message; a key file with a made-up signature is refused as well.
		/// </summary>
		[Fact]
		public void TheAdminStopsAtTheLicenceWithoutAValidKey()
		{
			string home = CyvilixConstants.CyvilixHome;
			Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\cyviLix Technologies").SetValue("INSTALLDIR", AdminServer.Home);
			try
			{
				CyvilixException e = Assert.Throws<CyvilixException>(() => AdminManager.setupAdmin());
				Assert.Contains("License key not found", e.Message);

				string keyFile = (string)typeof(LicenseVerifier).GetField("KeyFilePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				File.WriteAllText(keyFile, "<Key>\n<Company>Me</Company>\n<ExpiryDate>2099-12-31</ExpiryDate>\n<AgentCount>999</AgentCount>\n<Hlen>128</Hlen>\n<Hkey>"
					+ new string('A', 256) + "</Hkey>\n</Key>");
				try
				{
					Assert.True(LicenseVerifier.GetInstance().IsExpired());
					Assert.StartsWith("Invalid license key", LicenseVerifier.GetInstance().DisplayMessage);
				}
				finally
				{
					File.Delete(keyFile);
				}
			}
			finally
			{
				CyvilixConstants.CyvilixHome = home;
			}
		}

		[Fact]
		public void ClearAllTaskReportsDeletesTheReportFiles()
		{
			AdminServer.Start();
			TaskRecord task = CompletedTask("clear-me");
			Assert.True(File.Exists(task.XmlFileName));

			TaskManager.clearCompletedList();
			Assert.False(File.Exists(task.XmlFileName));
			Assert.Null(TaskManager.getTaskDataByID("clear-me"));
		}

		/// <summary>
		/// The update comes from PatchUrl/NextUpdate/PatchFilename (here a server on this machine);
		/// one that is not signed by the Originator is refused and the exe stays.
		/// </summary>
		[Fact]
		public void SelfUpdateDownloadsThePatchAndRefusesABadSignature()
		{
			AdminServer.Start();
			XmlConfigStatus config = Config();
			XmlUpdateStatus saved = config.updateStatus;
			string exe = typeof(AdminManager).Assembly.Location;
			string patch = Path.Combine(Path.GetDirectoryName(exe), "adminTestUpdate");
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			using (HttpListener server = new HttpListener())
			{
				server.Prefixes.Add("http://127.0.0.1:" + port + "/");
				server.Start();
				server.BeginGetContext(r =>
				{
					HttpListenerContext c = server.EndGetContext(r);
					byte[] body = System.Text.Encoding.ASCII.GetBytes(c.Request.Url.AbsolutePath);
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}, null);
				config.updateStatus.patch.patchUrl = "http://127.0.0.1:" + port + "/updates";
				config.updateStatus.patch.patchFilename = "adminTestUpdate";
				config.updateStatus.nextUpdate = 7;
				config.updateStatus.originator = "1EBE4E8E537A37D1";
				try
				{
					Assert.Equal(UpdateStatus.ApplyUpdate, AutoUpdater.GetUpdateStatus(true));
					Assert.Equal("/updates/7/adminTestUpdate", File.ReadAllText(patch));
					Assert.Equal(8, ConfigFile().updateStatus.nextUpdate);

					long size = new FileInfo(exe).Length;
					Assert.Throws<SecurityException>(() => AutoUpdater.ApplyUpdate());
					Assert.Equal(size, new FileInfo(exe).Length);
				}
				finally
				{
					File.Delete(patch);
					config.updateStatus = saved;
				}
			}
		}

		/// <summary>
		/// A config file cut short, as by an interrupted rewrite, gives way to the defaults when the
		/// config is first read. That is once a process, so a strong-named program of its own reads
		/// it, as the admin does after setting its home folder.
		/// </summary>
		[Fact]
		public void ATruncatedConfigFileGivesWayToTheDefaults()
		{
			string home = Directory.CreateDirectory(Path.Combine(AdminServer.Home, "truncated", "config")).Parent.FullName;
			XmlConfigStatus config = new XmlConfigStatus();
			config.transportParams.hostListeningPort = 65009;
			StringWriter text = new StringWriter();
			new XmlSerializer(typeof(XmlConfigStatus)).Serialize(text, config);
			File.WriteAllText(Path.Combine(home, "config", "quabeRelConfig.xml"), text.ToString().Substring(0, text.ToString().Length / 2));

			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config-" + Path.GetRandomFileName() + ".exe");
			CompilerParameters options = new CompilerParameters(new[] { typeof(AdminManager).Assembly.Location }, exe);
			options.GenerateExecutable = true;
			options.CompilerOptions = "/keyfile:" + Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../cyvilix.snk"));
			Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(options, "class C { static void Main(string[] a) {"
				+ " com.cyvilix.common.CyvilixConstants.CyvilixHome = a[0]; System.Console.Write(typeof(com.cyvilix.admin.common.AdminManager).Assembly"
				+ ".GetType(\"com.cyvilix.admin.common.XmlAdminConfig\").GetProperty(\"HostListeningPort\").GetValue(null, null)); } }").Errors);
			try
			{
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + home + "\"");
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				using (Process admin = Process.Start(start))
				{
					Assert.Equal("65001", admin.StandardOutput.ReadToEnd());
					admin.WaitForExit();
				}
				Assert.Equal(65001, ConfigFile(home).transportParams.hostListeningPort);
			}
			finally
			{
				File.Delete(exe);
			}
		}

		/// <summary>
		/// The console opens with its menus, toolbar and the All, Active and Offline agent lists.
		/// </summary>
		[Fact]
		public void TheConsoleOpensBehindTheLicence()
		{
			QuabeRel form = Console();
			Assert.Same(QuabeRel.Instance, form);
			Assert.Equal(new[] { "File", "Server-Admin", "Client-Admin", "View", "WMI-Actions", "Agent-Actions", "Monitor", "Help" },
				form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.NotEmpty(All<ToolBar>(form).Single().Buttons);
			Assert.Equal(new[] { "All", "Active", "Offline" }, All<TabControl>(form).Single().TabPages.Cast<TabPage>().Select(p => p.Text));
		}

		/// <summary>
		/// Agent Panel takes the agent lists out of the layout and back; Hide When Minimized is
		/// written to the config, which the context reads (minimizing needs a window manager).
		/// </summary>
		[Fact]
		public void TheViewMenuChangesTheLayoutAndHideWhenMinimized()
		{
			QuabeRel form = Console();
			Menu(form, "View", "Agent Panel").PerformClick();
			Assert.Empty(All<TabControl>(form));
			Menu(form, "View", "Agent Panel").PerformClick();
			Assert.Single(All<TabControl>(form));

			MenuItem hide = Menu(form, "View", "Hide When Minimized");
			bool hidden = hide.Checked;
			Assert.Equal(hidden, ConfigFile().hideOnMinimized);
			hide.PerformClick();
			Assert.Equal(!hidden, ConfigFile().hideOnMinimized);
			hide.PerformClick();
		}

		[Fact]
		public void AboutAndGettingStartedOpen()
		{
			QuabeRel form = Console();
			Assert.Equal(new[] { "About XConsole" }, Answering(DialogResult.OK, () => Menu(form, "Help", "About").PerformClick()));

			LinkLabel gettingStarted = All<LinkLabel>(form).Single(l => l.Text == "Getting Started");
			MethodInfo click = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
			Assert.Equal(new[] { "Getting Started" }, Answering(DialogResult.OK,
				() => click.Invoke(gettingStarted, new object[] { new LinkLabelLinkClickedEventArgs(gettingStarted.Links[0]) })));
		}

		/// <summary>
		/// Configure Transports refuses a port above 65535 and writes accepted values to the config.
		/// </summary>
		[Fact]
		public void ConfigureTransportsWritesTheConfig()
		{
			QuabeRel form = Console();
			Menu(form, "Server-Admin", "Configure Transports").PerformClick();
			GroupBox box = All<GroupBox>(form).Single(g => g.Text == "configure transports");
			TextBox mcastPort = All<TextBox>(box).Single(t => t.Text == "" + CyvilixConstants.McastPort);
			Button submit = All<Button>(box).Single(b => b.Text == "Submit");
			int port = CyvilixConstants.McastPort;
			try
			{
				mcastPort.Text = "70000";
				Assert.Equal(new[] { "Invalid Entry" }, Answering(DialogResult.OK, submit.PerformClick));
				Assert.Equal(port, ConfigFile().transportParams.mcastPort);

				mcastPort.Text = "9926";
				Assert.Equal(new[] { "cyviLix XConsole" }, Answering(DialogResult.Yes, submit.PerformClick));
				Assert.Equal(9926, ConfigFile().transportParams.mcastPort);
			}
			finally
			{
				mcastPort.Text = "" + port;
				Answering(DialogResult.Yes, submit.PerformClick);
			}
		}

		/// <summary>
		/// Monitor / Task Status Report lists the task under its type; View Report's PopXml shows
		/// the report file.
		/// </summary>
		[Fact]
		public void TaskStatusReportListsReportsAndViewReportShowsOne()
		{
			QuabeRel form = Console();
			TaskRecord task = CompletedTask("tree-task");
			Menu(form, "Monitor", "Task Status Report").PerformClick();
			TreeNode type = All<TreeView>(form).Single().Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "ListFiles");
			Assert.Contains("tree-task", type.Nodes.Cast<TreeNode>().Select(n => n.Text));

			using (PopXml report = new PopXml())
			{
				report.XmlPath = task.XmlFileName;
				Assert.Contains("ID=\"tree-task\"", report.RichText);
			}
		}

		/// <summary>
		/// Clear All Subnets empties the ping list and leaves the task reports.
		/// </summary>
		[Fact]
		public void ClearAllSubnetsEmptiesThePingListAndLeavesTheTaskReports()
		{
			QuabeRel form = Console();
			typeof(AdminManager).Assembly.GetType("com.cyvilix.admin.common.XmlAdminConfig").GetMethod("AddIPAndMask").Invoke(null, new object[] { "10.1.2.0", "24" });
			TaskRecord task = CompletedTask("kept-report");
			Assert.NotNull(ConfigFile().IPAndMasks);

			Assert.Equal(new[] { "Clear Subnets Status" }, Answering(DialogResult.OK, Menu(form, "Server-Admin", "Clear All Subnets").PerformClick));
			Assert.Null(ConfigFile().IPAndMasks);
			Assert.Same(task, TaskManager.getTaskDataByID("kept-report"));
			Assert.True(File.Exists(task.XmlFileName));
		}

		/// <summary>
		/// Remote Copy of a file named relative to the current folder copies that file to the active agents.
		/// </summary>
		[Fact]
		public void RemoteCopyOfARelativeFileNameArrivesAtTheAgent()
		{
			QuabeRel form = Console();
			RemoteEndPointHandler hosts = RemoteEndPointHandler.GetInstance();
			string host = CyvilixConstants.HostName;
			string cwd = Environment.CurrentDirectory;
			using (AgentProcess agent = new AgentProcess())
			{
				string source = Directory.CreateDirectory(Path.Combine(AdminServer.Home, "relative")).FullName;
				string target = Directory.CreateDirectory(Path.Combine(agent.Home, "relative")).FullName;
				File.WriteAllText(Path.Combine(source, "relative.txt"), "copied by its relative name");
				hosts.AddRemoteClient(host, true);
				try
				{
					AdminServerTests.Until(() => hosts.isActive(host));
					Menu(form, "Agent-Actions", "Remote Copy").PerformClick();
					All<TextBox>(form).Single(t => t.Name == "secondTextBoxOnGroupBox").Text = target;
					All<TextBox>(form).Single(t => t.Name == "thirdTextBoxOnGroupBox").Text = "relative.txt";
					All<RadioButton>(form).Single(r => r.Name == "firstRadioButtonOnSelectionGroupBox").Checked = true;
					Environment.CurrentDirectory = source;
					try
					{
						All<Button>(form).Single(b => b.Name == "submitButtonOnGroupBox").PerformClick();
					}
					finally
					{
						Environment.CurrentDirectory = cwd;
					}
					string id = TaskManager.getTaskIDListByType("FileCopy").Cast<string>().Single(t => t.StartsWith("relative.txt_"));
					Assert.Equal("Success", AdminServer.WaitForReport(id).getHostStatus(host));
					Assert.Equal("copied by its relative name", File.ReadAllText(Path.Combine(target, "relative.txt")));
				}
				finally
				{
					hosts.RemoveRemoteClient(host);
				}
			}
		}

		/// <summary>
		/// Dispose at shutdown closes the ping handler's queue: its worker ends instead of looping on it.
		/// </summary>
		[Fact]
		public void PingHandlerDisposeEndsItsWorker()
		{
			Console(); // the worker lists each address it takes once the console is there
			PingHandler.GetInstance();
			AdminServerTests.Until(() => PingWorkers() > 0);
			int workers = PingWorkers();
			PingHandler.GetInstance().Dispose();
			AdminServerTests.Until(() => PingWorkers() < workers);
		}
	}
}
