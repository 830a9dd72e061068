using System;
using System.Collections;
using System.IO;
using com.cyvilix.admin.common;
using com.cyvilix.common;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The admin server behind the licence with a real agent.
	/// </summary>
	public class AdminServerTests
	{
		[Fact]
		public void RemoteCopyOverTcpArrivesAndIsReported()
		{
			AdminServer.Start();
			using (AgentProcess agent = new AgentProcess())
			{
				string source = Directory.CreateDirectory(Path.Combine(AdminServer.Home, "copy")).FullName;
				string target = Directory.CreateDirectory(Path.Combine(agent.Home, "in")).FullName;
				byte[] data = new byte[150000];
				new Random(1).NextBytes(data);
				File.WriteAllBytes(Path.Combine(source, "a.bin"), data);

				TaskHandler.GetInstance().AddCopyFileTask("tcp-copy", "FileCopy", "a.bin", source, target, "tcp", new ArrayList { CyvilixConstants.HostName });

				TaskRecord report = AdminServer.WaitForReport("tcp-copy");
				Assert.Equal(1, report.SuccessCount);
				Assert.Equal(data, File.ReadAllBytes(Path.Combine(target, "a.bin")));
			}
		}
	}
}
