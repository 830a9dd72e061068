using System;
using System.IO;
using System.Net;
using com.cyvilix.agent;
using com.cyvilix.common;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The agent's msi install: CommandHelper installs through WMI (the System.Management stand-in,
	/// whose products live in the state file CYVILIX_STUB_STATE) and reports what it added.
	/// </summary>
	public class WMIInstallTests : IDisposable
	{
		private readonly string _state = Path.GetTempFileName();
		private readonly string _hostName = CyvilixConstants.HostName;

		public WMIInstallTests()
		{
			Environment.SetEnvironmentVariable("CYVILIX_STUB_STATE", _state);
			CyvilixConstants.HostName = Dns.GetHostEntry(Dns.GetHostName()).HostName.ToUpper(); // as DraveNex sets it
		}

		public void Dispose()
		{
			CyvilixConstants.HostName = _hostName;
			File.Delete(_state);
		}

		[Fact]
		public void MsiInstallReportsTheNewProduct()
		{
			string msi = Path.Combine(Path.GetTempPath(), "WMIInstallTestPackage.msi");
			File.WriteAllText(msi, "package");
			CommandHelper command = new CommandHelper(null, msi, "", "msi", null, true);
			command.processCommand();
			Assert.Contains("Name: WMIInstallTestPackage", command.Result);
			Assert.Contains("msi installation success", command.Result);
		}

		[Fact]
		public void MsiInstallOfAMissingInstallerFails()
		{
			CommandHelper command = new CommandHelper(null, "/no/such/package.msi", "", "msi", null, true);
			Assert.Throws<CyvilixException>(() => command.processCommand());
		}
	}
}
