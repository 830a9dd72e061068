using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using com.cyvilix.agent;
using com.cyvilix.admin.common;
using com.cyvilix.common;
using com.cyvilix.pgm;
using Microsoft.CSharp;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The agent's jobs as the admin drives them: a record (and its file bytes) sent to the agent's
	/// TCPListener on 65000, the reply read back from the same socket; or sent by PGM, the file it
	/// writes showing the job done.
	/// </summary>
	public class AgentTests
	{
		static readonly string Dir = Path.Combine(Path.GetTempPath(), "lorlenex-tests-" + Guid.NewGuid().ToString("N"));

		static AgentTests()
		{
			// the agent's config as the signed service writes it on its first start (the test host is
			// not the entry assembly that XmlAgentConfig would take the originator from)
			Directory.CreateDirectory(Path.Combine(Dir, "config"));
			string token = BitConverter.ToString(typeof(DraveNex).Assembly.GetName().GetPublicKeyToken()).Replace("-", "");
			File.WriteAllText(Path.Combine(Dir, "config", "draveNexConfig.xml"),
				"<UpdateStatus xmlns='com.cyvilix.agent'><Originator>" + token + "</Originator><Patch Name='draveNexUpdate'/>" +
				"<LastKnownAdminInfo Port='0'/><AdminProbeIntervalOnInActivityInSecs>180</AdminProbeIntervalOnInActivityInSecs></UpdateStatus>");
			CyvilixConstants.CyvilixHome = Dir;
			DraveNex.GetInstance();
			Thread listener = TCPListener.GetInstance().Initialize(IPAddress.Loopback, CyvilixConstants.HostListeningPort);
			listener.Start();
		}

		static TaskRecord Send(Task task, byte[] bytes)
		{
			if (bytes != null)
				task.CopyFileSize = bytes.Length;
			for (int i = 0; ; i++)
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", 65000))
					{
						Stream stream = client.GetStream();
						task.execute(stream);
						if (bytes != null)
							stream.Write(bytes, 0, bytes.Length);
						return new TaskRecord(stream);
					}
				}
				catch (SocketException) when (i < 50)
				{
					Thread.Sleep(100); // the listener is (re)starting
				}
			}
		}

		/// <summary>
		/// An unsigned exe whose Main runs body.
		/// </summary>
		static string Compile(string name, string body)
		{
			string exe = Path.Combine(Dir, name);
			CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe };
			new CSharpCodeProvider().CompileAssemblyFromSource(options, "class S { static void Main() { " + body + " } }");
			return exe;
		}

		static Task NewTask(string name)
		{
			return new Task(Guid.NewGuid().ToString(), name, "tcp", null, false);
		}

		static TaskRecord Copy(string remoteDir, string name, byte[] bytes)
		{
			Task task = NewTask("FileCopy");
			task.CopyFileName = name;
			task.CopyFileLocalDir = Dir;
			task.CopyFileRemoteDir = remoteDir;
			return Send(task, bytes);
		}

		[Fact]
		public void FileCopyWritesTheBytesAtRemoteDir()
		{
			byte[] bytes = new byte[200000];
			new Random(3).NextBytes(bytes);
			TaskRecord reply = Copy(Dir, "copied.bin", bytes);
			Assert.Equal("Success", reply.SenderTaskStatus);
			Assert.Equal(CyvilixConstants.HostName, reply.SenderHostname);
			Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Dir, "copied.bin")));
		}

		[Fact]
		public void FileCopyIntoAMissingFolderFailsWithTheExceptionText()
		{
			TaskRecord reply = Copy(Path.Combine(Dir, "missing"), "x.txt", new byte[] { 1, 2, 3 });
			Assert.Equal("Failure", reply.SenderTaskStatus);
			Assert.Contains("x.txt", reply.ExceptionMessage);
		}

		[Fact]
		public void ListFilesRepliesTheNames()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Dir, "list")).FullName;
			File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
			Task task = NewTask("ListFiles");
			task.ListFilesDirName = dir;
			TaskRecord reply = Send(task, null);
			Assert.Equal("Success", reply.SenderTaskStatus);
			Assert.Equal(Path.Combine(dir, "a.txt"), reply.Sender.Files[0].name);
		}

		[Fact]
		public void DeleteFilesRemovesTheFile()
		{
			string file = Path.Combine(Dir, "gone.txt");
			File.WriteAllText(file, "x");
			Task task = NewTask("DeleteFiles");
			task.DeleteFileName = file;
			Assert.Equal("Success", Send(task, null).SenderTaskStatus);
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void CommandTypeExeRunsTheInstallerItWasSent()
		{
			string marker = Path.Combine(Dir, "installed.txt");
			string installer = Compile("setup.exe", "System.IO.File.WriteAllText(@\"" + marker + "\", \"ok\");");
			Task task = NewTask("CommandType");
			task.CommandType = "exe";
			task.InstallFilePath = installer;
			task.InstallFileName = "setup-" + Guid.NewGuid().ToString("N") + ".exe";
			task.IsInstall = true;
			TaskRecord reply = Send(task, File.ReadAllBytes(installer));
			Assert.Equal("Success", reply.SenderTaskStatus);
			Assert.Contains("exe installation success", reply.Result);
			Assert.True(File.Exists(marker));
		}

		/// <summary>
		/// The admin's TcpPing, which names its transports: the agent starts their listeners.
		/// </summary>
		static TaskRecord Register()
		{
			CyvilixConstants.McastAddress = "224.0.0.10";
			CyvilixConstants.McastPort = 9925;
			CyvilixConstants.PGMAddress = "224.0.0.20";
			CyvilixConstants.PGMPort = 9945;
			CyvilixConstants.P2pChainPort = 9235;
			Task task = NewTask("TcpPing");
			task.SenderHostname = "LOCALHOST";
			task.SenderIP = "127.0.0.1";
			task.SenderPort = 65011;
			return Send(task, null);
		}

		/// <summary>
		/// A FileCopy of a few bytes to Dir by PGM, as the admin's PGM runner sends it (a session of
		/// its own); true once the file is there whole.
		/// </summary>
		static bool PgmCopyArrives(string name)
		{
			Task task = new Task(Guid.NewGuid().ToString(), "FileCopy", "PGM", null, false);
			task.CopyFileName = name;
			task.CopyFileLocalDir = Dir;
			task.CopyFileRemoteDir = Dir;
			task.CopyFileSize = 3;
			using (PGMSocketStream stream = new PGMSocketStream(new PGMSender(CyvilixConstants.PGMAddress, CyvilixConstants.PGMPort)))
			{
				task.execute(stream);
				stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
			}
			string file = Path.Combine(Dir, name);
			for (int i = 0; i < 50; i++, Thread.Sleep(100))
				if (File.Exists(file) && new FileInfo(file).Length == 3)
					return true;
			return false;
		}

		[Fact]
		public void TcpPingRegistersTheAdminItNames()
		{
			Assert.Equal("Success", Register().SenderTaskStatus);
			Assert.Equal("127.0.0.1", TCPClient.GetInstance().AdminHostIP);
			Assert.Equal("LOCALHOST", TCPClient.GetInstance().AdminHostname);
			Assert.True(P2pChainListener.GetInstance().IsActive());
		}

		[Fact]
		public void PgmJobsRunOneAfterAnotherUntilStopStopsTheListeners()
		{
			Assert.Equal("Success", Register().SenderTaskStatus);
			// more sessions than the PGM stand-in has sockets: each must be closed after its job
			for (int i = 0; i < 70; i++)
				Assert.True(PgmCopyArrives("pgm" + i + ".bin"));
			Assert.True(MulticastListener.GetInstance().IsActive());
			Assert.True(PGMListener.GetInstance().IsActive());

			DraveNex.GetInstance().Stop(); // as the service's OnStop
			Assert.False(MulticastListener.GetInstance().IsActive());
			Assert.False(PGMListener.GetInstance().IsActive());
			// the PGM listener, already waiting in Accept, takes one more session and then ends
			Assert.True(PgmCopyArrives("after-stop.bin"));
			Assert.False(PgmCopyArrives("after-stop-2.bin"));

			// the TCP listener stopped with them: restarted, it serves the next request
			DraveNex.GetInstance().ReStartTCPListener();
			DraveNex.GetInstance().ReStartTCPClient();
			Task task = NewTask("ListFiles");
			task.ListFilesDirName = Dir;
			Assert.Equal("Success", Send(task, null).SenderTaskStatus);
		}

		[Fact]
		public void ClientRestartRestartsTheListener()
		{
			Assert.Equal("Success", Send(NewTask("ClientRestart"), null).SenderTaskStatus);
			Task task = NewTask("ListFiles");
			task.ListFilesDirName = Dir;
			Assert.Equal("Success", Send(task, null).SenderTaskStatus);
		}

		[Fact]
		public void AnUpdateSignedByTheOriginatorReplacesTheExe()
		{
			string exe = typeof(DraveNex).Assembly.Location;
			string patch = Path.Combine(Path.GetDirectoryName(exe), CyvilixConstants.AgentUpdateDLLName);
			File.Copy(exe, patch, true);
			Assert.Equal(UpdateStatus.ApplyUpdate, AutoUpdater.GetUpdateStatus());
			AutoUpdater.ApplyUpdate();
			Assert.False(File.Exists(patch));
			Assert.True(File.Exists(exe) && File.Exists(exe + ".old"));
			File.Delete(exe + ".old");
		}

		[Fact]
		public void AnUpdateWithAnotherSignatureIsRefused()
		{
			string exe = typeof(DraveNex).Assembly.Location;
			string patch = Path.Combine(Path.GetDirectoryName(exe), CyvilixConstants.AgentUpdateDLLName);
			File.Copy(Compile("unsigned.exe", ""), patch, true);
			try
			{
				Assert.Throws<SecurityException>(() => AutoUpdater.ApplyUpdate());
				Assert.True(File.Exists(exe));
			}
			finally
			{
				File.Delete(patch);
			}
		}
	}
}
