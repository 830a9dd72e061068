namespace com.cyvilix.reliable
{
	using System;
	using System.Net;
	using com.cyvilix.common;


	/// <summary>
	/// This class represents the multicast sender program. This is the API for sending.
	/// </summary>
	public class RMCast 
	{
		public string Version;

		public EndPoint _endPoint;
		public uint _ttl;
		public System.Net.IPAddress _address;
		public uint _port;
		public com.cyvilix.common.MPQueue ReceiverQ { get { return _endPoint._queue;}}
		public com.cyvilix.common.MPQueue _receiverQ = new com.cyvilix.common.MPQueue();
		public bool _ackMaster = false;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="address"></param>
		/// <param name="port"></param>
		public RMCast(string address, int port)
		{
			// Port must be positive. Parse throws for a malformed address string.
			if ( address == null || port == 0 || port < 0 )
				throw new System.Exception ( "Invalid Address or Port specified" );

			_address = System.Net.IPAddress.Parse ( address );
			_port = (uint)port;
			_ttl = 15;
			Version = "Cyvilix-RM-1.0";
		}

		public void setTTL(int ttl){
			_ttl = (uint) ttl;
		}

		/// <summary>
		/// This method initilizes the session, and starts listening
		/// on the specified port in the constructor without waiting
		/// for the initialization to complete.
		/// </summary>
		public void asyncStart()
		{
			// Only one endpoint per process: _started is static.
			if (EndPoint._started ) return;
			_endPoint = new EndPoint(_address, _port, _receiverQ, _ttl);
			if (_ackMaster) _endPoint.setAckMaster();

			// Same as start() but does not wait for receiver initialisation, so init errors are
			// only logged.
			EventManager.shared().blast();
			try
			{
				_endPoint.init(_address, _port);
			}
			catch ( System.Exception ex )
			{
				com.cyvilix.common.Log.Message(ex.Message);
			}
			_endPoint.start();
		}

		public void start()
		{
			if (EndPoint._started ) return;
			_endPoint = new EndPoint(_address, _port, _receiverQ, _ttl);
			if (_ackMaster) _endPoint.setAckMaster();

			EventManager.shared().blast();
			try
			{
				_endPoint.init(_address, _port);
			}
			catch ( System.Exception ex )
			{
				com.cyvilix.common.Log.Message(ex.Message);
				throw;
			}
			// start is called under the lock so the init signal cannot be pulsed before Wait
			// begins. Wait returns after 5 s even without a signal; the state then tells how
			// initialisation went.
			lock ( _endPoint._receiverInitComplete )
			{
				_endPoint.start();

				// Waiting for 5 seconds to initialize multicast.
				try
				{
					System.Threading.Monitor.Wait(_endPoint._receiverInitComplete, 5000);
				}
				catch (System.Exception)
				{
				}
				if (_endPoint._exceptionState == EndPoint.EXCEPTION_UNINITIALIZED )
					throw new System.Exception("Can't initialize multicast");
				else if ( _endPoint._exceptionState == EndPoint.EXCEPTION_NORMAL )
					return;
				else if ( _endPoint._exceptionState == EndPoint.EXCEPTION_NO_ROUTE )
					throw new System.Exception("No Route to host");
			}
		}

		/// <summary>
		/// The dead listener is detached first so stopping does not raise offline callbacks.
		/// Closing the queue releases blocked receivers.
		/// </summary>
		public void finish()
		{
			_endPoint.unsetDeadListener();
			_endPoint.stop();
			_endPoint._queue.close();
		}

		public ushort getSenderID()
		{
			return _endPoint._sender._id;
		}

		/// <summary>
		/// Send a packet containig data of a known length
		/// </summary>
		public void send(DatagramPacket pack)
		{
			if ( pack._data == null )
				throw new CyviLixRMException("Pack Null");

			_endPoint.send(pack);
		}

		public void send(byte[] buf)
		{
			_endPoint.send(buf, 0, (uint)buf.Length);
		}

		public void send(byte[] buf, int offset, int length)
		{
			_endPoint.send(buf, (uint)offset, (uint)length);
		}

		public void setAckMaster() { _ackMaster = true; }//default = false

		/// <summary>
		/// Receives a packet from the specified queue.
		/// </summary>
		/// <returns>a DatagramPacket received</returns>
		public DatagramPacket receive(com.cyvilix.common.MPQueue queue)
		{
			DatagramPacket p = _endPoint.receive(queue);
	    
			if(EndPoint.debug && p != null)com.cyvilix.common.Log.Message("RMCAST received packet. length: "+p._length);
			return p;
		}

		/// <summary>
		/// Receives a packet from the queue
		/// </summary>
		/// <returns>a DatagramPacket received</returns>
		public DatagramPacket receive()
		{
			DatagramPacket p = _endPoint.receive();
	    
			if(EndPoint.debug && p != null)com.cyvilix.common.Log.Message("RMCAST received packet. length: "+p._length);
			return p;

		}
		/// <summary>
		/// Sets the dead member listener. DeadListener is a user provided
		/// class that implements the DeadListener interface
		/// </summary>
		public void setDeadListener(DeadListener d)
		{
			if( _endPoint != null ) 
				_endPoint.setDeadListener(d);
		}
		///<summary>
		///Turns off the dead member notification
		/// </summary>
		public void unsetDeadListener()
		{
			if( _endPoint != null ) 
				_endPoint.unsetDeadListener();
		}

		/// <summary>
		/// Sets the fragment size for transmission.
		/// </summary>
		public void setMTU(int mtu)
		{
			// MTU is derived from the data length plus the fixed header difference. Values are
			// static and affect every endpoint.
			EndPoint.MDL =(ushort)mtu;
			EndPoint.MTU =(ushort)( EndPoint.MDL + EndPoint.MTU_MDL_DIFF );
		}


		public int getMaxDataLength()
		{
			return EndPoint.MDL;
		}

		public static void setDebug(int i, bool t)
		{
			if (i == 0)EndPoint.debug = t;
			if (i == 1)EndPoint.debug1 = t;
			if (i == 2)EndPoint.debug2 = t;
			if (i == 3)EndPoint.debug3 = t;
			if (i == 4)EndPoint.debug4 = t;
			if (i == 5)EndPoint.debug5 = t;
		}

		/// <summary>
		/// Blocks until recall pulses _bufferDepleted. A fatal error recorded by the timer is
		/// rethrown here.
		/// </summary>
		public void waitUntilSent()
		{
			Receiver reciever = _endPoint.lookupReceiver(_endPoint._sender._id);
			lock ( _endPoint._bufferDepleted )
			{
				// Checked under the lock that recall pulses under, so its pulse cannot come
				// between the check and the Wait.
				if ( reciever._drStableSeqNo == reciever._seqNo ) return;
				System.Threading.Monitor.Wait(_endPoint._bufferDepleted);
				if ( _endPoint._exceptionState == EndPoint.EXCEPTION_FATAL )
					throw _endPoint._fatalException;
			}
			return;
		}

		public void sessionClose()
		{
			try
			{
				_endPoint._cyvilixEventManager.handleEvent( Sender.SESSION_CLOSE );
			}
			catch ( System.Exception ex )
			{
				com.cyvilix.common.Log.Error("Cyvilix ErrorCode RMC1001: ",ex);
			}
		}

		/// <summary>
		/// Opens a session with no host list. Clearing the pre-registered list makes any host
		/// acceptable.
		/// </summary>
		public void sessionOpen()
		{
			_endPoint._cyvilixEventManager.handleEvent( Sender.INIT );
			_endPoint._preRegisteredList = null;
		}

		/// <summary>
		/// Null hosts means an open session. Otherwise it waits up to 120 s for sender init and
		/// returns the host names that replied. Slots for non-endpoint keys stay null at the end of
		/// the array.
		/// </summary>
		public string[] sessionOpen(string[] hostnames)
		{
			if ( hostnames == null )
			{
				sessionOpen();
				return null;
			}

			_endPoint.addPreRegisteredListeners(hostnames); 
			_endPoint._cyvilixEventManager.handleEvent(Sender.INIT);

			try
			{

			  lock ( _endPoint._senderInitComplete )
			  {
				System.Threading.Monitor.Wait(_endPoint._senderInitComplete, 120000);
			  }
			}
			catch ( System.Exception ex )

			{
				throw new CyvilixException("Cyvilix ErrorCode RMC1305: Session not initialiaed", ex);
			}
			string[] ret = new string[_endPoint._preRegisteredReplyList.Count];
			int i = 0;
			foreach ( object o in _endPoint._preRegisteredReplyList.Keys )
			{
				RemoteEndPoint rep = o as RemoteEndPoint;
				if ( rep == null ) com.cyvilix.common.Log.Error("Cyvilix ErrorCode RMC1306: Null address in hashmap",null);
				else{
					ret[i] = rep.Hostname;
					++i;
				}
			}
			return ret;
		}

		public void sessionRestart() 
		{
			sessionClose();
			sessionOpen(); 
		}

		public string[] sessionRestart(string[] hostnames)
		{
			sessionClose();
			return sessionOpen(hostnames);
		}

		///<summary>
		/// Sets the ping reply listener class.  This class implements the PingReplyListener interface
		/// </summary>
		public void setPingReplyListener(PingReplyListener p) { if( _endPoint != null ) _endPoint.setPingReplyListener(p); }

		///<summary>
		/// Send a ping packet to calculate RTT between sender and receiver
		///</summary>
		public void sendPing() {if( _endPoint != null ) _endPoint.sendPing();}

		///<summary>
		/// Sets the offline callback function for informing an upper layer about
		/// an offline change in the group
		///</summary>
		public void RegisterOfflineCB(AsyncOfflineMemberCB cb, System.Object state){if( _endPoint != null ) _endPoint.RegisterOfflineCB(cb, state);}

		///<summary>
		/// Sets the connect callback function for informing an upper layer about
		/// a session connection
		///</summary>
		public void RegisterConnectionCB(AsyncConnectionCB cb, System.Object state){if( _endPoint != null ) _endPoint.RegisterConnectionCB(cb, state);}

		///<summary>
		/// Sets the group send progress notification callback function.
		///</summary>
		public void RegisterProgressCB(AsyncProgressCB cb, System.Object state, ushort progressLength)
		{if( _endPoint != null ) _endPoint.RegisterProgressCB(cb, state, progressLength);}
	}
}
