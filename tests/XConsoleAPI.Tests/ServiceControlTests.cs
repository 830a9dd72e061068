using System;
using System.IO;
using com.cyvilix.common;
using com.cyvilix.xc.api.client;
using Xunit;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The XConsole service lives in the ServiceController stand-in's state file (CYVILIX_STUB_STATE).
	/// </summary>
	public class ServiceControlTests : IDisposable
	{
		private readonly string _state = Path.GetTempFileName();

		public ServiceControlTests()
		{
			Environment.SetEnvironmentVariable("CYVILIX_STUB_STATE", _state);
			File.WriteAllText(_state, "service\tXConsole\t" + CyvilixConstants.CYVILIX_XCONSOLE_SERVICE + "\tStopped\n");
		}

		public void Dispose()
		{
			File.Delete(_state);
		}

		private bool Running()
		{
			return File.ReadAllText(_state).Contains("\tRunning");
		}

		/// <summary>
		/// Through XConsoleService.StartService/StopService and through TaskServiceInterface; a
		/// second start of a running service leaves it running.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ApiStartsAndStopsTheXConsoleService(bool throughTaskService)
		{
			XConsoleService api = new XConsoleService("localhost");
			Action start = throughTaskService ? (Action)api.GetTaskService().startService : api.StartService;
			Action stop = throughTaskService ? (Action)api.GetTaskService().stopService : api.StopService;
			start();
			start();
			Assert.True(Running());
			stop();
			Assert.False(Running());
		}

		[Fact]
		public void StartServiceReportsAnUnknownService()
		{
			File.WriteAllText(_state, "service\tOther\tOther Service\tStopped\n");
			Assert.Throws<InvalidOperationException>(() => new XConsoleService("localhost").StartService());
		}
	}
}
