using System;
using System.Collections;
using System.Management;

namespace com.cyvilix.common
{
	/// <summary>
	/// Queries and commands a host through WMI (root\cimv2). Credentials for a remote host come from
	/// the WMIGetID callback once per host; the local host is reached without them, as WMI demands.
	/// Every failure is thrown as a CyvilixException.
	/// </summary>
	public static class WMI
	{
		private static WMIGetID _getID = null;
		private static Hashtable _scopes = Hashtable.Synchronized(new Hashtable());

		public static void setIDFunction(WMIGetID getID)
		{
			_getID = getID;
		}

		public static string queryDisk(string host)
		{
			return report(host, "Win32_LogicalDisk", "DeviceID", "FileSystem", "Size", "FreeSpace");
		}

		public static string queryService(string host)
		{
			return report(host, "Win32_Service", "Name", "DisplayName", "State");
		}

		public static string queryInstalledSoftware(string host)
		{
			return report(host, "Win32_Product", "Name", "PackageName", "InstallDate");
		}

		public static string queryQFE(string host)
		{
			return report(host, "Win32_QuickFixEngineering", "HotFixID", "Description");
		}

		public static string queryProcess(string host)
		{
			return report(host, "Win32_Process", "Name", "ProcessId");
		}

		public static void startStopService(string service, string host, bool start)
		{
			ArrayList found = select(host, "SELECT * FROM Win32_Service WHERE Name = '" + service + "'");
			if(found.Count == 0)
				throw new CyvilixException("Service " + service + " not found on host " + host);
			invoke(host, (ManagementObject)found[0], start ? "StartService" : "StopService", null);
		}

		public static void installSoftware(string path, string host, string type, string args)
		{
			installSoftware(new string[] {path}, host, type, args);
		}

		/// <summary>
		/// The last path is the installer, read by the host from where it stands; the others are the
		/// files it needs beside it (a cab next to its msi).
		/// </summary>
		public static void installSoftware(string[] paths, string host, string type, string args)
		{
			string installer = paths[paths.Length - 1];
			if(type == "msi")
				invoke(host, wmiClass(host, "Win32_Product"), "Install", new object[] {installer, args, true});
			else
				createProcessRemote(installer, host, args);
		}

		public static void installLocalSoftware(string path, string args)
		{
			installSoftware(path, ".", "msi", args);
		}

		public static bool isSoftwareInstalled(string name, string host)
		{
			return select(host, "SELECT * FROM Win32_Product WHERE Name = '" + name + "'").Count > 0;
		}

		public static void unInstallSoftware(string name, string host)
		{
			ArrayList found = select(host, "SELECT * FROM Win32_Product WHERE Name = '" + name + "'");
			if(found.Count == 0)
				throw new CyvilixException("Software " + name + " is not installed on host " + host);
			foreach(ManagementObject product in found)
				invoke(host, product, "Uninstall", null);
		}

		public static void createProcessRemote(string path, string host, string args)
		{
			invoke(host, wmiClass(host, "Win32_Process"), "Create", new object[] {"\"" + path + "\" " + args});
		}

		/// <summary>
		/// Ends every process of that name, or only the one with that id when an id is given.
		/// </summary>
		public static void endProcessRemote(string name, string host, string pid)
		{
			string wql = "SELECT * FROM Win32_Process WHERE Name = '" + name + "'";
			if(pid != null && pid.Trim().Length > 0)
				wql += " AND ProcessId = " + pid.Trim();
			ArrayList found = select(host, wql);
			if(found.Count == 0)
				throw new CyvilixException("No process " + name + " " + pid + " on host " + host);
			foreach(ManagementObject process in found)
				invoke(host, process, "Terminate", null);
		}

		/// <summary>
		/// One line per instance, after an "On Host" header line.
		/// </summary>
		private static string report(string host, string wmiClassName, params string[] properties)
		{
			string str = "\nOn Host: " + host + "\n";
			foreach(ManagementObject mo in select(host, "SELECT * FROM " + wmiClassName))
			{
				foreach(string property in properties)
					str += property + ": " + mo[property] + "\t";
				str += "\n";
			}
			return str;
		}

		private static ManagementScope connect(string host)
		{
			ManagementScope scope = (ManagementScope)_scopes[host];
			if(scope != null)
				return scope;
			ConnectionOptions options = new ConnectionOptions();
			bool local = host == "." || String.Compare(host, Environment.MachineName, true) == 0 || String.Compare(host, "localhost", true) == 0;
			if(!local && _getID != null)
			{
				string username = "", password = "";
				if(!_getID.getID(ref username, ref password, host))
					throw new CyvilixException("No credentials given for host " + host);
				options.Username = username;
				options.Password = password;
			}
			scope = new ManagementScope("\\\\" + host + "\\root\\cimv2", options);
			try
			{
				scope.Connect();
			}
			catch(Exception e)
			{
				throw new CyvilixException("Can't connect to WMI on host " + host + ": " + e.Message, e);
			}
			_scopes[host] = scope;
			return scope;
		}

		private static ManagementClass wmiClass(string host, string name)
		{
			return new ManagementClass(connect(host), new ManagementPath(name), null);
		}

		private static ArrayList select(string host, string wql)
		{
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(connect(host), new ObjectQuery(wql));
			try
			{
				ArrayList found = new ArrayList();
				foreach(ManagementObject mo in searcher.Get())
					found.Add(mo);
				return found;
			}
			catch(Exception e)
			{
				throw new CyvilixException("WMI query failed on host " + host + ": " + e.Message, e);
			}
		}

		/// <summary>
		/// Runs a WMI method asynchronously and waits for it; WMIHandler catches its out parameters,
		/// and a non-zero ReturnValue is a failure.
		/// </summary>
		private static void invoke(string host, ManagementObject target, string method, object[] args)
		{
			ManagementOperationObserver observer = new ManagementOperationObserver();
			WMIHandler handler = new WMIHandler();
			bool completed = false;
			observer.ObjectReady += new ObjectReadyEventHandler(handler.Done);
			observer.Completed += delegate { completed = true; };
			try
			{
				target.InvokeMethod(observer, method, args);
			}
			catch(Exception e)
			{
				throw new CyvilixException("WMI " + method + " failed on host " + host + ": " + e.Message, e);
			}
			while(!completed)
				System.Threading.Thread.Sleep(100);
			if(!handler.IsComplete)
				throw new CyvilixException("WMI " + method + " failed on host " + host);
			uint ret = Convert.ToUInt32(handler.ReturnObject["ReturnValue"]);
			if(ret != 0)
				throw new CyvilixException("WMI " + method + " failed on host " + host + ", return value " + ret);
		}
	}
}
