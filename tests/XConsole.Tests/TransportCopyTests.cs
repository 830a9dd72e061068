using System;
using System.Collections;
using System.IO;
using System.Threading;
using com.cyvilix.admin.common;
using com.cyvilix.common;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// Copies through the admin's multicast, PGM and P2P chain runners to a real agent that the
	/// admin has registered first (its TcpPing starts the agent's transport listeners).
	/// </summary>
	public class TransportCopyTests
	{
		static void Register(string host)
		{
			// An earlier test's agent left the host active, and AddRemoteClient pings inactive hosts only.
			RemoteEndPointHandler.GetInstance().removeFromActiveList((RemoteEndPoint)host);
			RemoteEndPointHandler.GetInstance().AddRemoteClient(host, false);
			// Waits up to 100 times 100 ms, about 10 s, for the agent to become active.
			for (int i = 0; i < 100 && !RemoteEndPointHandler.GetInstance().isActive((RemoteEndPoint)host); i++)
				Thread.Sleep(100);
			Assert.True(RemoteEndPointHandler.GetInstance().isActive((RemoteEndPoint)host));
		}

		static void CopyArrives(string mode)
		{
			AdminServer.Start();
			using (AgentProcess agent = new AgentProcess())
			{
				Register(CyvilixConstants.HostName);
				string source = Directory.CreateDirectory(Path.Combine(AdminServer.Home, mode)).FullName;
				string target = Directory.CreateDirectory(Path.Combine(agent.Home, "in")).FullName;
				// The seed is the mode name's length, so each mode copies different data.
				byte[] data = new byte[300000];
				new Random(mode.Length).NextBytes(data);
				File.WriteAllBytes(Path.Combine(source, "a.bin"), data);

				// The mode string is the send mode, and the task ID is mode + "-copy".
				TaskHandler.GetInstance().AddCopyFileTask(mode + "-copy", "FileCopy", "a.bin", source, target, mode, new ArrayList { CyvilixConstants.HostName });

				TaskRecord report = AdminServer.WaitForReport(mode + "-copy");
				Assert.Equal("Success", report.getHostStatus(CyvilixConstants.HostName));
				Assert.Equal(data, File.ReadAllBytes(Path.Combine(target, "a.bin")));
			}
		}

		[Fact]
		public void MulticastCopyArrivesAndIsReported()
		{
			CopyArrives("multicast");
		}

		[Fact]
		public void PgmCopyArrivesAndIsReported()
		{
			CopyArrives("PGM");
		}

		[Fact]
		public void P2PChainCopyArrivesAndIsReported()
		{
			CopyArrives("P2PChain");
		}

		[Fact]
		public void P2PChainCopyToAHostWithNoAgentIsReportedFailed()
		{
			AdminServer.Start();
			// No agent is started and the host is not registered, so the chain cannot reach it.
			TaskHandler.GetInstance().AddCopyFileTask("chain-down", "FileCopy", "none", AdminServer.Home, AdminServer.Home, "P2PChain", new ArrayList { CyvilixConstants.HostName });
			Assert.Equal("Failure", AdminServer.WaitForReport("chain-down").getHostStatus(CyvilixConstants.HostName));
		}
	}
}
