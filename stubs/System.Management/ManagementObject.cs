// Stand-in for System.Management's objects, queries and asynchronous method calls
// (ManagementBaseObject, ManagementObject, ManagementClass, ManagementObjectSearcher,
// ManagementObjectCollection, ManagementOperationObserver and its events): Mono's System.Management
// throws NotImplementedException on Linux. Only the members the project calls. The instances and
// methods of the Win32 classes come from Win32Provider.cs.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
	public class ManagementBaseObject
	{
		internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName]
		{
			get
			{
				if (!Properties.ContainsKey(propertyName))
					throw new ManagementException("Not found");
				return Properties[propertyName];
			}
		}
	}

	public class ManagementObject : ManagementBaseObject
	{
		internal string ClassName;

		/// <summary>
		/// Runs the method on a pool thread: ObjectReady brings its out parameters (ReturnValue),
		/// then Completed fires; a method that fails brings only Completed.
		/// </summary>
		public void InvokeMethod(ManagementOperationObserver watcher, string methodName, object[] args)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					watcher.RaiseObjectReady(this, Win32Provider.Invoke(this, methodName, args));
				}
				catch (Exception)
				{
				}
				watcher.RaiseCompleted(this);
			});
		}
	}

	public class ManagementClass : ManagementObject
	{
		public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
		{
			ClassName = path.Path;
		}
	}

	public class ManagementObjectSearcher
	{
		private readonly ManagementScope _scope;
		private readonly ObjectQuery _query;

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
		{
			_scope = scope;
			_query = query;
		}

		/// <summary>
		/// WQL of the form SELECT ... FROM class [WHERE prop = value [AND prop = value ...]]; values
		/// compare as text, ignoring case.
		/// </summary>
		public ManagementObjectCollection Get()
		{
			if (!_scope.IsConnected)
				_scope.Connect();
			Match query = Regex.Match(_query.QueryString, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+))?$", RegexOptions.IgnoreCase);
			if (!query.Success)
				throw new ManagementException("Invalid query");
			List<ManagementObject> found = new List<ManagementObject>();
			foreach (ManagementObject mo in Win32Provider.Instances(query.Groups[1].Value))
			{
				bool match = true;
				if (query.Groups[2].Success)
					foreach (string condition in Regex.Split(query.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
					{
						Match c = Regex.Match(condition, @"^\s*(\w+)\s*=\s*'?(.*?)'?\s*$");
						match &= String.Compare(Convert.ToString(mo[c.Groups[1].Value]), c.Groups[2].Value, true) == 0;
					}
				if (match)
					found.Add(mo);
			}
			return new ManagementObjectCollection(found);
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly List<ManagementObject> _objects;

		internal ManagementObjectCollection(List<ManagementObject> objects)
		{
			_objects = objects;
		}

		public int Count
		{
			get { return _objects.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return _objects.GetEnumerator();
		}
	}

	public delegate void ObjectReadyEventHandler(object sender, ObjectReadyEventArgs e);

	public delegate void CompletedEventHandler(object sender, CompletedEventArgs e);

	public class ObjectReadyEventArgs : EventArgs
	{
		internal ObjectReadyEventArgs(ManagementBaseObject newObject)
		{
			NewObject = newObject;
		}

		public ManagementBaseObject NewObject { get; private set; }
	}

	public class CompletedEventArgs : EventArgs
	{
	}

	public class ManagementOperationObserver
	{
		public event ObjectReadyEventHandler ObjectReady;
		public event CompletedEventHandler Completed;

		internal void RaiseObjectReady(object sender, ManagementBaseObject newObject)
		{
			if (ObjectReady != null)
				ObjectReady(sender, new ObjectReadyEventArgs(newObject));
		}

		internal void RaiseCompleted(object sender)
		{
			if (Completed != null)
				Completed(sender, new CompletedEventArgs());
		}
	}
}
