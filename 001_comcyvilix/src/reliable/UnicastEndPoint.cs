/*
 * Carries this node's unicast control traffic: choosing a parent in the ack tree, adding and
 * deleting extra paths, init-complete notices and data acks. The constructor opens an outgoing
 * socket and binds an incoming one on the first free port from the given base. start runs run on a
 * background thread, which receives each datagram and passes it to handlePacket. handlePacket
 * drops packets from itself or from another session, then dispatches by type to handlers that
 * update the shared Sender, the EndPoint's Receiver entries and its event manager, often replying
 * through send. stop closes both sockets and waits up to a second for run to exit.
 */
using System;
using Log = com.cyvilix.common.Log;
using RemoteEndPoint = com.cyvilix.common.RemoteEndPoint;
using IPAddress = System.Net.IPAddress;
using Thread = System.Threading.Thread;

namespace com.cyvilix.reliable
{
	public class UnicastEndPoint
	{
		/// <summary>
		/// Starts as the requested base port; setSocket raises it to the port actually bound.
		/// Handlers put it in replies as the port to answer on.
		/// </summary>
		public uint _port;
		
		public IPAddress _address;
		
		public DatagramSocket _sockIn;
		public DatagramSocket _sockOut;
		public EndPoint _endPoint;
		public bool _finished = false;
		/// <summary>
		/// Shared session state that nearly every handler reads or changes: own id, session id,
		/// parent, tree level, position bitmaps and ack master.
		/// </summary>
		public Sender _sender;
		
		public bool _started = false;
		
		public System.Object _finishComplete = new System.Object();
		
		/// <summary>
		/// Set by stop before it closes the sockets and cleared after its bounded wait. While it is
		/// true, run's final loop keeps pulsing, so run does not exit before stop has finished
		/// waiting.
		/// </summary>
		public bool _finishCompleteWait = false;
		
		/// <summary>
		/// Because init runs here, construction binds both sockets and throws CyviLixRMException
		/// (UC1002 or UC1008) if it can't. No packets are read until start is called.
		/// </summary>
		public UnicastEndPoint(uint port, Sender sender, EndPoint endPoint)
		{
			
			_port = port;
			_sender = sender;
			_endPoint = endPoint;
			
			
			init();
			
			
			_started = false;
			_finished = false;
		}
		
		public virtual void  start()
		{
			// Only the first call creates a thread. It is a background thread, so it does not keep
			// the process alive.
			if (!_started)
			{
				Thread t = new Thread(new System.Threading.ThreadStart(this.run));
				t.Name = "cyviLix UnicastEndPoint";
				t.IsBackground = true;
				t.Start();
				_started = true;
			}
		}
		
		public virtual void  stop()
		{
			// Set before the sockets close, so run's loop ends, and a CyviLixRMException thrown by
			// the failing receive does not raise INIT.
			_finished = true;
			_finishCompleteWait = true;
			
			try
			{
				if (_sockIn != null)
				{
					Log.Message("Closing sock in ucast");
					_sockIn.close();
				}
			}
			catch (System.Exception e)
			{
				//should not come here. If it does - ignore??
				if (EndPoint.debug6)
					Log.Message("Cyvilix ErrorCode UC1001: Error trying to leave mcast Group. UC1001" + e);
			}
			// Cleared even if close threw. A later start would make run throw UC1006 at once.
			_sockIn = null;
			
			try
			{
				if (_sockOut != null)
					_sockOut.close();
			}
			catch (System.Exception ignored)
			{
			}
			
			//wait, at most 1 s, till run does what it does at the end and exits.
			//run pulses every 20 ms until then; a run thread aborted at shutdown never does, hence the bound.
			lock (_finishComplete)
			{
				System.Threading.Monitor.Wait(_finishComplete, 1000);
				// Cleared inside the lock, so run's pulse loop sees false on its next check and
				// leaves.
				_finishCompleteWait = false;
			}
		}
		
		//	? UEP creates a DatagramSocket per UEP.
		public virtual void  init()
		{
			try
			{
				_sockOut = new DatagramSocket();
			}
			catch (System.Exception e)
			{
				CyviLixRMException ex = new CyviLixRMException("Unable to initialize datagram socket. cyviLix ErrorCode: UC1002 " + e.ToString());
				throw ex;
			}
			
			setSocket();
		}
		
		//  Method to call after choosing a port to connect with ucast from EndPoint.
		
		public virtual uint getUnicastPort()
		{
			return _port;
		}
		
		/// <summary>
		/// Returns without sending if the packet has no address, port 0, null data or zero length.
		/// Otherwise it builds a new packet from the same data and length, the address as text and
		/// the port, and sends it on _sockOut. Any send failure is rethrown as UC1005.
		/// </summary>
		public virtual void  send(DatagramPacket dp)
		{
			if (dp._address == null)
				return ;
			if (dp._port == 0)
				return ;
			if (dp._data == null)
				return ;
			if (dp._length == 0)
				return ;
			
			DatagramPacket udp = new DatagramPacket(dp._data, dp._length, dp._address.ToString(), dp._port);
			
			if (udp == null && EndPoint.debug6)
				Log.Message("Null packet to Ucast. cyviLix ErrorCode: UC1003");
			
			if (_sockOut == null)
			{
				if (EndPoint.debug6)
					Log.Message("Null socket during ucast Send. cyviLix ErrorCode: UC1004");
				//UEP socket cannot be null
				return ;
			}
			
			try
			{
				
				_sockOut.send(udp);
			}
			catch (System.Exception e)
			{
				throw new CyviLixRMException("Unable to send via ucast. cyviLix ErrorCode: UC1005 " + e.ToString());
			}
		}
		
		/// <summary>
		/// Each loop pass receives one datagram of up to EndPoint.MTU bytes into buf. buf is set to
		/// null after handlePacket, so every packet that is handled gets a fresh buffer. The buffer
		/// is reused only when the pass threw.
		/// </summary>
		public virtual void run()
		{
			//	 ? wait for a packet on DatagramSocket
			byte[] buf = null;
			// Thrown on the run thread itself, before the loop, so start's caller never sees it.
			if (_sockIn == null)
			{
				CyviLixRMException nullSocket = new CyviLixRMException("Null Socket in UnicastEndPoint. cyviLix ErrorCode: UC1006");
				throw nullSocket;
			}
			while (_finished == false)
			{
				
				try
				{
					if (buf == null)
						buf = new byte[EndPoint.MTU];
					DatagramPacket update = new DatagramPacket(buf, EndPoint.MTU);
					_sockIn.receive(ref update);
					handlePacket(update);
					buf = null;
				}
				catch (CyviLixRMException ex)
				{
					Log.Error("Cyvilix ErrorCode UC1007. UnicastEP Ending ", ex);
					if (!_finished)
						_endPoint._cyvilixEventManager.handleEvent(Sender.INIT);
				}
			}
			
			lock (_finishComplete)
			{
				while (_finishCompleteWait)
				{
					System.Threading.Monitor.Pulse(_finishComplete);
					System.Threading.Monitor.Wait(_finishComplete, 20);
				}
			}
			
			if (EndPoint.debug2)
				Log.Message("UnicastEndPoint done. quitting");
		}
		// ? On receiving a packet, on UEP calls methods to handle packet.
		
		public virtual bool handlePacket(DatagramPacket packet)
		{
			CyviLixPacket mPack = new CyviLixPacket(packet);
			
			// check for loopback
			if (_sender._id == mPack._senderID)
				return true;
			
			// check sessionID match!!!
			if (_sender._sessionID != mPack._sessionID)
			{
				Log.Message("Ucast received packet but Session ID " + _sender._sessionID + " recv sessionid " + mPack._sessionID + " don't match");
				return true;
			}
			
			// DATA_FACK2, compared on the masked flags, is handled the same way as an ordinary
			// data ack.
			if (mPack.isDataAck() || (mPack._flags & CyviLixPacket.MASK)
				== CyviLixPacket.DATA_FACK2)
				return handleDataAck(mPack, packet);
			if (mPack.isProbeReply())
				return handleProbeReply(mPack, packet);
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.PROBE_REPLY_ACK_REPLY)
				return handleProbeReplyAckReply(mPack);
			if (mPack.isSenderAdReply())
				return handleSenderAdReply(mPack, packet);
			if (mPack.isProbeReplyAck())
				return handleProbeReplyAck(mPack);
			if (mPack.isMemberDead())
				return handleMemberDeadAck(mPack);
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.NEW_PATH_PROBE)
				return handleNewPathProbe(mPack, packet);
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.NEW_PATH_PROBE_REPLY)
				return handleNewPathProbeReply(mPack, packet);
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.NEW_PATH_PROBE_REPLY_ACK)
				return handleNewPathProbeReplyAck(mPack, packet);
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.DELETE_PATH_PROBE)
				return handleDeletePathProbe(mPack, packet);
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.DELETE_PATH_PROBE_REPLY)
				return handleDeletePathProbeReply(mPack, packet);
			
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.SENDER_NOTIFICATION_OF_INIT_COMPLETE)
				return handleSenderNotificationOfInitComplete(mPack, packet);
			
			if ((mPack._flags & CyviLixPacket.MASK) == CyviLixPacket.SENDER_NOTIFICATION_OF_INIT_COMPLETE_ACK)
				return handleSenderNotificationOfInitCompleteAck(mPack, packet);
			
			// A pack-unavailable notice that names this node as the original sender is ignored.
			if (mPack.isPackUnavailable())
			{
				if (_sender._id == mPack._origSender)
					return true;
				handlePackUnavailable(mPack);
				return true;
			}
			else
				return true;
		}
		
		/// <summary>
		/// Leaves early if the event manager refuses GOT_PROBE_REPLY or SELECTING_PARENT. It adopts
		/// the replier as parent when the replier's tree level is not deeper than ours and takes
		/// the parent's level plus one. Example: we are at level 3 and a reply comes from level 1;
		/// we become level 2 and schedule the probe reply ack with argument 0 instead of 200. A
		/// reply at our own level 2 also wins and moves us to 3.
		/// </summary>
		public virtual bool handleProbeReply(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (EndPoint.debug4)
				Log.Message("Handling Probe Reply");
			if (EndPoint.debug2)
				Log.Message("RMCHKP7: Handling Probe Reply.  State: " + _sender.dumpState());
			if (!_endPoint._cyvilixEventManager.handleEvent(Sender.GOT_PROBE_REPLY))
				return true;
			
			Receiver child = _endPoint.lookupReceiver(mPack);
			
			//record the ttl for the child node
			if (EndPoint.debug4)
				Log.Message("Receiver: " + child._id + " ttl " + child._ttl + " ackm flag " + mPack._ackMasterConflictFlag);
			
			// Only a strictly smaller TTL replaces the stored one, so the address and port belong
			// to the closest reply seen so far.
			if (mPack._probeTTL < child._ttl)
			{
				child._ttl = mPack._probeTTL;
				
				child._unicastAddress = packet.getAddress();
				child._unicastPort = mPack._ackPort;
			}
			
			if (EndPoint.debug4)
				Log.Message(" mPack treel " + mPack._treeLevel + " sender tree level " + _sender._treeLevel + " _sender._parent TTL " + _sender._parentTTL + " mPack probe Level " + mPack._probeTTL);
			
			if (mPack._treeLevel <= _sender._treeLevel)
			{
				if (EndPoint.debug4)
					Log.Message("HandlingProbeReply setting parent");
				if (!_endPoint._cyvilixEventManager.handleEvent(Sender.SELECTING_PARENT))
					return true;
				
				_sender._ackMasterConflictFlag = Sender.ACK_MASTER_OK;
				// Takes the child's stored minimum TTL, which is not necessarily this packet's
				// TTL.
				_sender._parentTTL = (int) child._ttl;
				_sender._parent = packet.getAddress();
				_sender._parentPort = mPack._ackPort;
				_sender._parentID = mPack.getSenderID();
				_sender._treeLevel = (ushort) (mPack._treeLevel + 1);
				
				if (EndPoint.debug4)
				{
					Log.Message("Self: " + _sender.getID() + " port " + _port);
					Log.Message("Parent ID: " + _sender._parentID + " Parent port " + _sender._parentPort + " IP ");
					Log.Message("Tree Level Self: " + _sender._treeLevel);
				}
				if (EndPoint.debug2)
					Log.Message("RMCHKP5: Set Parent, Recall Ad. State: " + _sender.dumpState());
				_endPoint._probeTimer.recall();
				
				if (mPack._treeLevel == 1)
					_endPoint._probeReplyAckTimer.scheduleProbeReplyAck(0);
				else
					_endPoint._probeReplyAckTimer.scheduleProbeReplyAck(200);
				
				_endPoint._newPathTimer.checkForNewPaths();
			}
			
			return true;
		}
		
		/// <summary>
		/// Answered only in state DONE; otherwise it returns false without a reply. The prober's
		/// TTL, address and port are updated as in handleProbeReply. The reply goes to the stored
		/// address, which is this packet's source only if its TTL was the smallest so far.
		/// </summary>
		public virtual bool handleNewPathProbe(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (_sender._state != Sender.DONE)
				return false;
			
			Receiver child = _endPoint.lookupReceiver(mPack);
			if (EndPoint.debug4)
				Log.Message("Handling New Path Probe from " + child._id);
			

			if (mPack._probeTTL < child._ttl)
			{
				child._ttl = mPack._probeTTL;
				
				child._unicastAddress = packet.getAddress();
				child._unicastPort = mPack._ackPort;
			}
			//determine if there is space available on the sender
			uint newPathFlag;
			// A master bitmap equal to UInt32.MaxValue has no clear position bit, so the reply
			// says there is no space.
			if (_sender._masterPositionBitMap == System.UInt32.MaxValue)
				newPathFlag = Sender.NEW_PATH_NO_SPACE;
			else
				newPathFlag = Sender.NEW_PATH_YES_SPACE;
			
			CyviLixPacket probeReply = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, child._unicastAddress, child._unicastPort);
			DatagramPacket udp = probeReply.createNewPath(CyviLixPacket.NEW_PATH_PROBE_REPLY, mPack._newPathId, child._ttl, _port, newPathFlag);
			send(udp);
			return true;
		}
		
		// new path
		public virtual bool handleNewPathProbeReply(CyviLixPacket mPack, DatagramPacket packet)
		{
			Receiver child = _endPoint.lookupReceiver(mPack);
			if (EndPoint.debug4)
				Log.Message("Handling New Path Probe Reply from: " + child._id);
			
			if (mPack._newPathFlag == Sender.NEW_PATH_NO_SPACE)
			{
				_endPoint._newPathTimer.recall(child);
				child._newPathState = Receiver.NEW_PATH_DONE;
				child._newPathSubState = Receiver.NEW_PATH_REJECTED;
				_endPoint._newPathTimer.checkForNewPaths();
				
				if (EndPoint.debug4)
					Log.Message("Replying to receiver " + child._id + " New Path no space");
				
				//we cannot handle the connection anymore....
				return false;
			}
			
			
			//we got yes space. but need to transmit. generate ProbeReplyAckReply and send_ucast
			child._directToSender = true;
			
			uint accepted = Receiver.NEW_PATH_ADDED;
			
			CyviLixPacket probeReplyAck = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, child._unicastAddress, child._unicastPort);
			DatagramPacket udp = probeReplyAck.createNewPath(CyviLixPacket.NEW_PATH_PROBE_REPLY_ACK, mPack._newPathId, child._ttl, _port, accepted);
			
			// send would drop a port-0 packet anyway. Returning here also skips the recall and the
			// state change below, but _directToSender has already been set to true.
			if (child._unicastPort == 0)
			{
				if (EndPoint.debug4)
				{
					Log.Message("New path probe reply handled from " + child._id + " IP or port null");
					
				}
				return false;
			}
			send(udp);
			
			//recall, so that the entry does not get timeout, and a new probe not sent
			_endPoint._newPathTimer.recall(child);
			
			//	? Sets state to NP_DELETING for receiver
			child._newPathState = Receiver.NEW_PATH_DELETING;
			_endPoint._newPathTimer.advanceNewPath(child, 0);
			
			return true;
		}
		
		/// <summary>
		/// Any flag other than NEW_PATH_ADDED marks the receiver DONE, rechecks for paths and
		/// returns false. Otherwise the sender gives this receiver a position for the packet's TTL.
		/// </summary>
		public virtual bool handleNewPathProbeReplyAck(CyviLixPacket mPack, DatagramPacket packet)
		{
			Receiver child = _endPoint.lookupReceiver(mPack);
			if (EndPoint.debug4)
				Log.Message("Handling New Path Probe Reply Ack " + child._id);
			
			if (mPack._newPathFlag != Receiver.NEW_PATH_ADDED)
			{
				child._newPathState = Receiver.NEW_PATH_DONE;
				//try again later...
				_endPoint._newPathTimer.checkForNewPaths();
				
				//we cannot handle the connection anymore....
				if (EndPoint.debug4)
					Log.Message("This receiver: " + child._id + " replied saying no space ");
				return false;
			}
			
			_sender.setNewPathPositionForReceiver(mPack._probeTTL, child);
			if (EndPoint.debug4)
				Log.Message("new path position set MPBM: " + child._masterPositionBitMap);
			
			return true;
		}
		
		
		/// <summary>
		/// Stores the prober's source address and ack port without the TTL comparison the probe
		/// handlers use. It then clears the prober's position bits from the master bitmap of the
		/// receiver named by _newPathId and replies with flag 0. Example: a master bitmap of 0b111
		/// with prober bits 0b100 becomes 0b011.
		/// </summary>
		public virtual bool handleDeletePathProbe(CyviLixPacket mPack, DatagramPacket packet)
		{
			Receiver child = _endPoint.lookupReceiver(mPack);
			child._unicastAddress = packet.getAddress();
			child._unicastPort = mPack._ackPort;
			
			Receiver adjacent = _endPoint.lookupReceiver(mPack._newPathId);
			if (EndPoint.debug4)
				Log.Message("Handling Delete Path Probe from " + child._id + " for " + adjacent._id);
			
			adjacent._masterPositionBitMap &= ~(child._positionBitMap);
			
			CyviLixPacket probeReply = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, child._unicastAddress, child._unicastPort);
			uint reject = 0;
			DatagramPacket udp = probeReply.createNewPath(CyviLixPacket.DELETE_PATH_PROBE_REPLY, mPack._newPathId, child._ttl, _port, reject);
			send(udp);
			return true;
		}
		
		/// <summary>
		/// Accepted only from the current parent; from anyone else it returns false. The receiver
		/// named by _newPathId is then marked DONE and its pending timer entry recalled.
		/// </summary>
		public virtual bool handleDeletePathProbeReply(CyviLixPacket mPack, DatagramPacket packet)
		{
			Receiver child = _endPoint.lookupReceiver(mPack);
			if (EndPoint.debug4)
				Log.Message("Handling Delete Path Probe Reply " + child._id);
			
			if (child.getID() != _sender._parentID)
				return false;
			
			Receiver adjacent = _endPoint.lookupReceiver(mPack._newPathId);
			adjacent._newPathState = Receiver.NEW_PATH_DONE;
			_endPoint._newPathTimer.recall(adjacent);
			//try again later...
			_endPoint._newPathTimer.checkForNewPaths();
			
			return true;
		}
		
		public virtual bool handleProbeReplyAck(CyviLixPacket mPack)
		{
			if (EndPoint.debug4)
				Log.Message("HandleProbeReplyAck");
			
			Receiver child = _endPoint.lookupReceiver(mPack);
			
			// Keeps the largest TTL seen in probe reply acks. Example: acks with 3, 5 and 4 leave
			// _drTTL at 5.
			_sender._drTTL = _sender._drTTL > mPack._probeTTL ? _sender._drTTL : mPack._probeTTL;
			
			if (EndPoint.debug4)
				Log.Message("Setting position for " + child._id);
			bool result = _sender.setPosition(mPack._probeTTL, child);
			
			if (EndPoint.debug4)
			{
				if (result) Log.Message("Adding child: " + child.getID());
			}
			
			CyviLixPacket probeReplyAckReply = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, child._unicastAddress, child._unicastPort);
			//result determine whether we should receive data or no
			DatagramPacket udp = probeReplyAckReply.createProbeReplyAckReply(result);
			send(udp);
			
			return true;
		}
		
		public virtual bool handleProbeReplyAckReply(CyviLixPacket mPack)
		{
			// ? If parent replies yes, UEP calls DREM.handleEvent(PARENT_ACCEPTED).
			// ? If parent replies no, UEP calls DREM.handleEvent(PARENT_REJECTED)
			
			if (EndPoint.debug4)
				Log.Message("HandleProbeReplyAckReply");
			
			if (mPack._accepted)
				_endPoint._cyvilixEventManager.handleEvent(Sender.PARENT_ACCEPTED);
			else
				_endPoint._cyvilixEventManager.handleEvent(Sender.PARENT_REJECTED);
			
			return true;
		}
		
		/// <summary>
		/// Ignored unless the session is open. When both pre-registered lists exist, the notifier's
		/// address is added to the reply list only if it is not there yet. Once the reply list is
		/// at least as long as the pre-registered list, RECEIVED_NOTIFICATION_OF_ALL_INIT_COMPLETE
		/// is raised, and it is raised again on every later notice. Example: with three registered
		/// and notices from A, B, A, C, the counts go 1, 2, 2, 3, so the event fires on C.
		/// </summary>
		public virtual bool handleSenderNotificationOfInitComplete(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (EndPoint.debug4)
				Log.Message("HandleSenderNotificationOfInitComplete");
			
			// sender is in session so this could be a request from a node that was
			// not earlier started
			if (_sender._state != Sender.SESSION_OPEN)
				return true;
			
			RemoteEndPoint ipAdr = null;
			
			if (_endPoint._preRegisteredList != null)
			{
				lock (_endPoint._preRegisteredList.SyncRoot)
				{
					if (_endPoint._preRegisteredList.Count > 0)
						if (EndPoint.debug4)
							Log.Message("Items here.......");
					// Set whenever the pre-registered list exists, even when it is empty. In that
					// case the first notice already meets the count test.
					ipAdr = (RemoteEndPoint) packet._address.ToString();
				}
			}
			
			if (_endPoint._preRegisteredReplyList != null && ipAdr != null)
			{
				lock (_endPoint._preRegisteredReplyList.SyncRoot)
				{
					if (EndPoint.debug4)
						Log.Message("Adding ......" + packet._address.ToString());
					
					RemoteEndPoint registered;
					registered = (RemoteEndPoint) _endPoint._preRegisteredReplyList[ipAdr];
					
					if (registered == null)
						_endPoint._preRegisteredReplyList.Add(ipAdr, ipAdr);
					
					if (EndPoint.debug4)
						Log.Message(" Counts tot: " + _endPoint._preRegisteredReplyList.Count + " > = " + _endPoint._preRegisteredList.Count);
					
					if (_endPoint._preRegisteredReplyList.Count >= _endPoint._preRegisteredList.Count)
					{
						if (EndPoint.debug4)
							Log.Message("recalling herere.......");
						_endPoint._cyvilixEventManager.handleEvent(Sender.RECEIVED_NOTIFICATION_OF_ALL_INIT_COMPLETE);
					}
				}
			}
			
			// sendback ack to notifier
			CyviLixPacket notificationMPack = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, packet._address, mPack._ackPort);
			DatagramPacket udp = notificationMPack.createSenderNotification(CyviLixPacket.SENDER_NOTIFICATION_OF_INIT_COMPLETE_ACK, _port);
			send(udp);
			
			return true;
		}
		
		public virtual bool handleSenderNotificationOfInitCompleteAck(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (EndPoint.debug4)
				Log.Message("HandleSenderNotificationOfInitCompleteAck");
			
			_endPoint._cyvilixEventManager.handleEvent(Sender.RECEIVED_NOTIFICATION_OF_INIT_COMPLETE_ACK);
			
			return true;
		}
		
		/// <summary>
		/// Clears the parent ID and port, and the ack master ID, when they match the packet's
		/// sender ID. The looked-up receiver entry is not changed.
		/// </summary>
		public virtual bool handleMemberDeadAck(CyviLixPacket mPack)
		{
			if (EndPoint.debug4)
				Log.Message("Handling MemberDeadAck");
			Receiver dead = _endPoint.lookupReceiver(mPack);
			
			if (mPack._senderID == _sender._parentID)
			{
				_sender._parentID = 0;
				_sender._parentPort = 0;
			}
			
			if (mPack._senderID == _sender._ackMasterID)
				_sender._ackMasterID = 0;
			
			return true;
		}
		
		/// <summary>
		/// The replier becomes ack master. If GOT_BIND_REPLY is accepted, this node's receiver
		/// entry is removed under its old id and the node takes the id carried in _origSender.
		/// Removal must come before the reassignment, or the wrong entry would go.
		/// </summary>
		public virtual bool handleSenderAdReply(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (EndPoint.debug4)
				Log.Message("Handling Sender Ad Reply");
			
			_sender._ackMasterID = mPack.getSenderID();
			// The event starts the probe timer at once; holding the event lock until the new id
			// is set keeps the first probe from going out under the old id.
			lock (_endPoint._cyvilixEventManager)
			{
				if (!_endPoint._cyvilixEventManager.handleEvent(Sender.GOT_BIND_REPLY))
				{
					return true;
				}
				
				// now remove self from receiver(self) list and assign a new id
				// do self check to remove the right one
				_endPoint.removeReceiver(_sender._id);
				
				_sender._id = mPack._origSender;
			}
			if (EndPoint.debug4)
				Log.Message("Setting self to : " + _sender._id);
			// set the local position bit map for self
			_sender._masterPositionBitMap |= 1;
			Receiver r = _endPoint.lookupReceiver(_sender._id);
			r._positionBitMap = 1;
			
			_endPoint.lookupReceiver(mPack);
			
			if (EndPoint.debug4)
			{
				Log.Message("Ack Master's ID is :" + _sender._ackMasterID);
				Log.Message("Parent: " + _sender._parentID);
				Log.Message("Self: " + _sender.getID());
			}
			
			// Places the ack master before its unicast address and port are recorded from this
			// packet.
			setAckMaster(_sender._ackMasterID);
			
			Receiver ackMaster = _endPoint.lookupReceiver(_sender._ackMasterID);
			ackMaster._unicastAddress = packet.getAddress();
			ackMaster._unicastPort = mPack._ackPort;
			return true;
		}
		
		/// <summary>
		/// Uses _endPoint.MAX_TTL instead of a measured probe TTL when placing the ack master, then
		/// looks for new paths.
		/// </summary>
		public virtual void  setAckMaster(ushort ackMasterID)
		{
			Receiver node = _endPoint.lookupReceiver(ackMasterID);
			_endPoint.lookupReceiver(_sender.getID());
			if (EndPoint.debug4)
				Log.Message("Setting position for " + node._id);
			_sender.setPosition(_endPoint.MAX_TTL, node);
			_endPoint._newPathTimer.checkForNewPaths();
		}
		
		/// <summary>
		/// Raises DEAD_PACK only if our sequence number for the original sender is below the
		/// packet's _drStableSeqNo. Example: holding 40 against a notice of 42 raises it; holding
		/// 42 ignores the notice.
		/// </summary>
		public virtual bool handlePackUnavailable(CyviLixPacket mPack)
		{
			Receiver origSender = _endPoint.lookupReceiver(mPack._origSender);
			if (EndPoint.debug || EndPoint.debug2 || EndPoint.debug4)
				Log.Message("Pack Unavailable from " + origSender._id + " resetting from " + origSender._seqNo +
					" to " + mPack._drStableSeqNo);
			
			//have it anyways ignore
			if (origSender._seqNo >= mPack._drStableSeqNo)
			{
				if (EndPoint.debug2)
					Log.Message("UnicastEndPoint::handlePackUnavailable: " + "Already have this packet. Ignoring " + "origSender._seqNo" + origSender._seqNo + " dr stable " + mPack._drStableSeqNo);
				return true;
			}
			
			if (EndPoint.debug2)
				Log.Message("UnicastEndPoint::handlePackUnavailable: " + "Resetting seqno.  Possible data loss" + origSender._seqNo + " dr stable " + mPack._drStableSeqNo);
			_endPoint._cyvilixEventManager.handleEvent(Sender.DEAD_PACK);
			
			return true;
		}
		
		/// <summary>
		/// Returns early if GOT_DATA_ACK is refused. Under _drSync it resets the acking child's
		/// retries, ORs the child's position bit into the original sender's _deadBitMap, and lets
		/// updateSenderDRSeqNo choose the next action.
		/// </summary>
		public virtual bool handleDataAck(CyviLixPacket mPack, DatagramPacket packet)
		{
			if (!_endPoint._cyvilixEventManager.handleEvent(Sender.GOT_DATA_ACK))
				return true;
			lock (_sender._drSync)
			{
				
				if (EndPoint.debug5)
				{
					Log.Message("Ack," + packet._address + " id " + mPack._senderID + " ticks " + CyviLixClock.ticks() + "MPack last stable " + mPack._lastStableSeqNo + " Mpack dr stable " + mPack._drStableSeqNo);
				}
				
				if (EndPoint.debug1)
					Log.Message("Ack," + CyviLixClock.ticks() + "," + mPack.getSenderID() + "," + mPack._origSender + "," + mPack._lastStableSeqNo);
				
				_sender._time = CyviLixClock.ticks();
				Receiver child = _endPoint.lookupReceiver(mPack._senderID);
				Receiver origSender = _endPoint.lookupReceiver(mPack._origSender);
				
				//clear retry
				child._numRetries = 0;
				
				origSender._deadBitMap |= child._positionBitMap;
				uint drRtnVal = _sender.updateSenderDRSeqNo(origSender, child, mPack);
				
				if (EndPoint.debug5)
				{
					Log.Message("Ack," + CyviLixClock.ticks() + "mpack lastst " + mPack._lastStableSeqNo + " origsender stable " + origSender._seqNo + " Ret val " + drRtnVal + " origsender id " + origSender._seqNo + " self " + _sender._id);
				}
				
				// Retransmission starts for our own data, or when the original sender's seqNo is
				// more than 15 past its stable one. Example: 30 against 14 starts it; 29 against
				// 14 does not.
				if (drRtnVal == Sender.NEED_RETRAN && (origSender._id == _sender._id || origSender._seqNo > (origSender._drStableSeqNo + 15)))
				{
					origSender._retranTimer.handleReceiverEvent(origSender);
				}
				else if (drRtnVal == Sender.PACK_UNAVAILABLE)
				{
					// Tells the child that the packet is gone and carries the original sender's
					// stable sequence number, so the child can move past it.
					CyviLixPacket packAvailable = new CyviLixPacket(_sender._id, 0, _sender._sessionID, child._unicastAddress, child._unicastPort);
					//result determine whether we should receive data or no
					DatagramPacket udp = packAvailable.createPackUnavailable(mPack._origSender, origSender._drStableSeqNo);
					send(udp);
				}
			}
			Receiver ch = _endPoint.lookupReceiver(mPack._origSender);
			
			try
			{
				if (EndPoint.debug5)
				{
					
					Log.Message(" seq " + ch._drStableSeqNo + " progresslength " + _endPoint._progressLength + " oun " + _endPoint._progressCount);
				}
				
				// Calls back once each time another _progressLength of stable sequence numbers is
				// passed. Example: with length 100 and count 2, a stable seqNo of 201 calls
				// execProgressCB(3). A large jump is caught up one step per later ack. Errors are
				// logged as UC1009 and not rethrown.
				if (_endPoint._progressLength > 0 && _endPoint._progressCB != null && ch._drStableSeqNo > _endPoint._progressCount * _endPoint._progressLength)
				{
					// ? Executes execProgressCB
					
					_endPoint.execProgressCB(++_endPoint._progressCount);
				}
			}
			catch (System.Exception e)
			{
				Log.Error("Cyvilix ErrorCode UC1009", e);
			}
			return true;
		}
		
		/// <summary>
		/// Tries to bind _port, then each next port up to base+99, and stops at the first success.
		/// Example: from base 5000, with 5000 and 5001 taken, it binds 5002. If all 100 fail, _port
		/// ends at base+100 and UC1008 is thrown.
		/// </summary>
		public virtual void  setSocket()
		{
			uint basePort = _port;
			
			for (; _port < (basePort + 100); _port++)
			{
				try
				{
					_sockIn = new DatagramSocket(_port);
				}
				catch (System.Exception e)
				{
					continue;
				}
				
				break;
			}
			
			if (_port >= (basePort + 100))
			{
				CyviLixRMException ex = new CyviLixRMException("Unable to initialize incoming datagram socket. cyviLix ErrorCode: UC1008 ");
				
				throw ex;
			}
		}
	}
}
