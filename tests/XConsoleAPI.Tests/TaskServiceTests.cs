using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.cyvilix.common;
using com.cyvilix.xc.api.client;
using com.cyvilix.xc.api.exception;
using Xunit;

namespace com.cyvilix.tests
{
	public class TaskServiceTests
	{
		[Fact]
		public void GetTaskStatusRefusesAnEmptyId()
		{
			TaskServiceInterface service = new XConsoleService("localhost").GetTaskService();
			Assert.Throws<InvalidTaskException>(() => service.GetTaskStatus(" "));
		}

		[Fact]
		public void TasksWithoutReceiversAreRefused()
		{
			TaskServiceInterface service = new XConsoleService("localhost").GetTaskService();
			// A null receiver list and an empty one are both refused.
			Assert.Throws<CyvilixException>(() => service.CreateFileCopyTask("a.txt", "/src", "/dst", "tcp", new string[0]));
			Assert.Throws<CyvilixException>(() => service.InstallSoftwareTask("/src/setup.exe", "exe", "", "tcp", null));
			Assert.Throws<CyvilixException>(() => service.FileListTask("/dst", new string[0]));
			Assert.Throws<CyvilixException>(() => service.FileDeleteTask("/dst/a.txt", null));
		}

		[Fact]
		public void CallsGoWhereSetAdminHostAndPortPoint()
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
			TcpListener admin = new TcpListener(IPAddress.Loopback, 0);
			admin.Start();
			XConsoleService api = new XConsoleService("localhost", ((IPEndPoint)admin.LocalEndpoint).Port);
			// Nothing calls Accept, but the started listener still takes connections, which is
			// enough for this check.
			Assert.True(api.IsServiceRunning());

			api.SetAdminHost("no-such-admin.invalid");
			Assert.False(api.IsServiceRunning());
			Assert.Throws<CyvilixConnectionException>(() => api.GetTaskService().FileListTask("/dst", new string[] { "HOSTA" }));

			// The host is restored first, so the last failure comes from the stopped listener and
			// not from the unresolvable name.
			api.SetAdminHost("localhost");
			admin.Stop();
			Assert.False(api.IsServiceRunning());
		}

		[Fact]
		public void GetTaskStatusLogsAReplyThatIsNoRecord()
		{
			TcpListener admin = new TcpListener(IPAddress.Loopback, 0);
			admin.Start();
			Thread replier = new Thread(() =>
			{
				using (TcpClient client = admin.AcceptTcpClient())
				{
					// The request is read before replying, so the client's send completes and it
					// then gets two bytes that form no record.
					new TaskRecord(client.GetStream());
					client.GetStream().Write(new byte[] { 1, 2 }, 0, 2);
				}
			});
			replier.Start();

			XConsoleService api = new XConsoleService("localhost", ((IPEndPoint)admin.LocalEndpoint).Port);
			string log = Path.Combine(CyvilixConstants.CyvilixHome, "logs", "cyviLixLog.txt");
			// Only log text written after this offset is checked, so entries left by earlier runs
			// cannot satisfy the assertion.
			int logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
			Assert.Throws<CyvilixException>(() => api.GetTaskService().GetTaskStatus("no-record"));
			Assert.True(replier.Join(10000));
			admin.Stop();
			Assert.Contains("SCXP 1301", File.ReadAllText(log).Substring(logged));
		}

		[Fact]
		public void CreateFileCopyTaskSendsARecordTheAdminReads()
		{
			TcpListener admin = new TcpListener(IPAddress.Loopback, 0);
			admin.Start();
			TaskRecord received = null;
			Thread reader = new Thread(() =>
			{
				using (TcpClient client = admin.AcceptTcpClient())
					received = new TaskRecord(client.GetStream());
			});
			reader.Start();

			XConsoleService api = new XConsoleService("localhost", ((IPEndPoint)admin.LocalEndpoint).Port);
			string id = api.GetTaskService().CreateFileCopyTask("a.txt", "/src", "/dst", "ReliableMulticast", new string[] { "HOSTA", "HOSTB" });
			Assert.True(reader.Join(10000));
			admin.Stop();

			// Read only after Join returns true, because the reader thread sets this.
			Assert.Equal(id, received.TaskID);
			Assert.Equal("a.txt", received.CopyFileName);
			Assert.Equal("/src", received.CopyFileLocalDir);
			Assert.Equal("/dst", received.CopyFileRemoteDir);
			Assert.Equal(CyvilixConstants.PROTOCOL_MCAST, received.getTransportMode());
			Assert.Equal(new string[] { "HOSTA", "HOSTB" }, received.GetReceivers());
		}
	}
}
