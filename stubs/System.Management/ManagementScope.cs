// Stand-in for System.Management's connection types (ManagementScope, ConnectionOptions,
// ManagementPath, ObjectQuery, ObjectGetOptions, ManagementException): Mono's System.Management
// throws NotImplementedException on Linux. Only the members the project calls. Every host is
// answered by this machine (see Win32Provider.cs); a host name that does not resolve is unreachable.
using System.Runtime.InteropServices;

namespace System.Management
{
	public class ConnectionOptions
	{
		public string Username { get; set; }
		public string Password { get; set; }
	}

	public class ManagementScope
	{
		private readonly string _host;
		private readonly ConnectionOptions _options;

		/// <summary>
		/// path is \\host\namespace, as \\HOSTA\root\cimv2.
		/// </summary>
		public ManagementScope(string path, ConnectionOptions options)
		{
			_host = path.Split('\\')[2];
			_options = options;
		}

		public bool IsConnected { get; private set; }

		public void Connect()
		{
			bool local = _host == "." || String.Compare(_host, "localhost", true) == 0 || String.Compare(_host, Environment.MachineName, true) == 0;
			if (local && !String.IsNullOrEmpty(_options.Username))
				throw new ManagementException("User credentials cannot be used for local connections");
			try
			{
				if (!local)
					System.Net.Dns.GetHostEntry(_host);
			}
			catch (Exception)
			{
				throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
			}
			IsConnected = true;
		}
	}

	public class ManagementPath
	{
		public ManagementPath(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }
	}

	public class ObjectQuery
	{
		public ObjectQuery(string query)
		{
			QueryString = query;
		}

		public string QueryString { get; private set; }
	}

	public class ObjectGetOptions
	{
	}

	public class ManagementException : SystemException
	{
		public ManagementException(string message) : base(message)
		{
		}
	}
}
