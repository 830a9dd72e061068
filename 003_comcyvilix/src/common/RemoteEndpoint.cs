/*
 * Pairs a machine name with its resolved address and an uppercased display name. Each endpoint is
 * cached in one process-wide synchronized table under its display name and its address string, so
 * one endpoint can sit under several keys. The public constructor either resolves the name at
 * once, or, with forceDisplay, starts an asynchronous resolve. In the second case it keeps the
 * given name for display and RespCallback fills in the address later. The implicit conversion from
 * a string reuses cached endpoints before building new ones. Equals2 and CompareIP compare
 * endpoints by display name, host entry or address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Runtime.CompilerServices;

namespace com.cyvilix.common
{
	public class RemoteEndPoint
	{
		/// <summary>
		/// When true, a successful synchronous resolve sets the display name to the resolved host
		/// name, and a failed one also logs the stack trace.
		/// </summary>
		private static bool debug = true;
		private IPAddress _addr = null;
		private IPHostEntry _hostEntry = null;
		private String _displayName;
		/// <summary>
		/// Starts true and becomes false only when a resolve fails, so an endpoint still waiting
		/// for its async resolve reports true with a null address.
		/// </summary>
		private bool _resolved = true;
		private bool _forceDisplay = false;

		public bool Resolved { get {return _resolved;} set{_resolved = value;} }

		public IPAddress IPAddress { get{return _addr;} set{_addr = value;} }
		public IPHostEntry IPHostEntry { get{return _hostEntry;} set{_hostEntry = value;} }
		public String HostEntryName { get{return _hostEntry.HostName;}}
		/// <summary>
		/// Uppercasing here keeps name keys in the cache uppercase, matching the uppercased lookup
		/// in the implicit conversion.
		/// </summary>
		private String DisplayName { get{return _displayName;} set{if (value != null)  _displayName = value.ToUpper(); else _displayName = value;} }
		private Boolean ForceDisplay { get{return _forceDisplay;} set{_forceDisplay = value;} }

		private  static Hashtable _sHosts = Hashtable.Synchronized(new Hashtable());

		private RemoteEndPoint(String machine): this(machine, false)
		{

		}

		public RemoteEndPoint(String machine, Boolean forceDisplay)
		{
			ForceDisplay = forceDisplay;
			if (forceDisplay)
			{
				// IPAddress stays null until RespCallback runs on completion.
				Dns.BeginResolve (machine, new AsyncCallback(RespCallback), this);
				DisplayName = machine;
			}
			else
			{
				// This comparison is case-sensitive on the raw argument; the implicit conversion
				// uppercases before its own check.
				if ((machine == "LOCALHOST") || (machine == "127.0.0.1"))
					machine = CyvilixConstants.HostName;
				
				try
				{
					_hostEntry = Dns.Resolve(machine);
					if (_hostEntry.AddressList.Length > 1)
						Log.Warning("Cyvilix Code: MREP 1200.  Multiple IPs resolved for the given name.  choosing the first one.", null);
					// When several addresses come back, only the first is kept.
					_addr = _hostEntry.AddressList[0];
					if (debug)
						DisplayName = _hostEntry.HostName;   
					try
					{
						_sHosts[_addr.ToString()] = this;
					}
					catch(Exception){}
				}
				catch(Exception e)
				{
					Log.Error("CyviLix ErrorCode: MREP 1203. Error resolving machine: " + machine, e);
					if (debug)
						Log.Message(Environment.StackTrace);
					_resolved = false;
					forceDisplay = true;
					_addr = null;
					DisplayName = machine;
				}
			}
			try
			{
				// Registering under the display name replaces any earlier endpoint cached under
				// the same name.
				_sHosts[DisplayName] = this;
			}
			catch(Exception){}
		}

		/// <summary>
		/// Checks the cache for the uppercased name, then for the resolved host name, then for the
		/// address. A hit is refreshed and also stored under the requested name. A miss builds a new
		/// endpoint, which resolves the name again.
		/// </summary>
		public static implicit operator RemoteEndPoint( String name )
		{
			if (name != null)
				name = name.ToUpper();
			else
				return null;
			// Example: "localhost" is uppercased to "LOCALHOST" and then replaced with HostName,
			// which is not uppercased.
			if ((name == "LOCALHOST") || (name == "127.0.0.1"))
				name = CyvilixConstants.HostName;
			
			try
			{
				// An endpoint whose resolve failed is resolved again; while that still fails, the
				// same endpoint is returned.
				if (_sHosts.ContainsKey (name) && ((RemoteEndPoint)_sHosts[name]).Resolved)
					return (RemoteEndPoint)_sHosts[name];
				else
				{
					// On a cache miss, the name is resolved. If the canonical host name or the
					// first address is already cached, that endpoint takes the new entry and is
					// also stored under the requested name.
					IPHostEntry hostEntry = Dns.Resolve (name);
					IPAddress ip = hostEntry.AddressList[0];
					if (_sHosts.ContainsKey (hostEntry.HostName))
					{
						RemoteEndPoint cached = (RemoteEndPoint)_sHosts[hostEntry.HostName];
						cached.IPAddress = ip;
						cached.IPHostEntry = hostEntry;
						if (cached.ForceDisplay == false)
							cached.DisplayName = hostEntry.HostName;
						_sHosts[name] = cached;
						return cached;
					}
					else if (_sHosts.ContainsKey (ip.ToString()))
					{
						RemoteEndPoint cached = (RemoteEndPoint)_sHosts[ip.ToString()];
						cached.IPAddress = ip;
						cached.IPHostEntry = hostEntry;
						if (cached.ForceDisplay == false)
							cached.DisplayName = hostEntry.HostName;
						_sHosts[name] = cached;
						return cached;
					}
				}
			}
			catch(Exception)
			{
				// When resolving throws, any existing entry is returned, even one marked
				// unresolved.
				if (_sHosts.ContainsKey (name))
					return (RemoteEndPoint)_sHosts[name];
			}

			if (name == null)
				name = String.Empty;
			// Falls through to the private constructor, which resolves synchronously and adds
			// itself to the cache.
			return new RemoteEndPoint (name);
			
		}
		public bool Equals2(object obj)
		{
			// test quick
			if (obj == null)
				return false;
			if (obj is RemoteEndPoint == false)
				return false;

			if (((RemoteEndPoint)obj).IPAddress == null)
				if (((RemoteEndPoint)obj).DisplayName == null || ((RemoteEndPoint)obj).DisplayName == String.Empty)
					return false;
			if (IPAddress == null)
				if (DisplayName == null || DisplayName == String.Empty)
					return false;

			// Endpoints with equal display names match even when their addresses differ; otherwise
			// an endpoint without an address never matches.
			if (DisplayName == ((RemoteEndPoint)obj).DisplayName)
				return true;

			if (IPAddress == null)
				return false;

		
			return IPHostEntry.Equals(((RemoteEndPoint)obj).IPHostEntry);
		}

		public static bool CompareIP(String ip1, String ip2)
		{
			RemoteEndPoint rep1 = new RemoteEndPoint(ip1);
			RemoteEndPoint rep2 = new RemoteEndPoint(ip2);

			// Equal spellings, or names that resolve to the same address.
			return ip1 == ip2 || (rep1.IPAddress != null && rep1.IPAddress.Equals(rep2.IPAddress));
		}

		public override String ToString()
		{
			return DisplayName;
		}

		public String Hostname { get {return DisplayName;}}

		/// <summary>
		/// Throws NullReferenceException while IPAddress is null, as after a failed or
		/// still-pending resolve.
		/// </summary>
		public String HostIP { get { return IPAddress.ToString(); }}

		/// <summary>
		/// Completion handler for the asynchronous resolve started in the constructor. It registers
		/// the endpoint under its address, and keeps the forced display name when ForceDisplay is
		/// set.
		/// </summary>
		private static void RespCallback(IAsyncResult ar)
		{
			RemoteEndPoint rep = (RemoteEndPoint)ar.AsyncState;
			try
			{
				rep._hostEntry = Dns.EndResolve (ar);

				if (rep._hostEntry.AddressList.Length > 1)
					Log.Warning("Cyvilix Code: MREP 1200.  Multiple IPs resolved for the given name.  choosing the first one.", null);
				if (rep._hostEntry.AddressList.Length < 1)
					Log.Warning("Cyvilix ErrorCode: MREP  1201. Can't resolve IP address", null);
				// With an empty address list this indexing throws, and the catch below marks the
				// endpoint unresolved.
				rep.IPAddress = rep._hostEntry.AddressList[0];
				Log.Message("XXX3 " + rep._hostEntry.AddressList.Length + " adding " + rep.IPAddress.ToString());
				try{	_sHosts[rep.IPAddress.ToString()] = rep; } catch(Exception){}
				if (rep.ForceDisplay == false)
					rep.DisplayName = rep._hostEntry.HostName;
			}
			catch(Exception)
			{
				rep._resolved = false;
				Log.Error("Cyvilix ErrorCode: MREP 1324: Unable to resolve " + rep.DisplayName, null);
			}
		}
	}		
}
