/*
 * Keeps a singleton registry of remote hosts: a synchronized table of every known RemoteEndPoint,
 * plus event-raising lists of the active and offline ones. AddRemoteClient registers a host and
 * queues a TCP ping for it while the listener runs. The add methods put a host in the active or
 * offline list only if it is already in the table. ListWithChangedEvent raises Changed on each
 * add, remove or clear, so subscribers can follow the active list.
 */
using System;
using System.Collections;

using com.cyvilix.common;

namespace com.cyvilix.admin.common
{
	public class RemoteEndPointHandler
	{
		Hashtable _clients;
		ListWithChangedEvent _activeHostnames;
		ListWithChangedEvent _offlineHostnames;
		static RemoteEndPointHandler _instance;

		RemoteEndPointHandler()
		{
			_clients = Hashtable.Synchronized(new Hashtable());
			_activeHostnames = new ListWithChangedEvent();
			_offlineHostnames = new ListWithChangedEvent();
		}

		public static RemoteEndPointHandler GetInstance()
		{
			// Dispose sets _instance to null, so the next call builds a fresh, empty handler.
			if (_instance == null)
				_instance = new RemoteEndPointHandler();

			return _instance;
		}

		public void AddRemoteClient(string hostname, bool forceDisplay) 
		{
			RemoteEndPoint _endPoint;
			// With forceDisplay, a new endpoint is built carrying that flag; otherwise the string
			// goes through RemoteEndPoint's explicit cast.
			if (forceDisplay) 
				_endPoint = new RemoteEndPoint (hostname, forceDisplay);
			else 
				_endPoint = (RemoteEndPoint)hostname;

			// Key and value are the same endpoint. An unresolved host is still stored here, before
			// the early return below.
			_clients[_endPoint] =  _endPoint;

			if (!_endPoint.Resolved) 
			{
				Log.Message("Hostname " + hostname + " cannot be resolved in dns. Not sending TCP Ping");
				return;
			}

			ArrayList _hosts;
			if (TCPListener.GetInstance().IsActive())
			{
				Log.Message("Is the hostname, " + hostname + ", active ? " + isActive((RemoteEndPoint)hostname));
			}
			// Pings only while the listener runs and the host is not yet active. Each ping is a
			// registration task under a fresh GUID id, holding a one-host list.
			if (TCPListener.GetInstance().IsActive() && !isActive((RemoteEndPoint)hostname))
			{
				Log.Message("Send a TCP Ping for the host " + hostname);
				_hosts = new ArrayList();
				_hosts.Add(hostname);
				TaskHandler.GetInstance().AddAdminRegistrationTask(System.Guid.NewGuid().ToString(), _hosts);
			}
			else if (TCPListener.GetInstance().IsActive()) 
				Log.Message("TCP Ping NOT SEND for the host " + hostname);
		}

		public void RemoveRemoteClient(RemoteEndPoint endPoint) 
		{
			_clients.Remove(endPoint);
			removeFromActiveList(endPoint);
			removeFromOfflineList(endPoint);
			Log.Message("hostname removed from all list " + endPoint.ToString());
		}

		public bool Exists(RemoteEndPoint machineName) 
		{
			return _clients.ContainsKey(machineName);
		}

		public ICollection  GetMachineNames() 
		{
			// Returns null rather than an empty collection when no host is registered, so callers
			// must check for null.
			if (_clients.Count > 0) 
				return _clients.Keys;
			else return null;
		}

		public ICollection  GetClients() 
		{
			if (_clients.Count > 0)
				return _clients.Values;
			else return null;
		}
		
		/// <summary>
		/// Afterwards every field is null, so further calls on this instance throw; GetInstance
		/// starts over with a new one.
		/// </summary>
		public void Dispose()
		{
			_clients.Clear();
			_activeHostnames.Clear();		
			_activeHostnames = null;
			_offlineHostnames.Clear();		
			_offlineHostnames = null;
			_clients = null;
			_instance = null;
		}

		public int GetActiveCount() 
		{
			return _activeHostnames.Count;
		}


		public bool isActive(RemoteEndPoint hostname) 
		{
			return _activeHostnames.Contains(hostname);
		}
		
		public void addToActiveList(RemoteEndPoint rep) 
		{
			if (_clients.ContainsKey(rep)) 
			{
				Log.Message("Adding to active list: " + rep.Hostname);
				// Stores the instance held in the table, not the argument, so the active list
				// shares the object registered by AddRemoteClient.
				RemoteEndPoint remoteEP = (RemoteEndPoint)_clients[rep];
				lock(_activeHostnames)
				{
					if (!_activeHostnames.Contains(remoteEP)) 
					{	
						_activeHostnames.Add(remoteEP);
					}
				}
			} 
			else Log.Message("Cyvilix ErrorCode REPH1001: Error Adding to active list: " + rep.Hostname);
		}
		
		public void removeFromActiveList(RemoteEndPoint endPoint) 
		{
			lock (_activeHostnames) 
			{
				_activeHostnames.Remove(endPoint);
			}
		}

		public IEnumerator getActiveList() 
		{
			return _activeHostnames.GetEnumerator();
		}

		public ArrayList getActiveListCollection() 
		{
			return _activeHostnames;
		}

		public ListWithChangedEvent GetListWithChangedEvent() 
		{
			return _activeHostnames;
		}

		public bool isOffline(RemoteEndPoint hostname) 
		{
			return _offlineHostnames.Contains(hostname);
		}

		public void TakeActiveOffline() 
		{
			lock (_activeHostnames) 
			{
				// Removes from the end one at a time so that each removal raises its own Changed
				// event with that endpoint. Clear then raises one more event with empty arguments.
				for (int i = _activeHostnames.Count - 1; i >= 0; i--)
					_activeHostnames.RemoveAt(i);
			}
			_activeHostnames.Clear();
		}
	

		public void addToOfflineList(RemoteEndPoint hostname) 
		{
			if (_clients.ContainsKey(hostname)) 
			{
				Log.Message("hostname in all list" +hostname);
				lock(_offlineHostnames)
				{
					// Unlike addToActiveList, this stores the argument itself, and an unknown host
					// is dropped without a log.
					if (!_offlineHostnames.Contains(hostname))
					{
						_offlineHostnames.Add(hostname);
					}
				}
			}
		}
		
		public void removeFromOfflineList(RemoteEndPoint hostname) 
		{
			lock (_offlineHostnames) 
			{
				_offlineHostnames.Remove(hostname);
			}
		}

		public IEnumerator getOfflineList() 
		{
			return _offlineHostnames.GetEnumerator();
		}

		public ICollection getOfflineListCollection() 
		{
			return _offlineHostnames;
		}
	}

	public class ListWithChangedEvent: ArrayList 
	{
		public event ChangedEventHandler Changed;

		protected virtual void OnChanged(EventArgs args) 
		{
			// Handlers run synchronously on the thread that changed the list, while that thread
			// still holds any lock it took on the list.
			if (Changed != null)
			{
				Changed(this, args);				
			}
		}

		public override int Add(Object value)
		{
			int i = base.Add( value);
			OnChanged( new ListEventArgs( value as RemoteEndPoint, true));
			return i;
		}

		public override void Remove(Object value)
		{
			base.Remove( value);
			// base.Remove does nothing for an absent value, yet the event still fires with IsAdd
			// false.
			OnChanged(new  ListEventArgs( value as RemoteEndPoint, false));
		}

		public override void RemoveAt(int index)
		{
			RemoteEndPoint name = this[index] as RemoteEndPoint;
			base.RemoveAt(index);
			OnChanged(new ListEventArgs( name, false));
		}
		
		public override void Clear()
		{
			base.Clear();
			// Sends EventArgs.Empty rather than ListEventArgs, so handlers must check the argument
			// type before casting.
			OnChanged(EventArgs.Empty);
		}

	}

	public class ListEventArgs: EventArgs
	{
		public bool IsAdd;
		public RemoteEndPoint remoteEP;

		public ListEventArgs(RemoteEndPoint name, bool addition)
		{
			remoteEP = name;
			IsAdd = addition;
		}
	}
}
