/*
 * Drives retransmission and window-limited sending of one tracked Receiver's packet stream on
 * behalf of the local Sender, using a shared EventManager timer whose handle is kept in _recaller.
 * When the timer fires, handleTimerEvent runs handleReceiverTimer, which treats the timeout as a
 * loss: it drops back to slow start, resends the first unacknowledged packet and re-arms with a
 * backoff while adding up the time spent waiting. Once that wait reaches the member's dead
 * timeout, handleOrigSenderMemberDead takes members offline, runs the offline callback and may
 * close the session. handleReceiverEvent and handleReceiverEvent1 send up to three packets inside
 * the congestion window. Errors are raised as FATAL on the endpoint and the timer is recalled,
 * which also wakes threads waiting on _bufferDepleted.
 */
namespace com.cyvilix.reliable
{

	/// <summary>
	/// A RetranTimer is an EventHandler that looks at the sender state when the timer expires.
	/// If the sender's state is not DONE, nothing is done. Otherwise it resends the
	/// earliest unacked packet of the receiver. Members that do not acknowledge within
	/// their dead timeout are taken offline.
	/// </summary>
	public class RetranTimer : EventHandler, WorkerHandler
	{

		/// <summary>
		/// The receiver whose stream this timer serves; checkRetran and advanceRetran pass it as
		/// the timer data, so handleTimerEvent gets it back.
		/// </summary>
		public Receiver _entity;
		/// <summary>
		/// Handle of the currently scheduled timer as returned by EventManager, null when nothing
		/// is scheduled; each schedule or recall call replaces it with the returned value.
		/// </summary>
		public System.Object _recaller;
		public EndPoint _endPoint;
		public Sender _sender;
		public uint _expoRto=0; //The retransmit timeout value for Exponential rtx timeout.

		/// <summary>
		/// Recomputed in handleReceiverTimer as dead timeout divided by RTO, with a floor of 5;
		/// e.g. timeout 3000 and RTO 400 give 7.
		/// </summary>
		public uint MAX_RETRIES=250;   


		/// <summary>
		/// The constructor to be used if Retran Timer is sending receiver specific packets
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="entity"></param>
		public RetranTimer(Sender sender, Receiver entity, EndPoint endPoint)
		{
			_sender = sender;
			_entity = entity;
			_endPoint = endPoint;
			_recaller = null;
		}

		public void handleTimerEvent(System.Object data, long time)
		{
			if (EndPoint.debug)com.cyvilix.common.Log.Message("RetranTimer: handling timer event");

			try
			{
				if (EndPoint.debug1) 
				{
					com.cyvilix.common.Log.Message(" RTO Timing out: Last ack "+_sender._time+ " RTO: "+_sender.getRto()+_recaller);
				}
				
				// The data is the receiver handed over by checkRetran or advanceRetran, which is
				// always _entity.
				handleReceiverTimer((Receiver)data);
			}
			catch (CyviLixRMException ex)
			{
				// A CyviLixRMException is raised unchanged; any other exception is wrapped with
				// code RT1001 below. Both paths recall the timer so it stops firing after the
				// failure.
				_endPoint.throwException(EndPoint.FATAL, ex);
				recall();
			}
			catch (System.Exception ex)
			{
				CyviLixRMException mpex = new CyviLixRMException("Exception while retransmitting. cyviLix ErrorCode: RT1001" + ex.ToString());
				_endPoint.throwException(EndPoint.FATAL, mpex);
				if (EndPoint.debug5)com.cyvilix.common.Log.Message("Recalling Retran Timer");
				recall();
			}
		}


		public void handleReceiverTimer(Receiver origSender)
		{
			// Outside DONE the method returns without re-arming, so no further timer event comes
			// from this path.
			if ( _sender._state != Sender.DONE )
			{
				com.cyvilix.common.Log.Message("Sender's state is invalid for sending data");
				return;
			}

			CyviLixPacket pack;
			DatagramPacket retransPacket;

			// Sequence and congestion state are changed under _drSync, the lock that the other
			// sending paths in this class also hold.
			lock (_sender._drSync)
			{
				// A timeout counts as a loss: sending rewinds to the last stable sequence number,
				// so the next packet sent is the first unacknowledged one, and the window restarts
				// at 1 in slow start.
				origSender._sendHigh = origSender.snd_max;
				_sender._dupAcks = 0;
				origSender._retranHigh = 0;

				origSender._lastSentSeqNo=origSender._drStableSeqNo;
				_sender._cwnd = 1;
				_sender._ssThresh = 0x40000000;
				_sender._congestionState = Sender.SLOW_START;

				if (EndPoint.debug5) com.cyvilix.common.Log.Message("Retrantimerevent Congestion state: "+_sender._congestionState);
				if (EndPoint.debug4) com.cyvilix.common.Log.Message("DRStable "+origSender._drStableSeqNo+" origSender.seqno "+origSender._seqNo);
				// Everything is acknowledged; for our own stream Nagle is scheduled at once, and
				// recall wakes any waiter on _bufferDepleted.
				if ( origSender._drStableSeqNo >= origSender._seqNo )
				{
					if ( origSender._id == _sender._id ) _endPoint._nagleTimer.scheduleNagle(_sender, 0); 
					recall();
					return;
				}

				// If that packet is not buffered, retry after one RTO.
				pack = origSender.getPack(origSender._lastSentSeqNo+1);
				if ( pack == null )
				{
					advanceRetran(_sender.getRto());
					return;
				}

				com.cyvilix.common.Log.Message("MPack's sessionID "+ pack._sessionID+" current sessionID "+_sender._sessionID);

				com.cyvilix.common.Log.Message("Sending Data3, "+CyviLixClock.ticks()+" Sequence # " + pack.getSeqNo()+ " OrigSender "+_entity._id+" data length "+ pack._dataLength); 

				if(EndPoint.debug5)
				{
					if(_sender._id==origSender._id)
						com.cyvilix.common.Log.Message("Sending Data3, "+CyviLixClock.ticks()+" Sequence # " + pack.getSeqNo()+ " OrigSender "+_entity._id+" data length "+ pack._dataLength); 
					else
						com.cyvilix.common.Log.Message("Sending Data2, "+CyviLixClock.ticks()+" "+pack.getSeqNo()+" OrigSender "+_entity._id); 

				}

				if (EndPoint.debug)com.cyvilix.common.Log.Message("Sending Data3,"+CyviLixClock.ticks()+","+_sender._cwnd+ ","+ 
					origSender._lastSentSeqNo+","+pack._seqNo);

				
				pack._address = _endPoint._address;
				pack._port = _endPoint._port;
				pack._senderID = _sender._id;

				// When relaying another sender's packet, the lowest bit of _drNextBitMap is set
				// and the packet is flagged so the ack goes to the original sender.
				if ( origSender._id != _sender._id )
				{
					origSender._drNextBitMap |= 1;
					pack._flags |= CyviLixPacket.ACK_FOR_ORIG_SENDER;
				}

			
				retransPacket = pack.createRetran(true);
				// Our own packets go out with the endpoint's MAX_TTL, relayed ones with _drTTL.
				senderSend ( retransPacket, (_sender._id == origSender._id) ? _endPoint.MAX_TTL : _sender._drTTL );
				origSender._lastSentSeqNo++;
				
				if ( origSender._lastSentSeqNo > origSender.snd_max )
					origSender.snd_max = origSender._lastSentSeqNo;

				// Counts timer-driven resends; it is reset to 0 after members are taken offline.
				origSender._deadCounter++;
				if (EndPoint.debug5) com.cyvilix.common.Log.Message("Dead BitMap: "+ origSender._deadBitMap+ " last sent seqno "+origSender._lastSentSeqNo+" dead seqno "+origSender._deadSeqNo);
				// Same sequence number resent again on the second retry: the wait and dead bitmap
				// reset, MAX_RETRIES is recomputed, and the dead timeout is raised to at least 10
				// RTO. E.g. RTO 300 and timeout 2000 give MAX_RETRIES 6 and a timeout of 3000.
				if (origSender._deadSeqNo == origSender._lastSentSeqNo &&
					origSender._deadCounter == 2)
				{
					origSender._deadWaitTime=0;
					origSender._deadBitMap=0;
					MAX_RETRIES=origSender._deadTimeOut/_sender.getRto();
					origSender._deadTimeOut= (origSender._deadTimeOut < 10*_sender.getRto()) ? 10*_sender.getRto():origSender._deadTimeOut;
					if (MAX_RETRIES < 5)
						MAX_RETRIES = 5;
					if (EndPoint.debug5 ) com.cyvilix.common.Log.Message("Dead BitMap1: "+origSender._deadBitMap);
				}
				origSender._deadSeqNo=origSender._lastSentSeqNo;
			 
				if (EndPoint.debug5) com.cyvilix.common.Log.Message(" Dead counter "+origSender._deadCounter);

				
				com.cyvilix.common.Log.Message("Dead waittime "+origSender._deadWaitTime+" Dead counter "+ origSender._deadCounter+" origsender._deadtimeout "+origSender._deadTimeOut);

				// Receivers whose bit is in the master bitmap but not in the dead bitmap, their
				// own position bit or bit 1 are taken offline.
				if (origSender._deadWaitTime >= origSender._deadTimeOut)
				{
					if(EndPoint.debug5)
						com.cyvilix.common.Log.Message("Waited for "+origSender._deadWaitTime+" without ack . taking member offline");
					if (EndPoint.debug || EndPoint.debug5)
					{
						com.cyvilix.common.Log.Message("Somebody dead2: for "+origSender.getID()+" DeadBitmap"+origSender._deadBitMap);
					}
					handleOrigSenderMemberDead(origSender._masterPositionBitMap, origSender._deadBitMap | origSender._positionBitMap|1);
					
					
					origSender._deadCounter=0;
					// An ack master with no receiver bits beyond bit 1 returns here without
					// re-arming the timer.
					if (_sender._ackMaster && _sender._masterPositionBitMap <=1)
						return;
				}

				// The first resend after a reset starts the wait count from zero.
				if (origSender._deadCounter==1)
					origSender._deadWaitTime = 0;
				

				// Backoff is RTO times the counter, capped at 7 steps, clipped so the total wait
				// does not pass the dead timeout. E.g. RTO 200, counter 3, wait 1000, timeout
				// 1400: 600 is clipped to 400, and the wait then reaches 1400, so the next expiry
				// takes members offline.
				uint backoffSteps = ((origSender._deadCounter > 7) ? 7 : origSender._deadCounter);

				uint sendTimer = _sender.getRto()*backoffSteps;

				sendTimer = (origSender._deadWaitTime+sendTimer>origSender._deadTimeOut)? 
					origSender._deadTimeOut-origSender._deadWaitTime: sendTimer;

				// Also covers a counter of 0 (timer 0) and the unsigned wrap when the wait already
				// exceeds the timeout; both fall back to one RTO.
				if ((sendTimer < _sender.getRto())||sendTimer > origSender._deadTimeOut)
				{
					sendTimer=_sender.getRto();
				}

				if (EndPoint.debug4) 
					com.cyvilix.common.Log.Message("Waiting for "+sendTimer+" deadwaittime "+origSender._deadWaitTime+" Dead counter "+ origSender._deadCounter+ " rto = "+_sender._rto);

				// advanceRetran caps the delay at 60 s.
				advanceRetran(sendTimer);

				origSender._deadWaitTime+=sendTimer;

				_expoRto = _sender.getRto();
				
			}
		}	


		/// <summary>
		/// Resends only the first unacknowledged packet, leaving _lastSentSeqNo, snd_max and the
		/// window unchanged.
		/// </summary>
		public void rexmit(Receiver origSender)
		{
			CyviLixPacket pack = origSender.getPack(origSender._drStableSeqNo+1);
			if ( pack == null ) {
				checkRetran(_sender.getRto());
				return;
			}

			pack._address = _endPoint._address;
			pack._port = _endPoint._port;
			pack._senderID = _sender._id;

			if ( origSender._id != _sender._id )
			{
				origSender._drNextBitMap |= 1;
				pack._flags |= CyviLixPacket.ACK_FOR_ORIG_SENDER;
			}

			DatagramPacket retransPacket = pack.createRetran();
			senderSend ( retransPacket, (_sender._id == origSender._id) ? _endPoint.MAX_TTL : _sender._drTTL );
		}

		/// <summary>
		/// Sends at most three packets while the outstanding count (_lastSentSeqNo minus
		/// _drStableSeqNo) is below cwnd. E.g. stable 10, last sent 12, cwnd 4: packets 13 and 14
		/// go, then 14-10=4 stops the loop.
		/// </summary>
		public void handleReceiverEvent(Receiver origSender)
		{

			// Outside DONE nothing is sent; the timer is only kept armed.
			if ( _sender._state != Sender.DONE )
			{
				checkRetran(_sender.getRto());
				return;
			}

			CyviLixPacket pack;
			DatagramPacket retransPacket;
			lock (_sender._drSync)
			{
				if (EndPoint.debug5) com.cyvilix.common.Log.Message("Retrantimerevent Congestion state: "+_sender._congestionState);
				pack=null;
				if (EndPoint.debug5)
				{
					com.cyvilix.common.Log.Message("max : "+origSender.snd_max);
					com.cyvilix.common.Log.Message("dr : "+origSender._drStableSeqNo);
					com.cyvilix.common.Log.Message("cwnd : "+_sender._cwnd);
					com.cyvilix.common.Log.Message("forcesend : "+origSender._forceSend);
					
				}

				for (int i = 0; i < 3 &&
					origSender._lastSentSeqNo-origSender._drStableSeqNo<_sender._cwnd; i++)
				{
					pack = origSender.getPack(origSender._lastSentSeqNo+1);
					if ( pack == null ) {
						checkRetran(_sender.getRto());
						return;
					}

					if(_sender._id==origSender._id)
					{
						if (EndPoint.debug5) com.cyvilix.common.Log.Message("Sending Data1  "+pack.getSeqNo());
					}
					else
					{
						if (EndPoint.debug5) com.cyvilix.common.Log.Message("Sending Data2, "+pack.getSeqNo()); 
					}

					if (EndPoint.debug1)com.cyvilix.common.Log.Message("Sending Data1,,"+origSender._drStableSeqNo+","+_sender._cwnd+ ","+ pack.getSeqNo() + ","+origSender._lastSentSeqNo);

					pack._address = _endPoint._address;
					pack._port = _endPoint._port;
					pack._senderID = _sender._id;

					if ( origSender._id != _sender._id )
					{
						origSender._drNextBitMap |= 1;
						pack._flags |= CyviLixPacket.ACK_FOR_ORIG_SENDER;
					}

					
					retransPacket = pack.createRetran();
					senderSend ( retransPacket, (_sender._id == origSender._id) ? _endPoint.MAX_TTL : _sender._drTTL );
					origSender._lastSentSeqNo++;

					if ( origSender._lastSentSeqNo > origSender.snd_max )
						origSender.snd_max = origSender._lastSentSeqNo;
					// A forced send lets one packet out and is then cleared.
					if(origSender._forceSend)
					{
						origSender._forceSend=false;
						break;
					}
				}
			}

			// While packets remain unacknowledged the retransmission timer stays armed.
			if ( origSender._drStableSeqNo != origSender._seqNo )
				checkRetran(_sender.getRto());

			return;
		}	

		public void handleReceiverEvent1(Receiver origSender)
		{

			if ( _sender._state != Sender.DONE )
			{
				checkRetran(_sender.getRto());
				return;
			}

			CyviLixPacket pack;
			DatagramPacket retransPacket;
			lock (_sender._drSync)
			{
				if (EndPoint.debug5) com.cyvilix.common.Log.Message("Retrantimerevent Congestion state: "+_sender._congestionState);

				if ( origSender._drStableSeqNo >= origSender._seqNo )
				{
					if ( origSender._id == _sender._id ) _endPoint._nagleTimer.scheduleNagle(_sender, 0); 
					return;
				}
				// If the counters disagree, or snd_max is more than 100 ahead of the stable point,
				// both are rewound to it so sending restarts from the first unacknowledged packet.
				if(origSender._drStableSeqNo> origSender.snd_max||origSender._drStableSeqNo>origSender._lastSentSeqNo||origSender.snd_max>origSender._drStableSeqNo+100)
				{
					origSender.snd_max=origSender._drStableSeqNo;
					origSender._lastSentSeqNo=origSender._drStableSeqNo;
				}
				// The window never drops below one packet.
				if(_sender._cwnd < 1)
				{
					_sender._cwnd=1;
					_sender._ssThresh = 0x44444444;
				}
				// For a relayed stream with no duplicate acks, no forced send and fewer than 15
				// unacknowledged packets, nothing is resent.
				if (origSender._id!=_sender._id && _sender._dupAcks == 0 && 
					!origSender._forceSend && origSender._seqNo < origSender._drStableSeqNo+15)
				{
					if (EndPoint.debug5)com.cyvilix.common.Log.Message("Not sending this packet. Not a loss");
					return; 
				}

				pack = null;
				if (EndPoint.debug5)
				{
					com.cyvilix.common.Log.Message("max : "+origSender.snd_max);
					com.cyvilix.common.Log.Message("dr : "+origSender._drStableSeqNo);
					com.cyvilix.common.Log.Message("cwnd : "+_sender._cwnd);
					com.cyvilix.common.Log.Message("forcesend : "+origSender._forceSend);
				}

				// Here the window is measured from snd_max, and a forced send may go past it, for
				// one packet only.
				for (uint i = 0; i < 3 && (origSender.snd_max < origSender._drStableSeqNo+_sender._cwnd ||
					origSender._forceSend); i++)
				{
					pack = origSender.getPack(origSender._lastSentSeqNo+1);
					if ( pack == null ) {
						checkRetran(_sender.getRto());
						return;
					}

					if(_sender._id==origSender._id)
					{
						if (EndPoint.debug5) com.cyvilix.common.Log.Message("Sending Data1  "+pack.getSeqNo());
					}
					else
					{
						if (EndPoint.debug5) com.cyvilix.common.Log.Message("Sending Data2, "+pack.getSeqNo()); 
					}

					if (EndPoint.debug1)com.cyvilix.common.Log.Message("Sending Data1,,"+origSender._drStableSeqNo+","+_sender._cwnd+ ","+ pack.getSeqNo() + ","+origSender._lastSentSeqNo);

					pack._address = _endPoint._address;
					pack._port = _endPoint._port;
					pack._senderID = _sender._id;

					if ( origSender._id != _sender._id )
					{
						origSender._drNextBitMap |= 1;
						pack._flags |= CyviLixPacket.ACK_FOR_ORIG_SENDER;
					}

					
					retransPacket = pack.createRetran();
					senderSend ( retransPacket, (_sender._id == origSender._id) ? _endPoint.MAX_TTL : _sender._drTTL );
					origSender._lastSentSeqNo++;

					if ( origSender._lastSentSeqNo > origSender.snd_max )
						origSender.snd_max = origSender._lastSentSeqNo;
					if(origSender._forceSend)
					{
						origSender._forceSend=false;
						break;
					}
				}

				if ( origSender._drStableSeqNo != origSender._seqNo )
					checkRetran(_sender.getRto());

				return;
			}
		}	

		/// <summary>
		/// The delay is capped at 200 ms; _entity is passed as the timer data.
		/// </summary>
		public void checkRetran(uint timer)
		{
			if(EndPoint.debug5) com.cyvilix.common.Log.Message("checkretran for "+_entity._id);
			timer = (timer < 200) ? timer : 200;
			_recaller = EventManager.shared().checkTimer(_recaller, this, _entity, timer);
			return;
		}

		public void advanceRetran(uint timer)
		{
			if(EndPoint.debug5)com.cyvilix.common.Log.Message("advanceretran for "+_entity._id);
			timer = (timer < 60000) ? timer : 60000;
			_recaller = EventManager.shared().advanceTimer(_recaller, this, _entity, timer);
			return;
		}

		/// <summary>
		/// Cancels any scheduled timer and wakes every thread waiting on _bufferDepleted, for
		/// example waitUntilSent, which then checks the endpoint's exception state.
		/// </summary>
		public void recall()
		{
			if (EndPoint.debug)com.cyvilix.common.Log.Message("Recalling for ever for "+_entity._id);
			if ( _recaller != null ) _recaller = EventManager.shared().recallTimer(_recaller);
			lock (_endPoint._bufferDepleted)
			{
				System.Threading.Monitor.PulseAll(_endPoint._bufferDepleted);
			}
			return;
		}

		/// <summary>
		/// Schedules the member's dead handling at once, then clears the parent fields if it was
		/// our parent, or forgets the ack master and, in DONE, restarts initialisation.
		/// </summary>
		public void handleMemberDead(ushort id)
		{
			MemberDeadTimer memberDeadTimer = createMemberDeadTimer(id);
			memberDeadTimer.scheduleMemberDead(0);

			if ( _sender._parentID == id && _sender._parentID != 0 )
			{
				_sender._parentTTL = 0;
				_sender._parentID = 0; 
				_sender._parentPort = 0;
			}

			else if ( _sender._ackMasterID == id && id != 0 )
			{ 
				if ( _sender._state == Sender.DONE )
					_endPoint._cyvilixEventManager.handleEvent( Sender.INIT ); 
				_sender._ackMasterID = 0;
			}
		}
		
		/// <summary>
		/// Any exception is logged as warning RT1200 and not rethrown, so the timer path goes on.
		/// </summary>
		public void handleOrigSenderMemberDead(uint masterPositionBitMap, uint deadBitMap)
		{
			try
			{
				// E.g. master 0b1110 and mask 0b0101 give 0b1010: receivers holding bit 2 or bit 8
				// are handled as dead.
				uint aliveBitMap = masterPositionBitMap & ~deadBitMap;
				bool changed = false;

				if ( EndPoint.debug5 && _endPoint._receiverList == null ) com.cyvilix.common.Log.Message("ReceiverList is null in endpoint");
				if ( EndPoint.debug5 && _endPoint._receiverList != null ) com.cyvilix.common.Log.Message("Count in EndPoint.receiverList: "+_endPoint._receiverList.Count ); // DEBUG

				lock (_endPoint._receiverList.SyncRoot)
				{
					foreach ( object o in _endPoint._receiverList.Values )
					{
						Receiver rec = null;
						if ( o is Receiver ) rec = (Receiver)o;

						if ( rec == null )
						{
							com.cyvilix.common.Log.Message("Cyvilix ErrorCode: RT1201, Dead Receiver is null");
							continue;
						}

						if(EndPoint.debug5)
						{
							com.cyvilix.common.Log.Message("Receiver dead: "+ rec._positionBitMap+" "+rec._unicastAddress);
						}
						if ( (aliveBitMap & rec._positionBitMap) > 0)
						{
							if(EndPoint.debug5) com.cyvilix.common.Log.Message("Receiver dead: "+rec._positionBitMap+" "+rec._unicastAddress);
							handleMemberDead(rec._id);

							// The master bit is cleared only when the receiver's whole position
							// bitmap is in it.
							if((_sender._masterPositionBitMap & rec._positionBitMap) == rec._positionBitMap)
								_sender._masterPositionBitMap &= ~rec._positionBitMap;
              
							_sender._newPathPositionBitMap &= ~rec._positionBitMap;
							changed = true;
							System.Collections.ArrayList deadrec = new System.Collections.ArrayList();
							deadrec.Add(rec._unicastAddress);
							try
							{
								
								// Each dead receiver gets its own callback with a one-address
								// list; a failing callback is logged and does not stop the loop.
								_endPoint.execOfflineCB(deadrec);
							}
							catch ( System.Exception ex )
							{
								com.cyvilix.common.Log.Error("Cyvilix ErrorCode: RT2300, ",ex);
							}
							
							if(EndPoint.debug5)com.cyvilix.common.Log.Message("Masterpositionbitmap for sender: "+_sender._masterPositionBitMap);
							// With no receiver bits beyond bit 1 left, an ack master recalls the
							// timer and closes the session.
							if (_sender._ackMaster && _sender._masterPositionBitMap <=1)
							{
								com.cyvilix.common.Log.Message("Closing session.  all receivers dead");
								recall();
								_endPoint._cyvilixEventManager.handleEvent( Sender.SESSION_CLOSE ); 
							}
						}
					}

					// After bitmaps are recomputed, a receiver left with master bitmap 1 is marked
					// fully acknowledged, so nothing more is resent for it.
					if ( changed ) _sender.updateMasterBitMaps();
					foreach ( object o in _endPoint._receiverList.Values )
					{
						Receiver rec = o as Receiver;
						if ( rec == null ) 
						{
							com.cyvilix.common.Log.Message("Cyvilix ErrorCode: RT1202. Receiver is null");
							continue;
						}

						if ( rec._masterPositionBitMap == 1 )
							rec._drStableSeqNo = rec._seqNo;
					}
				}
			}
			catch ( System.Exception ex )
			{
				com.cyvilix.common.Log.Warning("Cyvilix ErrorCode:RT1200",ex);
			}

			return;
		}

		void senderSend ( DatagramPacket pack, uint ttl )
		{
			_endPoint.send(pack, ttl);
			pack = null;
		}  

		/// <summary>
		/// Create memberdead timer
		/// </summary>
		/// <param name="id"></param>
		public MemberDeadTimer createMemberDeadTimer(ushort id)
		{
			MemberDeadTimer timer = new MemberDeadTimer(_sender, _endPoint, id);
			return timer;
		}


		/// <summary>
		/// Sends a packet handed to this worker; zero-length packets are dropped.
		/// </summary>
		public void handleWorkerEvent(System.Object o)
		{
			DatagramPacket packet = (DatagramPacket)o;

			if(packet._length == 0)
				return;
			
			_endPoint.send(packet);
			packet = null;
		}
	}
}
