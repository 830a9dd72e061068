namespace com.cyvilix.p2pchain {
	using System;
	using System.Collections;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using com.cyvilix.common;
	/// <summary>
	/// One node of a TCP chain. The head (admin) connects to the first member that answers and
	/// sends it the rest of the member list in LOGON; each member does the same with the rest and
	/// answers LOGON_ACK with the members joined behind it. DATA is passed down the chain, LOGOFF
	/// ends it, and OFFLINE travels up to the head when a member drops out.
	/// </summary>
	public class P2PChainSocket {
		private bool _head;
		private IPEndPoint _endPoint;
		private P2PChainListener _listener = null;
		private object _accepting = new object();
		public bool _listenerAcceptWaitingNow = false;
		private bool _accepted = false;
		private bool _finishing = false;
		private ChildSocket _child = null;
		// Members joined behind the child; null until its LOGON_ACK arrives.
		private ArrayList _ack = null;
		private TcpClient _parent = null;
		private MPCache _cache = null;
		private AsyncOfflineMemberCB _offlineCB = null;
		private object _offlineState = null;

		public P2PChainSocket(bool head) : this(0, head) {
		}

		public P2PChainSocket(int port, bool head) {
			_head = head;
			_endPoint = new IPEndPoint(IPAddress.Any, port);
			if(!_head) {
				_listener = new P2PChainListener(this);
				_listener.Start();
			}
		}

		public IPAddress Address {
			get { return _endPoint.Address; }
		}

		public int Port {
			get { return _endPoint.Port; }
		}

		public IPEndPoint EndPoint {
			get { return _endPoint; }
		}

		public object Accepting {
			get { return _accepting; }
		}

		public bool Finishing {
			get { return _finishing; }
		}

		public bool IsActive {
			get { return _listener != null && _listener.IsActive; }
		}

		internal bool Head {
			get { return _head; }
		}

		/// <summary>
		/// DATA received in this session, read by the stream; an empty block ends it.
		/// </summary>
		internal MPCache Cache {
			get { return _cache; }
		}

		/// <summary>
		/// Builds the chain through the members (IPEndPoint) and returns those that joined.
		/// </summary>
		public ArrayList Connect(ArrayList members) {
			_finishing = false;
			return connectChain(members);
		}

		public void RegisterOfflineCB(AsyncOfflineMemberCB cb, object state) {
			_offlineCB = cb;
			_offlineState = state;
		}

		/// <summary>
		/// Sends LOGOFF down the chain and waits until it has passed every member.
		/// </summary>
		public void Close() {
			finish();
			lock(this) {
				while(_child != null)
					Monitor.Wait(this);
			}
			_offlineCB = null;
			_offlineState = null;
		}

		/// <summary>
		/// Lets the listener take one parent and returns once it has logged on.
		/// </summary>
		public void Accept() {
			while(true) {
				lock(_accepting) {
					if(_listenerAcceptWaitingNow) {
						_accepted = false;
						Monitor.Pulse(_accepting);
						Monitor.Wait(_accepting);
						if(_accepted)
							return;
					}
				}
				Thread.Sleep(100);
			}
		}

		public void HandleNewParent(TcpClient client) {
			bool accepted = false;
			try {
				Packet logon = new Packet(client.GetStream());
				_finishing = false;
				_cache = new MPCache();
				ArrayList joined = connectChain(parse(logon.Data));
				_parent = client;
				Packet.Send(client.GetStream(), MsgType.LOGON_ACK, format(joined));
				Thread thread = new Thread(new ThreadStart(this.Run));
				thread.IsBackground = true;
				thread.Start();
				accepted = true;
			}
			catch(Exception e) {
				Log.Error("Cyvilix ErrorCode P2CS1001: P2PChain logon failed", e);
				client.Close();
			}
			lock(_accepting) {
				_accepted = accepted;
				Monitor.PulseAll(_accepting);
			}
		}

		public void HandleChildPacket(Packet packet) {
			if(packet.MsgType == MsgType.OFFLINE)
				memberOffline(parse(packet.Data));
			else if(packet.MsgType == MsgType.LOGON_ACK) {
				lock(this) {
					_ack = parse(packet.Data);
					Monitor.PulseAll(this);
				}
			}
		}

		/// <summary>
		/// The child's connection ended: the end of the chain after LOGOFF, a member that did
		/// not join, or else a member gone offline.
		/// </summary>
		public void ChildClosed() {
			ChildSocket child;
			lock(this) {
				child = _child;
				_child = null;
				Monitor.PulseAll(this);
			}
			if(child == null)
				return;
			child.Stop();
			if(_finishing)
				closeParent();
			else if(_ack != null) {
				ArrayList offline = new ArrayList();
				offline.Add(child.IPEndPoint);
				memberOffline(offline);
			}
		}

		internal void Send(MsgType msgType, byte[] data, int offset, int length) {
			lock(this) {
				if(_child == null)
					return;
				try {
					Packet.Send(_child.Stream, msgType, data, offset, length);
				}
				catch(Exception) {
					// The child's reader thread then reports it through ChildClosed.
					_child.Stop();
				}
			}
		}

		private ArrayList connectChain(ArrayList members) {
			ArrayList joined = new ArrayList();
			for(int i = 0; i < members.Count && joined.Count == 0; i++) {
				try {
					// Held from the connect on, so a ChildClosed from the new reader thread waits
					// until the child is known.
					lock(this) {
						_ack = null;
						_child = new ChildSocket((IPEndPoint)members[i], this);
						byte[] rest = format(members.GetRange(i + 1, members.Count - i - 1));
						Send(MsgType.LOGON, rest, 0, rest.Length);
						while(_ack == null && _child != null)
							Monitor.Wait(this);
						if(_child != null) {
							joined.Add(members[i]);
							joined.AddRange(_ack);
						}
					}
				}
				catch(Exception e) {
					Log.Warning("P2PCHAIN member " + members[i] + " did not join", e);
				}
			}
			return joined;
		}

		/// <summary>
		/// Parent reader of a member: passes DATA on to the child and keeps it for the stream.
		/// </summary>
		private void Run() {
			bool loggedOff = false;
			try {
				Packet packet;
				while((packet = new Packet(_parent.GetStream())).MsgType == MsgType.DATA) {
					Send(MsgType.DATA, packet.Data, 0, packet.Data.Length);
					_cache.Add(packet.Data);
				}
				loggedOff = true;
			}
			catch(Exception e) {
				Log.Error("Cyvilix ErrorCode P2CS1002: P2PChain parent lost", e);
			}
			_cache.Add(new byte[0]);
			if(loggedOff)
				finish();
			else {
				lock(this) {
					if(_child != null)
						_child.Abort();
					_child = null;
				}
				closeParent();
			}
		}

		private void finish() {
			lock(this) {
				_finishing = true;
				if(_child != null)
					Send(MsgType.LOGOFF, null, 0, 0);
				else
					closeParent();
			}
		}

		private void closeParent() {
			lock(this) {
				if(_parent != null)
					_parent.Close();
				_parent = null;
			}
		}

		private void memberOffline(ArrayList offline) {
			Log.Message("P2PCHAIN member went offline: " + offline[0]);
			if(_head) {
				if(_offlineCB != null)
					_offlineCB(new OfflineMemberResult(offline, _offlineState));
				return;
			}
			try {
				Packet.Send(_parent.GetStream(), MsgType.OFFLINE, format(offline));
			}
			catch(Exception e) {
				Log.Error("Cyvilix ErrorCode P2CS1003: OFFLINE not sent to the parent", e);
			}
		}

		private static byte[] format(ArrayList members) {
			StringBuilder text = new StringBuilder();
			foreach(IPEndPoint member in members)
				text.Append(member.Address).Append(' ').Append(member.Port).Append('\n');
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		private static ArrayList parse(byte[] data) {
			ArrayList members = new ArrayList();
			foreach(string line in Encoding.ASCII.GetString(data).Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)) {
				string[] parts = line.Split(' ');
				members.Add(new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1])));
			}
			return members;
		}
	}
}
