using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace com.cyvilix.tests
{
	/// <summary>
	/// Runs the built agent, LorleNex.exe, under mono-service as the README starts it, with its
	/// own home folder (registry AGENTINSTALLDIR), until Dispose sends it SIGTERM.
	/// </summary>
	public class AgentProcess : IDisposable
	{
		public readonly string Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lorlenex-" + Path.GetRandomFileName())).FullName;
		private readonly string _lock;

		public AgentProcess()
		{
			string exeDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../002_comcyvilix/bin/Debug/net48"));
			string registry = Path.Combine(Home, "registry");
			string values = Path.Combine(registry, "LocalMachine", "software", "cyvilix technologies");
			Directory.CreateDirectory(values);
			File.WriteAllText(Path.Combine(values, "values.xml"),
				"<values><value name=\"AGENTINSTALLDIR\" type=\"string\">" + Home + "</value></values>");
			_lock = Path.Combine(Home, "LorleNex.lock");

			ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + _lock + " -d:" + exeDir + " LorleNex.exe");
			start.UseShellExecute = false;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			// mono-service goes to the background and writes its pid to the lock file.
			Process.Start(start).WaitForExit();

			for (int i = 0; i < 100; i++, Thread.Sleep(100))
				try
				{
					using (new TcpClient("127.0.0.1", 65000))
						return;
				}
				catch (SocketException)
				{
				}
			throw new TimeoutException("The agent does not listen on 65000");
		}

		public void Dispose()
		{
			string pid = File.ReadAllText(_lock).Trim();
			Process.Start("kill", pid).WaitForExit();
			for (int i = 0; i < 150 && Directory.Exists("/proc/" + pid); i++)
				Thread.Sleep(100);
			if (Directory.Exists("/proc/" + pid))
			{
				// killed all the same, so that it holds no port the next test needs
				Process.Start("kill", "-9 " + pid).WaitForExit();
				throw new TimeoutException("The agent did not stop on SIGTERM");
			}
		}
	}
}
