/*
 * Runs the per-sender session state machine: each event code is checked against whether the sender
 * is the ack master and against its current state, and the handler may change that state, reset
 * tree and retry fields, schedule or recall endpoint timers, and wake threads waiting on the
 * endpoint's init-complete monitors. The return value tells the caller whether the event applies.
 * Several events reinitialize by calling back into the INIT handler under the same lock.
 */
using System.Threading;
using com.cyvilix.common;


namespace com.cyvilix.reliable
{
	/// <summary>
	/// Handles session state events for a sender.
	/// </summary>
	public class CyviLixEvent 
	{
		/// <summary>
		/// Both references are kept and are also public, so this object and other code work on the
		/// same sender and endpoint state.
		/// </summary>
		public CyviLixEvent(EndPoint endPoint,Sender sender) 
		{
			_sender = sender;
			_endPoint=endPoint;
		}

		/// <summary>
		/// Dispatches on the event code through an if/else chain; any case that does not return
		/// explicitly falls through to the final false.
		/// </summary>
		public bool handleEvent(uint evnt)
		{
			// Locking on this serializes all events for this sender. Monitor locks are reentrant,
			// so the nested handleEvent calls below (INIT, SESSION_TIMER_EVENT) run on the same
			// thread without deadlocking.
			lock (this)
			{
				if (evnt == Sender.INIT)
				{
					// The ack master restarts by opening a new session right away, unlike other
					// members, which go back to UNINITIALIZED.
					if (_sender._ackMaster)
					{
						_endPoint.clearReceiverList();

						// Pending scheduled events are recalled before the fields are reset, so
						// stale timers cannot act on the state of the new session.
						EventManager.shared().recallAll();

						_endPoint._adTimer._numRetries = 0;
						_endPoint._senderNotification._numRetries = 0;
					
						// The tree fields are reset inside _drSync, so other code holding that
						// lock sees them change together.
						lock (_sender._drSync)
						{														  
							_sender._masterPositionBitMap=1;
							Receiver r = _endPoint.lookupReceiver(_sender._id);
							r._masterPositionBitMap=1;

							_sender._levelTTL=0;
							_sender._parentID=0;
							_sender._parentTTL=128;
							// The session ID goes up on each ack-master INIT, so each restart
							// counts as a new session.
							_sender._sessionID++;
							_sender._ackMasterID=_sender._id;
							_sender._treeLevel=1;
							_sender._rto = Sender._minRTO;
							_sender._state = Sender.SESSION_OPEN;

							// For example, a BufferLength of 1000 gives 100000/1000 = 100. The
							// cast to ushort truncates any quotient above 65535.
							_endPoint._progressLength = (ushort)(100000/CyvilixConstants.BufferLength);
							_endPoint._progressCount= 0;

							// The open window lasts 12000, or 90000 when a pre-registered member
							// list exists.
							if (_endPoint._preRegisteredList==null)
								_endPoint._sessionTimer.advanceTimer(12000);
							else
								_endPoint._sessionTimer.advanceTimer(90000);

							if (EndPoint.debug4) Log.Message(" starting over session "+_sender._sessionID);


							// let's not wait
							_endPoint._sessionAnnounce.advanceTimer(0);


							// Returns false even though the session was reopened; the work is done
							// here and the announce timer was set to fire at once.
							return false;
						}


					} 
					else
					{

						if (EndPoint.debug4) Log.Message("Initializing STARTING OVER");
						_sender._state=Sender.UNINITIALIZED;

						_endPoint.clearReceiverList();

						EventManager.shared().recallAll();

						_endPoint._adTimer._numRetries = 0;
						_endPoint._senderNotification._numRetries = 0;

						lock (_sender._drSync)
						{	
							Receiver r = _endPoint.lookupReceiver(_sender._id);

							_sender._masterPositionBitMap=1;
							r._masterPositionBitMap=1;
							r._positionBitMap=1;

							_sender._state=Sender.UNINITIALIZED;
							_sender._rto = Sender._minRTO;

							_sender._levelTTL=0;
							_sender._parentID=0;
							_sender._parentTTL=128;
							// A non-master member starts at tree level 128 and only gets a place
							// through the bind and parent steps, while the master sits at level 1.
							_sender._treeLevel=128;
						}
						return false;
						
					}

				}
				else if (evnt == Sender.SESSION_CLOSE)
				{
					// Only the ack master handles a close. It resets to UNINITIALIZED and drops
					// all receivers; for others the event falls through to false.
					if (_sender._ackMaster)
					{
						lock (_sender._drSync)
						{	
							_sender._state=Sender.UNINITIALIZED;
							EventManager.shared().recallAll();
							_sender._ackMasterID=_sender._id;
							_sender._treeLevel=1;
						 	_sender._masterPositionBitMap=1;
							_endPoint.clearReceiverList();
							return true;
						}
					}

				}
				else if (evnt == Sender.GOT_BIND)
				{
					if (_sender._ackMaster)
					{
						if (_sender._state == Sender.SESSION_OPEN)
						{
							if (_endPoint._preRegisteredList==null)
								_endPoint._sessionTimer.advanceTimer(12000);
							else
								_endPoint._sessionTimer.advanceTimer(90000);
							// Each bind received while the session is open pushes the session
							// timer 12000 (90000 with a pre-registered member list) further out,
							// so the session stays open while members keep joining.
							return true;
						}
					}
				}
				else if (evnt == Sender.GOT_BIND_REPLY)
				{
					if (_sender._ackMaster) return false;

					// A member binds only from UNINITIALIZED: it stops advertising and starts
					// probing immediately.
					if (_sender._state == Sender.UNINITIALIZED)
					{
						_sender._state = Sender.AM_BOUND;
						_endPoint._adTimer.recall();
						_endPoint._probeTimer.scheduleProbe(_sender,0);
						return true;
					}

				}
				else if (evnt == Sender.GOT_PROBE)
				{
					if (_sender._ackMaster)
					{
						if (_sender._state==Sender.SESSION_OPEN) return true;
					}
					else
					{
						if (_sender._state == Sender.DONE) return true;
					}
				}
				else if (evnt == Sender.GOT_PROBE_REPLY)
				{
					if (_sender._ackMaster) return false;

					if (_sender._state == Sender.AM_BOUND)
					{
						return true;
					}
				}
				else if (evnt == Sender.SELECTING_PARENT)
				{
					if (_sender._ackMaster) return false;

					// Moves to SELECTED_PARENT and checks the selected-parent timer with 200; a
					// later accept or reject event leaves this state.
					if (_sender._state == Sender.AM_BOUND)
					{
						_sender._state = Sender.SELECTED_PARENT;
						_endPoint._selectedParentTimer.checkTimer(200);
						return true;
					}
				}
				
				else if (evnt == Sender.GOT_PROBE_REPLY_ACK)
				{
					if (_sender._ackMaster) 
					{
						if (_sender._state==Sender.SESSION_OPEN) return true;
					}
					else
					{
						if (_sender._state == Sender.DONE) return true;
					}

				}
				else if (evnt == Sender.AD_TIMER_EVENT)
				{
					if (_sender._ackMaster) return false;

					if (_sender._state == Sender.UNINITIALIZED) return true;

					if (EndPoint.debug4) Log.Message("ignoring ad timer since state is "+_sender._state);

				}
				else if (evnt == Sender.PROBE_TIMER_EVENT)
				{
					if (_sender._ackMaster) return false;

					if (_sender._state == Sender.AM_BOUND || _sender._state == Sender.SELECTED_PARENT)
					{
						return true;
					}
				}
				else if (evnt == Sender.PROBE_TIMEOUT)
				{
					if (_sender._ackMaster) return false;

					if (EndPoint.debug4) Log.Message("Initializing since probe timed out");
					// After a probe timeout the member reinitializes, then falls through and
					// returns false.
					handleEvent(Sender.INIT);
				}
				else if (evnt == Sender.PROBE_REPLY_ACK_TIMER_EVENT)
				{
					if (_sender._ackMaster) return false;

					if (_sender._state == Sender.SELECTED_PARENT)
					{
						return true;
					}		
				}
				else if (evnt == Sender.PARENT_ACCEPTED)
				{
					if (_sender._ackMaster) return false;

					// Accepting a parent stops probing and the selection timer, then starts the
					// init-complete notification at once.
					if (_sender._state == Sender.SELECTED_PARENT)
					{
						_sender._state = Sender.PARENT_DONE;
						_endPoint._probeTimer.recall();
						_endPoint._selectedParentTimer.recall();
						_endPoint._senderNotification.advanceTimer(0);
						return true;
					}
					
				}
				else if (evnt == Sender.PARENT_REJECTED)
				{
					if (_sender._ackMaster) return false;
					if (_sender._state == Sender.SELECTED_PARENT)
					{
						// After a rejection the member goes back to AM_BOUND and probes again
						// immediately.
						_sender._state=Sender.AM_BOUND;
						_endPoint._selectedParentTimer.recall();
						_endPoint._probeTimer.scheduleProbe(_sender,0);
						return true;
					}
				}
				else if (evnt == Sender.SELECTED_PARENT_TIMER)
				{
					if (_sender._ackMaster) return false;

					if (_sender._state == Sender.AM_BOUND)
					{
						_endPoint._selectedParentTimer.recall();
						_endPoint._probeTimer.scheduleProbe(_sender,0);
						return true;
					}
				}
				else if (evnt == Sender.SENDER_NOTIFICATION_OF_INIT_COMPLETE_TIMER_EVENT)
				{
					if (_sender._ackMaster) 
					{
						lock (_endPoint._senderInitComplete)
						{
							// On the master this timer only wakes threads waiting on
							// _senderInitComplete; it does not change state.
							Monitor.PulseAll(_endPoint._senderInitComplete);
						}
						return false;
					}

					if (_sender._state == Sender.PARENT_DONE) return true;
					if (EndPoint.debug4) Log.Message("sendernotification cancelled since state: "+_sender._state);
				} 
				else if (evnt == Sender.RECEIVED_NOTIFICATION_OF_ALL_INIT_COMPLETE)
				{
					if (_sender._ackMaster) 
					{
						_endPoint._sessionTimer.recall();
						// When all members report complete, the pending session timer is recalled
						// and its expiry is handled at once, which marks the master DONE.
						handleEvent(Sender.SESSION_TIMER_EVENT);
						lock (_endPoint._senderInitComplete)
						{
							Monitor.PulseAll(_endPoint._senderInitComplete);
						}
						return true;
					}

				}
				else if (evnt == Sender.RECEIVED_NOTIFICATION_OF_INIT_COMPLETE_ACK)
				{
					if (_sender._ackMaster) return false;

					if (_sender._state == Sender.PARENT_DONE)
					{
						// Reaching DONE stops further notifications and wakes threads waiting on
						// _receiverInitComplete with a normal exception state.
						_sender._state = Sender.DONE;
						_endPoint._senderNotification.recall();
						lock (_endPoint._receiverInitComplete)
						{
							_endPoint._exceptionState=EndPoint.EXCEPTION_NORMAL;
							Monitor.PulseAll(_endPoint._receiverInitComplete);
						}
						return true;
					}

					
				}
				else if (evnt == Sender.SESSION_TIMER_EVENT)
				{
					if (_sender._ackMaster)
					{
						// When the session window ends, the master is DONE and any waiter on
						// _senderInitComplete is released.
						_sender._state = Sender.DONE;
						lock (_endPoint._senderInitComplete)
						{
							_endPoint._exceptionState = EndPoint.EXCEPTION_NORMAL;
							Monitor.PulseAll(_endPoint._senderInitComplete);
						}
						return false;
					}
				}
				else if (evnt == Sender.SESSION_ANNOUNCE_TIMER_EVENT)
				{
					// need to acknowledge sender every once in a while
					if (_sender._ackMaster)
					{
						if (_sender._state == Sender.SESSION_OPEN || 
							_sender._state == Sender.UNINITIALIZED)
						{
							return true;
						}
					}
				}
				else if (evnt == Sender.GOT_SESSION_ANNOUNCEMENT)
				{

					if (_sender._ackMaster) return false;


					if (EndPoint.debug4) Log.Message("Initilizing since got session announcement");
					// A session announcement makes a member reinitialize to UNINITIALIZED, then
					// re-advertise immediately.
					handleEvent(Sender.INIT);
					if (EndPoint.debug4) Log.Message("Got SessionAnnouncement?");
					lock (_sender._drSync)
					{

					if (EndPoint.debug2) Log.Message("RMCHKP3: Advanced Ad Timer "+_sender.dumpState());
						_endPoint._adTimer.advanceAdTimer(0);
						return true;
					}
				}
				else if (evnt == Sender.GOT_SESSION_RESET)
				{
					if (_sender._ackMaster) return false;
					if (EndPoint.debug4) Log.Message("Initilizing since got session reset");
					handleEvent(Sender.INIT);
					return true;
				}
				else if (evnt == Sender.GOT_DATA_ACK)
				{
					// Both roles accept data acks only once DONE.
					if (_sender._ackMaster) 
					{
						if (_sender._state == Sender.DONE) return true;
					}
					else
					{
						if (_sender._state == Sender.DONE) return true;
					}

				}
				else if (evnt == Sender.PARENT_DEAD)
				{
					if (_sender._ackMaster) return false;

					if (EndPoint.debug4) Log.Message("Initilizing since parent is dead");
					handleEvent(Sender.INIT);
					return true;
				}
				else if (evnt == Sender.DEAD_PACK)
				{
					if (_sender._ackMaster) return false;
					if (_sender._state == Sender.DONE)
					{
						// A dead pack in DONE schedules member-dead handling for this sender's own
						// ID at once, then reinitializes; the event still returns false.
						MemberDeadTimer mdt = new MemberDeadTimer(_sender,_endPoint,_sender._id);
						mdt.scheduleMemberDead(0);
						if (EndPoint.debug4) Log.Message("Initilizing since got dead pack");
						handleEvent(Sender.INIT);
					}
				}

				// Reached by unknown events and by known events that do not match the current role
				// or state.
				return false;
			}
		}
 

		public Sender _sender;
		public EndPoint _endPoint;
	}
}
