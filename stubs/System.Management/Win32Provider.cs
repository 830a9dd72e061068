// Stand-in for the WMI provider of root\cimv2 behind the System.Management stand-in: the Win32
// classes and methods the project uses, answered by this machine. Disks (Win32_LogicalDisk) come
// from DriveInfo and processes (Win32_Process) from the system; services (Win32_Service), products
// (Win32_Product) and hotfixes (Win32_QuickFixEngineering) from the stand-in state file
// (stubs/StubState.cs, setting CYVILIX_STUB_STATE). StartService/StopService and Install/Uninstall
// change that file; Create starts a real process and Terminate kills it.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using com.cyvilix.stubs;

namespace System.Management
{
	internal static class Win32Provider
	{
		internal static List<ManagementObject> Instances(string className)
		{
			List<ManagementObject> found = new List<ManagementObject>();
			switch (className.ToLower())
			{
				case "win32_logicaldisk":
					foreach (DriveInfo d in DriveInfo.GetDrives())
						if (d.IsReady)
							found.Add(Instance("Win32_LogicalDisk", "DeviceID", d.Name, "FileSystem", d.DriveFormat, "Size", (ulong)d.TotalSize, "FreeSpace", (ulong)d.TotalFreeSpace));
					break;
				case "win32_process":
					foreach (Process p in Process.GetProcesses())
						try
						{
							found.Add(Instance("Win32_Process", "Name", p.ProcessName, "ProcessId", (uint)p.Id));
						}
						catch (InvalidOperationException)
						{
							// it ended while the list was taken
						}
					break;
				case "win32_service":
					foreach (string[] row in Rows("service"))
						found.Add(Instance("Win32_Service", "Name", row[1], "DisplayName", row[2], "State", row[3], "Started", row[3] == "Running"));
					break;
				case "win32_product":
					foreach (string[] row in Rows("product"))
						found.Add(Instance("Win32_Product", "Name", row[1], "PackageName", row[2], "InstallDate", row[3]));
					break;
				case "win32_quickfixengineering":
					foreach (string[] row in Rows("hotfix"))
						found.Add(Instance("Win32_QuickFixEngineering", "HotFixID", row[1], "Description", row[2]));
					break;
				default:
					throw new ManagementException("Invalid class");
			}
			return found;
		}

		/// <summary>
		/// Runs a method and gives its out parameters; the ReturnValue codes are WMI's.
		/// </summary>
		internal static ManagementBaseObject Invoke(ManagementObject target, string method, object[] args)
		{
			ManagementObject result = Instance("__PARAMETERS");
			uint ret = 0;
			switch (target.ClassName + "." + method)
			{
				case "Win32_Service.StartService":
					ret = SetState((string)target["Name"], "Running", 10);
					break;
				case "Win32_Service.StopService":
					ret = SetState((string)target["Name"], "Stopped", 5);
					break;
				case "Win32_Product.Install":
					string package = ((string)args[0]).Replace('\\', '/'); // Windows reads \ as a separator too
					if (!File.Exists(package))
						ret = 1619;
					else
						lock (StubState.Lock)
						{
							List<string[]> rows = StubState.Load();
							string file = Path.GetFileName(package);
							string name = Path.GetFileNameWithoutExtension(file);
							if (StubState.Find(rows, "product", name, false) == null)
								rows.Add(new string[] { "product", name, file, DateTime.Now.ToString("yyyyMMdd") });
							StubState.Save(rows);
						}
					break;
				case "Win32_Product.Uninstall":
					lock (StubState.Lock)
					{
						List<string[]> rows = StubState.Load();
						string[] row = StubState.Find(rows, "product", (string)target["Name"], false);
						if (row == null)
							ret = 1605;
						rows.Remove(row);
						StubState.Save(rows);
					}
					break;
				case "Win32_Process.Create":
					string commandLine = ((string)args[0]).Trim();
					int split = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
					if (split <= 0)
						split = commandLine.Length;
					try
					{
						Process process = Process.Start(new ProcessStartInfo(commandLine.Substring(0, split).Trim('"'), commandLine.Substring(split).Trim()) { UseShellExecute = false });
						result.Properties["ProcessId"] = (uint)process.Id;
					}
					catch (System.ComponentModel.Win32Exception)
					{
						ret = 9;
					}
					break;
				case "Win32_Process.Terminate":
					Process victim = Process.GetProcessById((int)(uint)target["ProcessId"]);
					victim.Kill();
					victim.WaitForExit(5000);
					break;
				default:
					throw new ManagementException("Method not found");
			}
			result.Properties["ReturnValue"] = ret;
			return result;
		}

		/// <summary>
		/// Sets a service's state; alreadyCode is WMI's answer when it already is in that state.
		/// </summary>
		private static uint SetState(string service, string state, uint alreadyCode)
		{
			lock (StubState.Lock)
			{
				List<string[]> rows = StubState.Load();
				string[] row = StubState.Find(rows, "service", service, false);
				if (row[3] == state)
					return alreadyCode;
				row[3] = state;
				StubState.Save(rows);
				return 0;
			}
		}

		private static List<string[]> Rows(string kind)
		{
			List<string[]> rows = new List<string[]>();
			lock (StubState.Lock)
				foreach (string[] row in StubState.Load())
					if (row[0] == kind)
						rows.Add(row);
			return rows;
		}

		private static ManagementObject Instance(string className, params object[] properties)
		{
			ManagementObject mo = new ManagementObject();
			mo.ClassName = className;
			for (int i = 0; i < properties.Length; i += 2)
				mo.Properties[(string)properties[i]] = properties[i + 1];
			return mo;
		}
	}
}
