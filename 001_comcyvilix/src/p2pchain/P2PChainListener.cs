/*
 * Accepts incoming TCP connections on the owning P2PChainSocket's endpoint, one per signal. Start
 * binds a TcpListener and starts a background thread. Before each accept, that thread waits on the
 * socket's Accepting monitor until another thread pulses it, then hands the accepted TcpClient to
 * HandleNewParent. Stop sets _closed and clears _server, which ends the loop.
 */
namespace com.cyvilix.p2pchain {
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using com.cyvilix.common;
	public class P2PChainListener {

		private TcpListener _server = null;
		private P2PChainSocket _socket = null;
		private bool _closed = false;
		public P2PChainListener(P2PChainSocket socket)
		{
			_socket = socket;
		}

		public bool IsActive {
			get {
				if(_server==null)
					return false;
				else
					return true;
			}
		}

		public void Start()
		{
			try{
				Log.Message("initializing Tcp listener "+_socket.Address+" port "+_socket.Port );
				// Started here, so a port already in use throws to the caller.
				_server = new TcpListener(_socket.EndPoint);
				_server.Start();
				Log.Message("Trying to create new P2PChainListener thread ");
				Thread thread = new Thread(new ThreadStart(this.Run));
				Log.Message("Created new P2PChainListener thread ");
				thread.IsBackground = true;
				thread.Start();
			}
			catch(Exception){
				// Cleared so IsActive reports false after a failed start.
				_server = null;
				Log.Message("caught exception");
				throw;
			}
		}

		public void Stop()
		{   
			_closed = true;
			Log.Message("P2PChainListener stopping");
			if(_server!=null && IsActive)
				_server.Stop();
			_server = null;    
		}

		private void Run()
		{
			while ( IsActive && !_closed) {                    
				try{
					Log.Message("P2PCHAINListener: Waiting for receiver to accept");
					// Monitor.Wait releases this lock while waiting, so the pulsing thread can
					// take it and see the flag true; a pulse sent while nothing waits is lost.
					lock(_socket.Accepting) {
						_socket._listenerAcceptWaitingNow = true;
						Log.Message("P2PCHAINListener: Waiting for connection");
						Monitor.Wait(_socket.Accepting);					
						_socket._listenerAcceptWaitingNow = false;
					}
					TcpClient client = _server.AcceptTcpClient();	
					Log.Message("P2PCHAINListener: Connected..");
					_socket.HandleNewParent(client);
				} catch(SocketException e){
					// Stopping the listener makes a blocked accept throw, so the error is logged
					// only when not closing.
					if(!_closed)
						Log.Error("Cyvilix ErrorCode P2CL 1004: P2PCHAINListener: SocketException while processing client request ",e);
				} catch (ObjectDisposedException) { }
				catch(Exception e){
					Log.Error("CyviLix ErrorCode P2CL 1005: PP2PCHAINListener: Unknown Exception while processing request ",e);
				}
			}
			Log.Message("P2PChainlistener thread stopped");
		}
	}
}
