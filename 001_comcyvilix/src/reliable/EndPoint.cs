using System;
using System.Threading;
using System.Net;
using System.Collections;
using System.Diagnostics;
using System.Text;
using com.cyvilix.common;


namespace com.cyvilix.reliable
{
    /*!
	 *     An endpoint is a logical communication endpoint for cyviLixRM
	 *
	 */
	public class EndPoint : WorkerHandler
	{
		public uint _port;
		public IPAddress _address;
		public MulticastSocket _sockIn;
		public MulticastSocket _sockOut;
		public UnicastEndPoint _unicastEndPoint;
		public EventManager _eventManager;
		public long _totalPackets;
		public MPQueue _queue;
		public MPQueue _senderMPQueue;
		public Sender _sender; 
		public AdTimer _adTimer; //Announcement timer;
		public Worker[] _senderWorkers;
		public static uint NUM_SENDER_QUEUES = 0;
		public static ushort MTU_MDL_DIFF = 20;
		public static ushort MAX_LEVEL = 3;
		public Thread _endPointThread;
		public NewPathTimer _newPathTimer;
		public NagleTimer _nagleTimer;
		public ProbeTimer _probeTimer;
		public ProbeReplyAckTimer _probeReplyAckTimer;
		public CyviLixEvent _cyvilixEventManager;
		public SessionTimer _sessionTimer;
		public SelectedParentTimer _selectedParentTimer;
		public SessionAnnounce _sessionAnnounce;
		public SenderNotification _senderNotification;
		public Hashtable _receiverList;//ID to Reciever mapping
		public Hashtable _preRegisteredList;
        public Hashtable _preRegisteredReplyList;
		public static bool _started = false;
		public byte[] _hostnames;
		public Mutex _receiverListMutex;
		public bool _finished;
		public static bool debug=true;
		public static bool debug1=true;
		public static bool debug2=true;
		public static bool debug3=true;
		public static bool debug4=true;
		public static bool debug5=true;
		public static bool debug6=true;
		public uint MAX_TTL = 255;
		public object _receiverInitComplete = new object();
		public object _senderInitComplete = new object();
		public object _finishComplete = new object();
		public bool _finishCompleteWait = false;
		public object _bufferDepleted = new object();
		public uint _exceptionState; 
		public Exception _fatalException = null;
		public static uint EXCEPTION_UNINITIALIZED = 0;
		public static uint EXCEPTION_NORMAL       = 1; /* Nothing special; Likely Socket Closed */
		public static uint EXCEPTION_NO_ROUTE     = 2; /* Host found but not reachable */
		public static uint EXCEPTION_FATAL        = 3; /* Other Exceptions, Reset EP, Zombie */
	
		public DeadListener _deadListener;
		public PingReplyListener _pingReplyListener = null;

		///////////////////async callback/////////////////////
		AsyncOfflineMemberCB _offlineCB = null;		// offlineCallback func
		AsyncConnectionCB _connectionCB = null;		// connectionCallback func
		public AsyncProgressCB _progressCB = null;		// progressCallback func

		object _offlineCBState = null;
		object _connectionCBState = null;
		object _progressCBState = null;

		/// <summary>
		/// Integer division, truncated to ushort.
		/// </summary>
		public ushort _progressLength = (ushort)(100000 / CyvilixConstants.BufferLength);
		public ushort _progressCount = 0;	
		
		public static uint FATAL = 1;
		public static uint INFO = 2;
		public static uint NON_FATAL = 3;
		public static ushort MTU = 65000; 
		/// <summary>
		/// 65000 - 20 = 64980 bytes of payload per packet. The receiver reads each fragment
		/// starting MTU_MDL_DIFF bytes into the buffer.
		/// </summary>
		public static ushort MDL = (ushort)(MTU - MTU_MDL_DIFF);

		//Dont change order of this call. This has be in order else
		//NPEs happen in child threads
		public EndPoint(IPAddress address, uint port, MPQueue queue,uint ttl)
		{
			_address = address;
			_port = port;
			_queue = queue;
			_senderMPQueue = new MPQueue();
			_sender = new Sender(UUID.nextAsShort(),2048,0,this);
			_sender._masterPositionBitMap |= 1u;//Enable yourself to receive acks
			MAX_TTL = ttl;
			_finished = false;
			_exceptionState = EXCEPTION_UNINITIALIZED;
			_deadListener = null;
			// _started is static. Constructing any EndPoint resets it for all instances.
			_started = false;
			_unicastEndPoint = null;
			// The table is synchronized, yet compound lookup-then-add still locks SyncRoot.
			_receiverList = Hashtable.Synchronized(new Hashtable());
			_senderWorkers = new Worker[NUM_SENDER_QUEUES];
			for(uint i = 0; i < NUM_SENDER_QUEUES; i++)
				_senderWorkers[i] = new Worker(this,_senderMPQueue);
		}

		public void setDeadListener(DeadListener d)
		{
			_deadListener = d;
		}

		public void unsetDeadListener()
		{
			_deadListener = null;
		}

		public void setAckMaster()
		{
			_sender._ackMasterID = _sender._id;
			_sender._ackMaster = true;
			_sender._sessionID = 200;
		}

		public void start()
		{
			// This guards against starting a second endpoint thread. The static flag is cleared
			// again when run() ends.
			if (!_started) {
				_endPointThread = new Thread(new ThreadStart(run));
				_endPointThread.Name = "cyviLix EndPoint";
				_endPointThread.IsBackground = true;
				_endPointThread.Start();
			}
			_started = true;
		}

		public void stop()
		{
            Log.Message("Stack in EndPoint.stop(): " + Environment.StackTrace);
			if (!_started)
				return;
			// The flag is set before _finished and before the socket closes. finish() may then run
			// on the endpoint thread and must already see it.
			lock (_finishComplete) {
				// Only a stopper that waits below may hold finish() in its loop.
				_finishCompleteWait = Thread.CurrentThread != _endPointThread;
			}
			// Closing _sockIn makes the blocking receive in run() fail. That sends the endpoint
			// thread through its finally block into finish().
			_finished = true;
            if (_sockIn != null)
			{
				try {
					_sockIn.leaveGroup(_address);			
				} catch(Exception e) {
                    if (debug6) Log.Message("Error trying to leave mcast group. cyviLix ErrorCode: EP1001 " + e);
				}
				try {
					_sockIn.close();
                    Log.Message("Closing sock in mcast");
				} catch(Exception e) {
                    if (debug6) Log.Message("Error trying to close mcast. cyviLix ErrorCode: EP 2" + e);
				}
                _sockIn = null;
			}
			try {
			// On the endpoint thread itself there is no wait, since finish() would run on this
			// same thread.
			if (Thread.CurrentThread != _endPointThread) {
				lock (_finishComplete) {
					// This wait has no timeout. It relies on finish() pulsing repeatedly until the
					// flag is cleared here.
					Monitor.Wait(_finishComplete);
					_finishCompleteWait = false;
				}
			}
            }
            catch (Exception e)
            {
                Log.Message(e.ToString());
            }
		}

		public void RegisterOfflineCB(AsyncOfflineMemberCB cb, object state)
		{
			_offlineCB = cb;
			_offlineCBState = state;
		}
		
		public void RegisterConnectionCB(AsyncConnectionCB cb, object state)
		{
			_connectionCB = cb;
			_connectionCBState = state;
		}

		public void RegisterProgressCB(AsyncProgressCB cb, object state, ushort progressLength)	// objState
		{
			_progressCB = cb;
			_progressCBState = state;
			_progressLength = progressLength;	// unit bytes			
			_progressCount = 0; // reset	
		}

		public void execOfflineCB( ArrayList list)
		{
			// Offline-member results are reported only on the ack master.
			if(_offlineCB != null && _sender._ackMaster)
			{
				OfflineMemberResult offresult = new OfflineMemberResult(list,_offlineCBState);
				_offlineCB(offresult);
			}
		}

		public void execConnectionCB(MPQueue queue)
		{
			if(_connectionCB != null)
			{
				ConnectionResult conresult = new ConnectionResult(queue, _connectionCBState);
				_connectionCB(conresult);
			}
		}

		public void execProgressCB(int bytes)
		{
			if(_progressCB != null)
			{
				ProgressResult result = new ProgressResult(bytes, _progressCBState);
				_progressCB(result);
			}
		}
        
		//Predecessor node. Source Repeater
		public void init(IPAddress address, uint port)
		{
			_address = address;
			_port = port;
			// Order matters: sockets and group membership first, then the unicast endpoint and
			// timers. INIT is raised last, after every handler it may reach exists.
			_sockIn = new MulticastSocket(port);
			_sockOut = new MulticastSocket(_address,port);
			_sockIn.joinGroup(_address);
			// An existing unicast endpoint is reused rather than replaced.
			if (_unicastEndPoint == null)
				_unicastEndPoint = new UnicastEndPoint(12494,_sender,this);
			_unicastEndPoint.start();
			// NUM_SENDER_QUEUES is 0 unless changed before construction, so normally no sender
			// workers exist.
			for(uint i = 0; i < NUM_SENDER_QUEUES; i++ )
				_senderWorkers[i].start();
			_newPathTimer = new NewPathTimer(_sender,this);
			_probeTimer = new ProbeTimer(_sender,this);
			_adTimer = new AdTimer(_sender,this);
			_cyvilixEventManager = new CyviLixEvent(this,_sender);
			_probeReplyAckTimer = new ProbeReplyAckTimer(_sender,_address,_port,this);
			_nagleTimer = new NagleTimer(_sender,this);
			_sessionTimer = new SessionTimer(_sender,this);
			_selectedParentTimer = new SelectedParentTimer(_sender,this);
			_sessionAnnounce = new SessionAnnounce(_sender,this);
			_senderNotification = new SenderNotification(_sender,this);
			_cyvilixEventManager.handleEvent(Sender.INIT);
		}

		public void send(DatagramPacket pack)
		{
			// Unlike the other overloads, a missing socket is only logged here and the packet is
			// dropped.
			if (_sockOut == null) {
                if (debug6) Log.Message("Null outgoing socket error: cyviLix ErrorCode: EP1002");
			} else {
				try {
					_sockOut.send(pack,MAX_TTL);
				} catch(Exception e) {
					throw new CyviLixRMException
						("Unable to send via mcast. cyviLix ErrorCode: EP1003 " + e);
				}
			}
		}

		/**
		* @param JustSend a datagram Packet
		*/
		public void unicastSend(DatagramPacket pack)
		{
			_unicastEndPoint.send(pack);
		}

		/** 
		 * @param Send a datagram Packet
		 * @param ttl 
		 */
		public void send(DatagramPacket pack,uint ttl)
		{
			//Chk for nulls
			if (_sockOut == null) {
				CyviLixRMException pe = new CyviLixRMException
					("Unable to send via socket: Null Multicast Socket Error Code: EP1004");
				throw pe;
			}
			try {
                if (debug5) Log.Message("Sockout : " + _sockOut.GetHashCode());
				// The ttl is narrowed to ushort.
				_sockOut.send(pack,(ushort)ttl);
			} catch (Exception e) {
				CyviLixRMException pe = new CyviLixRMException
						("Unable to send via Socket. Error Code EP1005. " + e);
					throw e;
			}
		}
	
		public void send(byte[] buff, uint offset,uint len)
		{
			
			// Once a fatal error has been recorded, every later send rethrows it instead of
			// touching the socket.
			if (_exceptionState == EXCEPTION_FATAL && _fatalException != null)
				throw _fatalException;
			if (_sockOut == null) {
				CyviLixRMException pe = new CyviLixRMException
						("Unable to send via socket: Null Multicast Socket Error Code: EP1006");
				throwException(FATAL,pe);
				throw pe;
			}
			// The endpoint's own entry in the receiver list holds the window and cache for
			// outgoing data.
			Receiver sender = lookupReceiver(_sender._id);
			uint i = 0;
			// Worked example: len 70000 gives a first chunk at offset 0, 64980 long, flagged
			// "more". A second chunk at 64980, 5020 long, is flagged last. With len 0 nothing is
			// sent; only the retransmission check below runs.
			while (i < len) {
                if (debug5) Log.Message("Data divided into length: " + ((i + MDL) < len ? MDL : (ushort)(len - i)));

				//chk for windowFull
				/* Send Pings in case Sender Node has got a dead
				* Receiver this prevents perpetual starvation to
				* caused by a dead Receiver.*/
				lock(sender._window) {
					// The number is taken under the window lock, as the Nagle timer takes its own.
					CyviLixPacket p = new CyviLixPacket(_sender._id, //from
									sender.getNextSeqNo(), //seqno
									 _sender._sessionID, //sessionid 
									_address,_port, buff, 
									offset + i, //offset
									(i+MDL) < len ? MDL: (ushort)(len-i), //length
									i + MDL < len ? true : false);
					try {
						p.prepareRetran();
					} catch(CyviLixRMException e) {
						throwException(FATAL,e);
						throw e;
					}
					// updateCache returns false while the window is full. The loop waits in
					// 5-second slices on the window. throwException pulses that same monitor, so a
					// fatal error ends the wait early.
					while (!sender.updateCache(p)) {
						//Dont disturb the DRStable from earlier
						Monitor.Wait(sender._window,5*1000);
						// Any state other than DONE while waiting means the sender is
						// re-initialising. The send is abandoned.
						if (_sender._state != Sender.DONE)
							throw new CyviLixRMException("Cyvilix ErrorCode EP1322: Sender not ready to send data yet");
						if (_exceptionState == EXCEPTION_FATAL && _fatalException != null)
							throw _fatalException;
						// Each wakeup drives retransmissions so that acks can free window space.
						sender._retranTimer.checkRetran(0);
					}
				}
				i += MDL;
			}

			// This final check also pushes out retransmissions for the last chunk.
			sender._retranTimer.checkRetran(0);
		}

		public void run()
		{
			byte[] b = null;
			try
			{
				while (!_finished) {
					if (_sockIn == null) {
						CyviLixRMException e = new CyviLixRMException
							("Null Socket in EndPoint. cyviLix ErrorCode: EP1008");
						throw e;
					}
					// A fresh buffer per datagram, because data handed on may still reference the
					// previous one.
					b = new byte[MTU];//BufSize
					DatagramPacket p = new DatagramPacket(b,MTU);
					_sockIn.receive(p);
					if (handlePacket(p)) {
						//We don't want to clear the byte[] buff obtained
						//because data may be constructed from this
						b = null;
					}
				}
			} catch(CyviLixRMException e) {
                Log.Error("CyviLix ErrorCode: EP3224 ", e);
				// Errors raised while finishing are not escalated.
				if (!_finished)
					throwException(FATAL,e);
			} catch (Exception e) {
				Log.Error("CyviLix ErrorCode: EP3223 ", e);
                CyviLixRMException e1 = new CyviLixRMException("Exception in Socket receive: cyviLix ErrorCode: EP1009 " + e);
				if (!_finished)
					throwException(FATAL,e1);
			} finally {
				// Whatever ended the loop, finish() always runs on this thread.
				_finished= true;
				_started = false;
				finish();
			}
			if(debug2) Log.Message("EndPoint done. quitting");
		}

		public bool handlePacket(DatagramPacket packet)
		{
			// True lets the receive buffer go. False only comes from handleRetransmission, once
			// the packet has been handed to handleWorkerEvent.
			bool b = true;
			CyviLixPacket mPack = new CyviLixPacket(packet);
			// Our own multicast loops back and is dropped before any parsing by type.
			if (_sender._id == mPack._senderID) {
				mPack = null; // Recycle it
				return true; //release this byte[]...else byte[] will be corrupted
			}
			if (debug5) Log.Message("Received mcast packet. length : " + mPack._dataLength + 
				" type " + ( mPack._flags));
			//handle session Announcements
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.SESSION_ANNOUNCEMENT) 
				b = handleSessionAnnouncement(mPack,packet);
			// Announcements are handled before this filter, so one that switches the session is
			// not rejected as foreign.
			if (_sender._sessionID != mPack._sessionID) {
                Log.Message("Mcast Session ID " + _sender._sessionID + " recv sessionid " +
					mPack._sessionID + " don't match");
				return true;
			} 
			// Retransmissions of data this node originated are ignored.
			if (mPack.isRetransmission()) {
				if (_sender._id == mPack._origSender) {
					b = true;
				} else {
					b = handleRetransmission(mPack);
				}
			} else if (mPack.isPackUnavailable()) {
				//only ack master can receive pack unavailables
				if (_sender._id == mPack._origSender) {
					b = true;
				} else {
					b = _unicastEndPoint.handlePackUnavailable(mPack);
				}
			} else if (mPack.isProbe()) {
				b = handleProbe(mPack,packet);
			} else if (mPack.isSenderAd()) {
				b = handleSenderAd(mPack,packet);
			} else if (mPack.isMemberDead()) {
				b = handleMemberDead(mPack, packet);
			}
			else if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.PING)
			{
				b = handlePing(mPack,packet);
			}
			else if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.PING_REPLY)
			{
				b = handlePingReply(mPack,packet);
			}
			if (b)
				mPack = null;
			return b;
		}

		public bool handleData(CyviLixPacket mPack)
		{
			return handleRetransmission(mPack);
		}

		public bool handleProbe(CyviLixPacket mPack,DatagramPacket packet)
		{
			if (debug4) Log.Message("Handling Probe");

			//pass the event to the nextstate in the CyvilixEventManager
			if(!_cyvilixEventManager.handleEvent(Sender.GOT_PROBE))
				return true; //Do not process a repeated event in the middle of an action
            
			//register this reciever
			Receiver r = lookupReceiver(mPack);
			// The reply address comes from the datagram source, and the port from the probe
			// itself.
			r._unicastAddress = packet.getAddress();
			r._unicastPort = mPack._ackPort;

			if (_sender._masterPositionBitMap >= Sender.MAX_CHILDREN_BOOL) 
				return true; // Ignore: get this Receiver to get a new path
			if (_sender._treeLevel > MAX_LEVEL) 
				return true; //Too many hops away from the source-> Ignore this probe
			// A probe with an equal or smaller TTL replaces the stored one and re-evaluates paths.
			if (mPack._probeTTL <= r._ttl) {
				r._ttl = mPack._probeTTL;
				//update your private map;
				_newPathTimer.checkForNewPaths();
			}
			uint ackFlag = Sender.ACK_MASTER_OK;
			CyviLixPacket pNew = new CyviLixPacket(_sender.getID(),0,_sender._sessionID, 
				packet.getAddress(),mPack._ackPort); //Session ID being very important
			DatagramPacket probeReplyPacket;
			if (debug4) Log.Message("Sending probe reply to " + r._id +
				" mPack._probettl " + mPack._probeTTL + " flag "+ackFlag);
			probeReplyPacket = pNew.createProbeReply(mPack._probeTTL,_unicastEndPoint.getUnicastPort(),ackFlag,_sender._treeLevel,_sender._ackMasterID);
			//Send this out as a ucast packet back to the Receiver
			unicastSend(probeReplyPacket);

			//This makes sure that the byte[] buffer is holding its own data
			probeReplyPacket._data = null;
			probeReplyPacket = null;
			//so that the packet's data is not replaced by recvdPacket, while
			//the reply is been sent out
			return true;
		}

		public bool handleSenderAd(CyviLixPacket mPack,DatagramPacket packet)
		{
			if (debug4) Log.Message("Handling Sender Ad");

			//pass the event to the nextstate in the CyvilixEventManager
			if(!_cyvilixEventManager.handleEvent(Sender.GOT_BIND))
				return true; //Do not process a repeated event in the middle of an action

			CyviLixPacket pNew = new CyviLixPacket(_sender.getID(),0,_sender._sessionID,
				packet.getAddress(),mPack._ackPort); //Session ID being very important
			// Each sender-ad reply hands out the next receiver id by pre-incrementing
			// _receiverIDHigh.
			DatagramPacket senderAdReplyPacket;
				//	create the receiver reply
			senderAdReplyPacket = 
				pNew.createSenderAdReply(++_sender._receiverIDHigh,_unicastEndPoint._port);

			if (debug4) {
				Log.Message("Sending Sender Ad reply to: " + 
				packet.getAddress() + " port " + mPack._ackPort + " with id " + _sender._receiverIDHigh);
			}
			//Send this out as a ucast packet back to the Receiver
			unicastSend(senderAdReplyPacket);

			//This makes sure that the byte[] buffer is holding its own data
			senderAdReplyPacket._data = null;
			senderAdReplyPacket = null;
			//so that the packet's data is not replaced by recvdPacket, while
			//the reply is been sent out

			//Some one is bothering to connect to you. We better check our working
			//status. Else BAD things, will happen.
			_newPathTimer.checkForNewPaths();
			return true;
		}

		// This function is called when we receive a Session Announcement from the network
		// 1. The session announcement can come either sometime after the reception of a
		// session reset packet or directly from the session announcement. We need to 
		// detect and handle both these cases
		// 2. The session announcement can come from either a new rm server or the same
		// rm server after the old one dissapears. Hence we need to look in to data portion
		// of the packet to re-verify if the session is really expanded.
		// 3. We should also handle the case where we recieve multiple out of sequenced
		// session announcement packets.
		public bool handleSessionAnnouncement(CyviLixPacket mPack,DatagramPacket packet)
		{
			if (debug2) Log.Message("Handling SessionAnnouncement");
			// Same session: only the stored id and announcement time are refreshed.
			if (_sender._sessionID == mPack._sessionID) {
				Log.Message("Ignoring session announcement since sessionID and mPack's sessionID are the same. Mpack's sessionID. MPack SessionID" +
								mPack._sessionID + 
								" sender's session id " + _sender._sessionID +
								" last known ackmaster's id: " + _sender._ackMasterID +
								" mPack's sender id "+ mPack._senderID + 
								" mPack time : " + mPack._tSval +
								" last known time for SA " + _sender._maxKnownTime
								);
				_sender._sessionID = mPack._sessionID;
				_sender._maxKnownTime = mPack._tSval;
				return true;
			} else {
				// An announcement from a sender other than the known ack master is accepted
				// regardless of its time or id.
				if (mPack._senderID != _sender._ackMasterID) {
					//super set
					Log.Message("Accepting this since the server seems to have bounced. MPack SessionID " + 
								mPack._sessionID + 
								" sender's session id " + _sender._sessionID +
								" last known ackmaster's id: " + _sender._ackMasterID +
								" mPack's sender id "+ mPack._senderID + 
								" mPack time : " + mPack._tSval +
								" last known time for SA " + _sender._maxKnownTime
								);
				} else if (mPack._tSval > _sender._maxKnownTime && mPack._sessionID > _sender._sessionID) {
					//server not bounced and the time is very recent
					// mpack's sessionID is newer then the one now - expire the sesssion and move forward
					Log.Message("Accepting this since the server is not bounced and times are greater in mpack. MPack SessionID " + 
								mPack._sessionID + 
								" sender's session id " + _sender._sessionID +
								" last known ackmaster's id: " + _sender._ackMasterID +
								" mPack's sender id "+ mPack._senderID + 
								" mPack time : " + mPack._tSval +
								" last known time for SA " + _sender._maxKnownTime
								);
				} else {
					// out of sequenced session announcement . Ignore this
					Log.Message("Ignoring this since the server is not bounced and times are lower in mpack. Likely out of sequence data. MPack SessionID" + 
								mPack._sessionID + 
								" sender's session id " + _sender._sessionID +
								" last known ackmaster's id: " + _sender._ackMasterID +
								" mPack's sender id "+ mPack._senderID + 
								" mPack time : " + mPack._tSval +
								" last known time for SA " + _sender._maxKnownTime
								);
					// Keep the current session id and time, and return
					return true;
				}
				// The time is recorded before the host check, so it advances even if the host list
				// then excludes this node.
				_sender._maxKnownTime = mPack._tSval;
				if (debug2)
					Log.Message("session id" +_sender._sessionID + " mpack sess " + mPack._sessionID);

				if (mPack._data != null) {
					if (debug4)
						Log.Message("Checking for hosts");
					try {
						RemoteEndPoint rep = (RemoteEndPoint)com.cyvilix.common.CyvilixConstants.HostName;
						ASCIIEncoding encoding = new ASCIIEncoding();
						string s = encoding.GetString(mPack._data);
						string sep = "|";
						char[] sepChar = sep.ToCharArray();
						// Hosts are '|'-separated, the same separator addPreRegisteredListeners
						// uses to build _hostnames.
						string[] str = s.Split(sepChar,20000);
						bool meInSession = false;
						for(int i = 0; i < str.Length ; i++) {
							if (debug4)
								Log.Message("host: " + str[i]);
							// The explicit conversion may throw. That is handled by the catch
							// below, which issues a session reset.
							RemoteEndPoint rep2 = (RemoteEndPoint)str[i];
							if (rep == rep2) {
								if (debug4)
									Log.Message("I am in this session");
								meInSession = true;
							}
						}
						// There is a problem here, since there is no
						// startupListener, the Session Announcements
						// that happen between a Expiry of session and Entering
						// a session - a receiver may miss a packet
						// corresponding to a new session and may not be able to
						// join in that session
						if (!meInSession) {
							if (debug4)
								Log.Message("I am Not in this session");
							_cyvilixEventManager.handleEvent(Sender.GOT_SESSION_RESET);
							// Drop Everything
							_sender._sessionID = 0;
							// Get out. But once ticket arrives we should
							// be able to get in
							return true;
						}
					} catch(Exception e) {
						if (debug4)
							Log.Error("Cyvilix ErrorCode EP1306. Not joining this session",e);
						// We leave this session for now. Since host entry format
						// is not there.
						_cyvilixEventManager.handleEvent(Sender.GOT_SESSION_RESET);
					}
				} else {
					//This should never happen
					if (debug4)
						Log.Message("No hostlist.  Not joining this session");
					_cyvilixEventManager.handleEvent(Sender.GOT_SESSION_RESET);
					_sender._sessionID = 0;
					//This condition is good enough for us to get out
					return true;
				}
				//Its important to set the sessionID and also let the
				//Receiver map inside initialize itself
				//before we accept any other packets.

				Log.Message(" sender session id changed " + _sender._sessionID + " mpack session id " + mPack._sessionID);
				// The id is switched before GOT_SESSION_ANNOUNCEMENT is raised, so packets handled
				// afterwards match the new session.
				_sender._sessionID = mPack._sessionID;
			}//Match inside and outside session announcs

			Receiver r = lookupReceiver(mPack._senderID);
			if (r != null) {
				r._unicastPort = mPack._ackPort;
				r._unicastAddress = packet._address;
			}
			// Clamped to 1..128, so 0 becomes 1 and 200 becomes 128. MAX_LEVEL is static and is
			// shared by every endpoint.
			MAX_LEVEL = mPack._maxLevel;
			if (MAX_LEVEL == 0)
				MAX_LEVEL = 1;
			if (MAX_LEVEL > 128)
				MAX_LEVEL = 128;
			if (debug4)
				Log.Message("Handling SessionAnnouncement: starting over MPack's session " 
							+ mPack._sessionID);
			if (debug2) Log.Message("RMCHKP1: Session Announcement positive: State = " + _sender.dumpState());
			_cyvilixEventManager.handleEvent(Sender.GOT_SESSION_ANNOUNCEMENT);
			if (debug2) Log.Message("RMCHKP2: Session Announcement positive: State = " + _sender.dumpState());


			// The old queue becomes invalid once a new session starts,
			// so create a new queue and close the old one
			Log.Message("Changing queue " + _queue.GetHashCode());
			// The new queue exists before the old one is closed. The connection callback hands it
			// on, and readers holding the old queue switch through receive(MPQueue).
			MPQueue old = _queue;
			_queue = new MPQueue();
			old.closeWhenDone();
			Log.Message("Calling exec CB " + _queue.GetHashCode());
			execConnectionCB(_queue);
			return true; //Get Away. No other processing required.
		}

		public bool handleRetransmission(CyviLixPacket mPack)
		{
			// A remote packet flag can switch this process's debug5 logging on or off.
			if (mPack._secondLevelFlags == CyviLixPacket.LOGGING_ON)
				debug5 = true;
			else if (mPack._secondLevelFlags == CyviLixPacket.LOGGING_OFF)
				debug5 = false;
			// Both lookups create receiver entries as a side effect, even when the packet is then
			// dropped.
			Receiver r = lookupReceiver(mPack);
			Receiver origSender = lookupReceiver(mPack._origSender);
			if (_sender._state != Sender.DONE) //transitioning
				return true;
			if (_sender._ackMaster) //Ack Master does not receive mcast retrans
				return true; //ackMaster relies on mcast only original data
			if (debug5) Log.Message("Data1 from: " + r._id + " for " + 
								origSender._id + " self: " + _sender._id + "ticks " +
								CyviLixClock.ticks() + 
								"mPack seqno " + mPack.getSeqNo() + " data length " + mPack._dataLength);
			bool cacheUpdated = false;
			// Only a seqno beyond the current one goes into the cache. Anything older falls
			// through to the worker event path.
			if (origSender._seqNo < mPack.getSeqNo()) { //detect a gap
				try {
					cacheUpdated = origSender.updateCache(mPack);
				} catch (CyviLixRMException e) {
					sendDataAck(origSender,mPack._tSval,
						(mPack._flags & CyviLixPacket.ACK_FOR_ORIG_SENDER) == CyviLixPacket.ACK_FOR_ORIG_SENDER);// send ack
					throw e;
				}
				//Have not updated the cache.
				if (!cacheUpdated) 
				{
					// When the cache refuses the packet, _seqNo is stepped back by one before the
					// ack is sent.
					origSender._seqNo--;
					sendDataAck(origSender,mPack._tSval,
						(mPack._flags & CyviLixPacket.ACK_FOR_ORIG_SENDER) == CyviLixPacket.ACK_FOR_ORIG_SENDER);// send ack
					//Get Away. Don't mark it for deletion
					//That will confuse the walking algo downstream
					return true;
				}
			}
			handleWorkerEvent(mPack);
			// False tells the receive loop the buffer is still referenced.
			return false;
		}

		public void handleWorkerEvent(Object o)
		{
			CyviLixPacket mPack = (CyviLixPacket)o;
			Receiver origSender = lookupReceiver(mPack._origSender);
			// In-order data is delivered at once, together with any cached successors.
			uint i = origSender.updateSeqNo(mPack.getSeqNo());
			if (i == Receiver.GOT_NEXT)
				receivedNext(origSender,mPack);

			uint s = _sender.updateNewDRSeqNo(origSender,1,origSender._seqNo);
			if (s == Sender.UCAST_ACK || ((mPack._secondLevelFlags & CyviLixPacket.NEED_IMMEDIATE_ACK) == CyviLixPacket.NEED_IMMEDIATE_ACK) ) {
				sendDataAck(origSender,mPack._tSval,
							mPack.isAckForOrigSender());
				if (debug5) Log.Message("Sending data ack");
			} else {
				if (debug5) Log.Message("Not Sending data ack");
			}
			// The retransmission timer stays armed with the current RTO only while something past
			// the DR-stable seqno is outstanding.
			if (origSender._seqNo > origSender._drStableSeqNo) {
				origSender._retranTimer.checkRetran(_sender.getRto());
			} else {
				origSender._retranTimer.recall();
			}
		}

		/*Callled when we verify that some Receiver is really dead. Notified by
		* other Receivers
		*/
		public bool handleMemberDead(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (debug4) Log.Message("Handling Member Dead " + mPack._deadID + " Self : " + _sender._id);
			//ignore self
			if (_sender.getID() == mPack._deadID)
				return true;

			// This lookup never creates an entry, so an unknown dead id is a no-op.
			Receiver r = lookupDeadReceiver(mPack._deadID);
			if (r == null)
				return true;

			//Send a ack back
			//send only if this Receiver offered you a good bitmap
			if (r._positionBitMap != 0 && r._unicastPort != 0) {
				CyviLixPacket pack = new CyviLixPacket(_sender._id, 0, _sender._sessionID,
					r._unicastAddress, r._unicastPort);
				DatagramPacket deadAck = pack.createMemberDeadAck();
				unicastSend(deadAck);
			}
			
			//clear out the bitmaps before you remove this
			_sender._masterPositionBitMap &= ~r._positionBitMap;
			_sender._newPathPositionBitMap &= ~r._positionBitMap;
			_sender.updateMasterBitMaps();
			removeReceiver(mPack._deadID);
			// The parent's death is passed on as PARENT_DEAD. The ack master's death re-raises
			// INIT from the DONE state and then forgets the ack master id.
			if (_sender._parentID == mPack._deadID && _sender._parentID != 0)
				_cyvilixEventManager.handleEvent(Sender.PARENT_DEAD);
			else if (_sender._ackMasterID == mPack._deadID && _sender._parentID != 0) {
				if (_sender._state == Sender.DONE)
					_cyvilixEventManager.handleEvent(Sender.INIT);
				_sender._ackMasterID = 0;
			}
			return true;
		}

		/**
		 *  Blocked read.
		 *  As of now quits when the socket is closed.
		 */
		public DatagramPacket receive()
		{
			return receive(_queue);
		}

		/**
		 * This behaves a little differently form DatagramSocket.
		 * This is neeede for XMLRM but its essential that the Queue
		 * is passd to the XMLRM since XmlRM can swap queues in mid
		 * run
		 */
		public DatagramPacket receive(MPQueue queue)
		{
			DatagramPacket pack = null;
			try {
				// The fatal state is checked again after remove, because throwException closes the
				// queue to wake blocked readers.
				if (_exceptionState == EXCEPTION_FATAL)
					throw _fatalException;
                
				pack = (DatagramPacket)queue.remove();
				if (_exceptionState == EXCEPTION_FATAL)
					throw _fatalException;
			} catch (CyviLixRMException ce) {
				//Change this and reflect it in the API acordingly if needed
				if (_exceptionState == EXCEPTION_NORMAL)
					throw new CyviLixRMException("XtremeCast Socket Closed. cyviLix ErrorCode: EP1010" );
				else if(_exceptionState == EXCEPTION_NO_ROUTE)
					throw new CyviLixRMException("Host unreachable. cyviLix ErrorCode: 1011");
				else if (_exceptionState == EXCEPTION_FATAL) 
					throw _fatalException;
			}
			// Null is returned when the queue throws while the state is neither normal, no-route
			// nor fatal.
			return pack;
		}

		/*!
		 * This function is called only when we have received the end
		 * of a buffer. We will then look for all the Data packets
		 * starting from the current seqno until the latest pack
		 * ending in a "Fin" flag. If buffer is not useable as a whole
		 *  then throw it without a moreCrackle.
		 */
		public void receivedNext(Receiver receiver, CyviLixPacket mPack)
		{
			lock(receiver._window) {//Acg thread will be managing this
				uint index = receiver._seqNo;
				CyviLixPacket p = mPack;
				// Each pass delivers one in-order packet, then looks up the next seqno in the
				// receiver's cache. Any early return below leaves _seqNo and _bitMap as they were.
				while(p != null) {
					if (p._packNoEnd) {
						if (debug5) Log.Message("Pack No End: leng" + p._dataLength
							+ "Pack final" + receiver._finalLength +
							"for receiver: " + receiver.getID());
						// The payload sits MTU_MDL_DIFF (20) bytes into _finalData. A 1000-byte
						// fragment therefore needs a buffer of at least 1020 bytes. The long cast
						// keeps the sum from wrapping.
						if (p._finalData == null || (long)MTU_MDL_DIFF + p._dataLength > p._finalData.Length) {
							//Faulty packet
							if (debug2) Log.Message("Ignoring this pack. CyviLixErrorCode: EPRN1");
							return; //dont crash/throw exceptions - Just ignore this packet
						}
						// Fragments flagged "more to come" are only parked in _dataList.
						// _finalLength keeps the running total for the closing fragment.
						receiver._finalLength += p._dataLength;
						//Create a new byte and copy all prev buffers into it.
						//then put that on your "queue"
						byte[] finalData = new byte[p._dataLength];
						Array.Copy(p._finalData,MTU_MDL_DIFF,finalData,0,p._dataLength);
						DatagramPacket finalPacket = new DatagramPacket(finalData,p._dataLength);
						try {
							receiver._dataList.add(finalPacket);
						} catch (Exception e) {
							Log.Error("Cyvilix ErrorCode 1783: " + receiver, e);
						}
					} else if (p._nagle) {
						// In the nagle case, we dont want to copy the memory 
						// duplicate and store it in the Queue.But store a 
						//pointer arount the byte[] that was allocated in
						//CyviLixPackets and also return the DataPacket
						//i is where real data start's in the Nagle Packet data section
						if (debug) Log.Message("Nagle Pack " + p._dataLength +
							"Pack NumNagles: " + p._naglePackets);
						// Nagle layout from _offset: _naglePackets ushort sizes of 2 bytes each,
						// then the payloads back to back. With offset 20 and 3 payloads, the sizes
						// are at 20, 22 and 24, and data starts at 26.
						uint i = p._offset + 2 * p._naglePackets;
						for (uint j = 0; j < p._naglePackets; j++) {
							// The j-th size field needs bytes offset+2j and offset+2j+1 inside the
							// buffer.
							if (p._finalData == null || (long)p._offset + 2L * j + 2 > p._finalData.Length) {
								//Faulty packet
                                if (debug5) Log.Message("Ignorein this pack");
								return; //dont crash/throw exceptions - Just ignore this packet
							}
							ushort size = CyviLixPacket.extractUshort(p._finalData,2 * j + p._offset);
							byte[] b = new byte[size];
							// An overrun returns at once. Sub-packets already copied in earlier
							// passes stay queued.
							if ((long)i + size > p._finalData.Length) {
								//Faulty packet
                                if (debug5) Log.Message("Ignorein this pack");
								return; //dont crash/throw exceptions - Just ignore this packet
							}
							Array.Copy(p._finalData,i,b,0,size);
							//Start on next packet
							i += size; 
							DatagramPacket naggledP = new DatagramPacket(b,size);
							// Nagled payloads go straight to the endpoint queue and never touch
							// _dataList or _finalLength.
							_queue.add (naggledP);
						}
					} else {
						// This is a closing fragment. With nothing parked it is a whole message on
						// its own and is queued as is.
						if (receiver._dataList == null || receiver._dataList.isEmpty()) {
							// This is the first packet
							if (p._finalData == null || (long)p._dataLength + MTU_MDL_DIFF > p._finalData.Length) {
								//Faulty packet
                                if (debug2) Log.Message("Ignoring this pack. CyviLixErrorCode: EPRN1");
								return; //dont crash/throw exceptions - Just ignore this packet
							}
							receiver._finalData = new byte[p._dataLength];
							Array.Copy(p._finalData,MTU_MDL_DIFF,receiver._finalData,0,p._dataLength);
							DatagramPacket packet = new DatagramPacket(receiver._finalData,p._dataLength);
							//Add it to the Endpoints queue
							_queue.add(packet);
						} else { 
							// This is not the first packet - so might have 
							// to crackle packets
							if (p._finalData == null || (long)p._dataLength + MTU_MDL_DIFF > p._finalData.Length) {
								//Faulty packet
                                if (debug2) Log.Message("Ignoring this pack. CyviLixErrorCode: EPRN1");
								return; //dont crash/throw exceptions - Just ignore this packet
							}
							// Worked example: 150000 bytes arrive as 64980 + 64980 (both flagged
							// more) + 20040. _finalLength reaches 150000 here, before the rebuild.
							receiver._finalLength += p._dataLength; //Update the final size
							byte[] finalData = new byte[p._dataLength];
							Array.Copy(p._finalData,MTU_MDL_DIFF,finalData,0,p._dataLength);
							DatagramPacket finalPacket = new DatagramPacket(finalData,p._dataLength);
							receiver._dataList.add(finalPacket); //Put this in so that it starts Crackling
							// The rebuild buffer is sized from the running total. The parked
							// fragments are then drained into it in arrival order.
							receiver._finalData = new byte[receiver._finalLength];
							uint pos = 0;
							while(receiver._dataList != null && !receiver._dataList.isEmpty()) {
								try {
									DatagramPacket packet = (DatagramPacket)receiver._dataList.remove();
									if (packet._data == null) {
										//Faulty packet
                                        if (debug6) Log.Message("Ignoring a null packet. CyviLixErrorCode: EPRN2");
										return; //dont crash/throw exceptions
									}
									Array.Copy(packet._data,0,receiver._finalData,pos,packet._length);
									packet._data = null; // Help gc
									pos += packet._length;
                                    if (debug) Log.Message("Adding to Endpouintqueue. data: " + receiver._finalLength);
								} catch (Exception e) {
                                    if(debug6)Log.Message(e.ToString());
								}
							}//End while Loop
							//Finally add this one to the queue
							DatagramPacket pack = new DatagramPacket(receiver._finalData,receiver._finalLength);
							_queue.add(pack);
							// Reset so that the next message starts its total from zero.
							receiver._finalLength = 0;
						}//End else of !receiver._datalist.isEmpty()
					} //End else of !mPack._packNoEnd
					index++; 
					p = receiver.getPack(index);                 
                } //End looking at submits
				// A move of 32 or more leaves no bit (C# would wrap the shift count).
				uint moved = index-1 - receiver._seqNo;
				receiver._bitMap = moved < 32 ? receiver._bitMap >> (int)moved : 0;
				receiver._seqNo = index - 1;
			} //End lock   
		}

		/* To be called by the receiver thread only
		* This func is an acknowledd to the sender
		* @param origSender Send an ack for this sender
		*/
		public void sendDataAck(Receiver origSender,uint tSval,bool isAckForOrigSender)
		{
			ushort from = origSender.getID();
			if (debug5) Log.Message("Sending DataAck, " + CyviLixClock.ticks() + 
					"From " + _sender._id + " to " + origSender._seqNo + " DRST: " + origSender._drStableSeqNo);
			
			// Directly ack parent ignoring all ucast-masters			
			if (_sender._parentID == 0) {
				// With no parent, the ack goes straight to the originating sender and is skipped
				// while its unicast port is 0.
				if (origSender._unicastPort == 0) {
					if (debug6)
						Log.Message("OrigSender's ucast address/port is null " + origSender.getID());
					return;
				}

				//Normal packet to be sent to the earlier port otained from the nw
				CyviLixPacket pnew= new CyviLixPacket (_sender.getID(),0, //seqno
					//Not used
					_sender._sessionID, //sessionID
					origSender._unicastAddress,origSender._unicastPort); //address port

				if (debug5) Log.Message("Sending DataAck from: " + 
					_sender._id + "to : " + origSender._unicastAddress.ToString()
					+ " port " + origSender._unicastPort);
				// The final flag is true only when the acked sender is also this node's parent.
				DatagramPacket dataAck = pnew.createDataAck(
					from,
					origSender._seqNo,
					origSender._drStableSeqNo,
					origSender._bitMap,
					//ip Portion
					tSval,
					from == _sender._parentID//from
				);
				origSender._dataAckTimer.sendDataAck(dataAck);
				return;
			}
			// Ack the parent first to the Ucast-master(parent)
			if (origSender._directToSender) {
				// A direct-to-sender receiver is acked at its own address with the flag cleared.
				if (debug5) Log.Message("Sending DataAck from: " + 
					_sender._id + " to : " + origSender._unicastAddress.ToString()
					+ " port " + origSender._unicastPort);
				CyviLixPacket pnew= new CyviLixPacket (_sender.getID(),0, //seqno
					//Not used
					_sender._sessionID, //sessionID
					origSender._unicastAddress,origSender._unicastPort); //address port
				DatagramPacket dataAck = pnew.createDataAck(
					from,
					origSender._seqNo,
					origSender._drStableSeqNo,
					origSender._bitMap,
					//ip Portion
					tSval,
					false
				);
				origSender._dataAckTimer.sendDataAck(dataAck);
			} else {
				// Otherwise the ack goes to the parent, carrying the caller's flag.
				if (debug5) Log.Message("Sending DataAck from: " + 
					_sender._id + " to : " + _sender._parent.ToString()
					+ " port " + _sender._parentPort);
				CyviLixPacket pnew= new CyviLixPacket (_sender.getID(),0, //seqno
					//Not used
					_sender._sessionID, //sessionID
					_sender._parent,_sender._parentPort); //address port
				DatagramPacket dataAck = pnew.createDataAck(
					from,
					origSender._seqNo,
					origSender._drStableSeqNo,
					origSender._bitMap,
					//ip Portion
					tSval,
					isAckForOrigSender
				);
				//To set the rto for successive recal
				origSender._dataAckTimer.sendDataAck(dataAck);
			}
		}

		public void sendPing()
		{
			CyviLixPacket pnew = new CyviLixPacket(_sender.getID(),0, //seqno
					//Not used
					_sender._sessionID, //sessionID
					_address,_port); //address port
			DatagramPacket packet = pnew.createPing();
			send(packet);
		}

		//pack = tosend
		//packet = received from
		public bool handlePing(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (debug4) Log.Message("Handling Ping " + 
				mPack._deadID + " Self : " + _sender._id);
			CyviLixPacket pnew = new CyviLixPacket(_sender.getID(),0, //seqno
					//Not used
					_sender._sessionID, //sessionID
					_address,_port); //address port
			DatagramPacket pack = pnew.createPingReply();
			send(pack);
			return true;
		}

		public bool handlePingReply(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (debug4) Log.Message("Handling Ping Reply " + 
				mPack._deadID + " Self : " + _sender._id);
			CyviLixPacket pnew = new CyviLixPacket(_sender.getID(),0, //seqno
					//Not used
					_sender._sessionID, //sessionID
					_address,_port); //address port
			if (_pingReplyListener != null)
				_pingReplyListener.onPingReply(packet.getAddress());
			return true;
		}

		public void addReceiver(Receiver receiver)
		{ 
			if (debug2) Log.Message("Adding receiver: " + receiver._id);
			lock(_receiverList.SyncRoot) {
				_receiverList.Add(receiver.getID(),receiver);
			}
		}

		public void removeReceiver(ushort id)
		{ 
			if (debug4) Log.Message("Removing receiver: " + id);
			lock(_receiverList.SyncRoot) {
				_receiverList.Remove(id);
			}
		}

		public void clearReceiverList()
		{ 
			if (debug2) Log.Message("Clearing ReceiverList");
			if (debug2 && _receiverList == null)
				Log.Message("ReceiverList is null in endpoint");
			if (debug2 && _receiverList != null) 
				Log.Message("Count in receiverlist: " + _receiverList.Count);
			lock(_receiverList.SyncRoot) {
				foreach(Object o in _receiverList.Values)
				{
					Receiver rcv = null;
					if (o is Receiver)
						rcv = (Receiver)o;
					if (rcv == null)
						continue;
					// Recall all timers
					rcv._retranTimer.recall();
					rcv._dataAckTimer.recall();
				}
				// The timers are recalled first, so none fires on a receiver that is no longer
				// listed.
				_receiverList.Clear();
			}
		}

		public Receiver lookupReceiver(CyviLixPacket mPack)
		{
			Receiver r;
			lock(_receiverList.SyncRoot) {
				// The lookup and the add happen under one SyncRoot lock, so two threads cannot
				// both add the same id. Monitor locks are re-entrant, so the nested lock in
				// addReceiver is fine.
				r = (Receiver)_receiverList[mPack.getSenderID()];
				if (r == null) {
					r = new Receiver(
						mPack.getSenderID(),
						//Sequence number is incremented before the cache is updated
						mPack.getSeqNo(),
						this,
						_sender,
						2048);
					addReceiver(r);
					// Only entries created from a packet refresh the master bitmaps. The id-based
					// overload starts the seqno at 0 and skips this.
					_sender.updateMasterBitMaps();
				}
				return r;
			}
		}
		public Receiver lookupReceiver(ushort id)
		{
			Receiver r;
			lock(_receiverList.SyncRoot) {
				r = (Receiver)_receiverList[id];
				if (r == null) {
					r = new Receiver(
						id,
						0, //Sequence number is incremented before the cache is updated
						this,
						_sender,
						2048);
					addReceiver(r);
				}
				return r;
			}
		}

		//Useful for uptade map when we should not create a new receiver object;
		//Useful mainly for dead messages
		public Receiver lookupDeadReceiver(ushort id)
		{
			lock(_receiverList.SyncRoot) {
				return (Receiver)_receiverList[id];
			}
		}

		/* Make sure the _hostnames format is correct
		 */
		public void addPreRegisteredListeners(string[] hostnames)
		{
			// A null list clears only _preRegisteredList. The reply list and _hostnames keep their
			// previous values.
			if(hostnames == null)
				_preRegisteredList = null;
			else {
				_preRegisteredList = null;
				_preRegisteredReplyList = null;
				_preRegisteredList = Hashtable.Synchronized(new Hashtable());
                _preRegisteredReplyList = Hashtable.Synchronized(new Hashtable());
                string hostList = "";
				lock(_preRegisteredList.SyncRoot) {
					for(int i = 0; i < hostnames.Length; i++) {
						try {
							// An entry that fails conversion or is a duplicate is logged and
							// skipped. The remaining hosts still count.
							RemoteEndPoint listener = (RemoteEndPoint)hostnames[i];
							string s = ((RemoteEndPoint)hostnames[i]).HostEntryName;
							hostList += s;
							if (i != (hostnames.Length - 1))
								hostList += "|";
							_preRegisteredList.Add(listener,listener);
						} catch (Exception e) {
							Log.Error("Cyvilix ErrorCode RMEP1369",e);
						}
					}
					ASCIIEncoding encoding = new ASCIIEncoding();
					_hostnames = encoding.GetBytes(hostList);
				}
				// This throws only when no entry succeeded.
				if (_preRegisteredList.Count == 0)
					throw new CyvilixException("Cyvilix ErrorCode RMEP1368: Invalid hosts specified in the receiver list for multicast initialization");
			}
		}

		/// <summary>
		/// Called by subsystem when it wishes to throw an exception on the diff threads.
		/// </summary>
		/// <param name="level">valid levels are Fatal/Info or NonFatal</param>
		/// <param name="e">CyviLixRMexception type</param>
		public void throwException(uint level, CyviLixRMException e)
		{
            Log.Message("Throw Exception called on Multicast EndPoint: " + Environment.StackTrace);
			if (level == FATAL) { //Shut down at will here
                if (debug6) Log.Message("Fatal Exception: " + e);
				Receiver sender = lookupReceiver(_sender._id);
				// The exception and state are set before any waiter is woken, so woken threads
				// find them.
				_fatalException = e;
				_exceptionState = EXCEPTION_FATAL;
				// Wakes a sender blocked on a full window in send().
				lock(sender._window) {
					Monitor.Pulse(sender._window);
				}
                //Threads stuck in the queue's remove.
                _queue.close();
                
				//Some threads may be waiting on the mCast buffer
				lock(_bufferDepleted) {
					Monitor.Pulse(_bufferDepleted);
				}
				// stop() called from the endpoint thread does not wait. It only closes the socket.
				stop(); //Shutdown all threads - Clean up
				// Note: we dont catch ANY exception here. This func is supposed to be
				// non blocking anyway.
			}
		}

		public void finish()
		{
			_finished = true;
			// The node announces its own death, with a delay of 0, before the sockets close.
			MemberDeadTimer death = new MemberDeadTimer(_sender,this,_sender._id);
			death.scheduleMemberDead(0);
			// This waits only while the node has a parent and an ack master other than itself. It
			// polls once a second and stops once the timer's retry count reaches 10.
			while (_sender._parentID != 0 && 
				_sender._ackMasterID != 0 && _sender._ackMasterID != _sender._id
				&& death._numRetries < 10) {
				try {
					Thread.Sleep(1000);
				} catch (Exception e) {
					if (debug6) Log.Message(e.ToString());
				}
			}

			//Try blah if sockets not closed right now.
			try {
				if (_sockOut != null)
					_sockOut.close();
				if (_sockIn != null) {
                    _sockIn.leaveGroup(_address);
					_sockIn.close();
				}
			} catch(Exception) {
			}
			//Release all timers
			death.recall();
			lookupReceiver(_sender._id)._retranTimer.recall();
			EventManager.shared().recallAll();
			_unicastEndPoint.stop();
			EventManager.shared().stopEventManager();
			lock(_finishComplete) {
				//Let the stopper know that we are out of here
				while(_finishCompleteWait)
				{
					// A pulse with no waiter is lost. The pulse is therefore repeated every 20 ms
					// until the stopper has woken and cleared the flag.
					Monitor.Pulse(_finishComplete);
					Monitor.Wait(_finishComplete,20);
				}
			}
		}

		public void setPingReplyListener(PingReplyListener p)
		{
			_pingReplyListener = p;
		}

	}
}
