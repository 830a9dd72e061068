// Stand-in for System.ServiceProcess.ServiceController (Mono's throws NotImplementedException on
// Linux). Only the members the project calls. The services are the "service" entries of the
// stand-in state file (stubs/StubState.cs, setting CYVILIX_STUB_STATE); Start and Stop change it.
// Compiled into the projects as source, it takes the place of the referenced type (warning CS0436);
// the status enum stays System.ServiceProcess's own.
using System;
using System.Collections.Generic;
using com.cyvilix.stubs;

namespace System.ServiceProcess
{
	public class ServiceController
	{
		private readonly string _name;
		private readonly string _machineName;

		public ServiceController(string name) : this(name, ".")
		{
		}

		private ServiceController(string name, string machineName)
		{
			_name = name;
			_machineName = machineName;
		}

		public static ServiceController[] GetServices()
		{
			return GetServices(".");
		}

		/// <summary>
		/// A machine whose name does not resolve cannot be reached.
		/// </summary>
		public static ServiceController[] GetServices(string machineName)
		{
			try
			{
				if (machineName != ".")
					System.Net.Dns.GetHostEntry(machineName);
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Cannot open Service Control Manager on computer '" + machineName + "'.", e);
			}
			List<ServiceController> services = new List<ServiceController>();
			lock (StubState.Lock)
				foreach (string[] row in StubState.Load())
					if (row[0] == "service")
						services.Add(new ServiceController(row[1], machineName));
			return services.ToArray();
		}

		public string DisplayName
		{
			get { return Entry()[2]; }
		}

		public ServiceControllerStatus Status
		{
			get { return Entry()[3] == "Running" ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
		}

		public void Start()
		{
			SetState("Running", "start");
		}

		public void Stop()
		{
			SetState("Stopped", "stop");
		}

		private void SetState(string state, string verb)
		{
			lock (StubState.Lock)
			{
				List<string[]> rows = StubState.Load();
				string[] row = Entry(rows);
				if (row[3] == state)
					throw new InvalidOperationException("Cannot " + verb + " service " + _name + " on computer '" + _machineName + "': it is already " + state + ".");
				row[3] = state;
				StubState.Save(rows);
			}
		}

		private string[] Entry()
		{
			lock (StubState.Lock)
				return Entry(StubState.Load());
		}

		/// <summary>
		/// A service is found by its name or display name, as on Windows; an unknown one is an error.
		/// </summary>
		private string[] Entry(List<string[]> rows)
		{
			string[] row = StubState.Find(rows, "service", _name, true);
			if (row == null)
				throw new InvalidOperationException("Service " + _name + " was not found on computer '" + _machineName + "'.");
			return row;
		}
	}
}
