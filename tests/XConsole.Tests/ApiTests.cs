extern alias api;
using System;
using System.IO;
using System.Threading;
using com.cyvilix.common;
using Xunit;
using Report = api::com.cyvilix.common.TaskReportDataInterface;
using TaskServiceInterface = api::com.cyvilix.xc.api.client.TaskServiceInterface;
using XConsoleService = api::com.cyvilix.xc.api.client.XConsoleService;

namespace com.cyvilix.tests
{
	/// <summary>
	/// The XConsole API as a calling program uses it, against the admin server (behind the licence)
	/// and a real agent on this machine.
	/// </summary>
	public class ApiTests : IDisposable
	{
		private readonly AgentProcess _agent;
		private readonly string _source;
		private readonly string _target;
		/// <summary>
		/// The environment variable below points the agent's installs at this file.
		/// </summary>
		private readonly string _state = Path.GetTempFileName();

		public ApiTests()
		{
			// the agent's msi installs go to the WMI stand-in's state file
			Environment.SetEnvironmentVariable("CYVILIX_STUB_STATE", _state);
			AdminServer.Start();
			_agent = new AgentProcess();
			// A random subfolder gives each test its own source files.
			_source = Directory.CreateDirectory(Path.Combine(AdminServer.Home, Path.GetRandomFileName())).FullName;
			_target = Directory.CreateDirectory(Path.Combine(_agent.Home, "in")).FullName;
			File.WriteAllText(Path.Combine(_source, "a.txt"), "first");
			File.WriteAllText(Path.Combine(_source, "b.txt"), "second");
		}

		public void Dispose()
		{
			_agent.Dispose();
			File.Delete(_state);
		}

		private static string Host
		{
			get { return CyvilixConstants.HostName; }
		}

		/// <summary>
		/// The task's report once GetTaskStatus shows it Completed with Success for the agent's host.
		/// </summary>
		private static Report Completed(TaskServiceInterface tasks, string id)
		{
			// Polls up to 300 times at 100 ms, about 30 s; the sleep runs after each poll that is
			// not yet Completed.
			for (int i = 0; i < 300; i++, Thread.Sleep(100))
			{
				Report report = tasks.GetTaskStatus(id);
				if (report.getStatus() == "Completed")
				{
					// The host status is checked once the task is Completed, so a failed host
					// fails here instead of timing out.
					Assert.Equal("Success", report.getHostStatus(Host));
					return report;
				}
			}
			throw new TimeoutException("Task " + id + " not completed");
		}

		[Fact]
		public void CreateFileCopyTaskCopiesAndReportsSuccess()
		{
			// Connects on port 65001 explicitly; the other tests use the constructor defaults.
			using (XConsoleService service = new XConsoleService(Host, 65001))
			{
				TaskServiceInterface tasks = service.GetTaskService();
				Completed(tasks, tasks.CreateFileCopyTask("a.txt", _source, _target, "tcp", new string[] { Host }));
				Assert.Equal("first", File.ReadAllText(Path.Combine(_target, "a.txt")));
			}
		}

		[Fact]
		public void CreateBulkFileCopyTaskCopiesEachFileOfTheCsv()
		{
			string csv = Path.Combine(_source, "hosts.csv");
			// One row: the host, then the files to copy to it.
			File.WriteAllText(csv, Host + ",a.txt,b.txt\n");
			using (XConsoleService service = new XConsoleService())
			{
				TaskServiceInterface tasks = service.GetTaskService();
				string[] ids = tasks.CreateBulkFileCopyTask(csv, _source, _target, "tcp");
				// The bulk task gives one task ID per file of the row.
				Assert.Equal(2, ids.Length);
				foreach (string id in ids)
					Completed(tasks, id);
				Assert.Equal("second", File.ReadAllText(Path.Combine(_target, "b.txt")));
			}
		}

		[Fact]
		public void InstallSoftwareTaskReportsTheNewProduct()
		{
			string msi = Path.Combine(_source, "ApiTestPackage.msi");
			File.WriteAllText(msi, "package");
			TaskServiceInterface tasks = new XConsoleService(Host).GetTaskService();
			Report report = Completed(tasks, tasks.InstallSoftwareTask(msi, "msi", "", "tcp", new string[] { Host }));
			Assert.Contains("Name: ApiTestPackage", report.getHostResult(Host));
		}

		[Fact]
		public void FileListTaskReportsTheFiles()
		{
			File.WriteAllText(Path.Combine(_target, "listed.txt"), "x");
			TaskServiceInterface tasks = new XConsoleService(Host).GetTaskService();
			Report report = Completed(tasks, tasks.FileListTask(_target, new string[] { Host }));
			// The listing names each file by its full path.
			Assert.Contains(Path.Combine(_target, "listed.txt"), report.getHostFileList(Host));
		}

		[Fact]
		public void FileDeleteTaskDeletesTheFile()
		{
			string file = Path.Combine(_target, "gone.txt");
			File.WriteAllText(file, "x");
			TaskServiceInterface tasks = new XConsoleService(Host).GetTaskService();
			Completed(tasks, tasks.FileDeleteTask(file, new string[] { Host }));
			Assert.False(File.Exists(file));
		}
	}
}
