using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using com.cyvilix.admin.common;
using com.cyvilix.common;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("com.cyvilix.tests.StopServerLast", "XConsole.Tests")]

namespace com.cyvilix.tests
{
	/// <summary>
	/// Stopping the server stops the process's one multicast endpoint for good (RMCast's shared
	/// event manager does not start again), so this test runs after all others.
	/// </summary>
	[Collection("Stop server")]
	public class StopServerTests
	{
		/// <summary>
		/// Behind the licence the listener takes connections; Stop Server (OnAdminStop calls
		/// stopAdmin) closes it.
		/// </summary>
		[Fact]
		public void StopServerClosesTheListener()
		{
			AdminServer.Start();
			new TcpClient(CyvilixConstants.HostIPAddress, CyvilixConstants.HostListeningPort).Close();
			AdminManager.stopAdmin();
			Assert.Throws<SocketException>(() => new TcpClient(CyvilixConstants.HostIPAddress, CyvilixConstants.HostListeningPort));
		}
	}

	public class StopServerLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
		{
			return collections.OrderBy(c => c.DisplayName == "Stop server");
		}
	}
}
