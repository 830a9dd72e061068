/*
 * The NewPathTimer sends new path probes from heard of receivers directly back sender. 
 * This sends a UDP unicast packet back to sender from new path receiver. Sender responds to this with
 * an unsolicited NACK repair data, which sets this up as a direct to sender receiver(i.e. a new path receiver)
 *
 */
using System;
using System.Threading;
using com.cyvilix.common;
namespace com.cyvilix.reliable
{
    /// <summary>
    /// One handler serves every receiver: each receiver keeps its own recaller and is passed back
    /// as the event data, so probes for different receivers are paced independently.
    /// </summary>
    public class NewPathTimer : EventHandler
    {
        /*
        * Fields
        */
        public Sender _sender;
        public object _recaller;
        public EndPoint _endPoint;
        /// <summary>
        /// Ticks allowed after the sender reaches DONE; a receiver is given up only when its
        /// counter exceeds this, so with 100 on the 101st tick.
        /// </summary>
        public uint MAX_DEAD;

        public NewPathTimer(Sender sender, EndPoint endPoint)
        {
            _sender = sender;
            _endPoint = endPoint;
            _recaller = null;
            MAX_DEAD = 100;
        }

        /// <summary>
        /// Drives one receiver's new path state per tick: until the sender is DONE it only re-arms
        /// at 200; afterwards it counts the tick, gives up past MAX_DEAD, or sends an add or delete
        /// probe and re-arms at the sender's RTO.
        /// </summary>
        public void handleTimerEvent(Object data, long time)
        {
            if (EndPoint.debug) Log.Message("NewpathTimer: handling timer event");
            Receiver receiver = (Receiver)data;
            if (EndPoint.debug4) Log.Message("Handling NewPath Timer " + _sender._seqNo);
            if (_sender._state != Sender.DONE)
            {
                advanceNewPath(receiver, 200); // suitor for a tree should not go here
                return;
            }
            // The parent is never given a new path, and its timer is not re-armed here.
            if (_sender._parentID == receiver._id)
            {
                Log.Message("Parent can't have a new path");
                return;
            }
            // The counter grows on every tick after DONE, whether or not a probe goes out.
            receiver._newPathDeadCounter++;
            if (receiver._newPathDeadCounter > MAX_DEAD)
            {
                // Giving up marks the path finished with no response and tells the origin sender's
                // retransmit timer of the dead member through its bitmaps, with bit 0 of the
                // position map forced on; no further tick is scheduled.
                receiver._newPathState = Receiver.NEW_PATH_DONE;
                receiver._newPathSubState = Receiver.NEW_PATH_NO_RESPONSE;
                Receiver origSender = _endPoint.lookupReceiver(_sender._id);
                origSender._retranTimer.handleOrigSenderMemberDead(receiver._masterPositionBitMap, receiver._positionBitMap | 1);
                checkForNewPaths();
                if (EndPoint.debug4) Log.Message("new Path receiver: " + receiver._id + " doesn't reply ");
            }
            else
            {
                if (receiver._newPathState == Receiver.NEW_PATH_ADDING)
                {
                    // Without the receiver's unicast port, our own unicast port or the parent
                    // port, or if the receiver already goes direct to the sender, no probe is sent
                    // and the timer is left unarmed.
                    if (receiver._unicastPort == 0 || receiver._directToSender || _endPoint._unicastEndPoint._port == 0 || _sender._parentPort == 0)
                    {
                        if (EndPoint.debug4) Log.Message(" This receiver: " + receiver._id + " has a NULL address or ...");
                    }
                    else
                    {
                        if (EndPoint.debug4) Log.Message("sending a newpathprobe pack to " + receiver.getID() + " Port " + receiver._unicastPort);
                        try
                        {
                            // Probes use sequence number 0 and go by unicast straight to the
                            // receiver, not to the group.
                            CyviLixPacket unicast = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, receiver._unicastAddress, receiver._unicastPort);
                            // This flag is passed by value and is never read afterwards.
                            uint nullData = 0;
                            // The probe names the receiver and its TTL and carries our own unicast
                            // port.
                            DatagramPacket packet = unicast.createNewPath(CyviLixPacket.NEW_PATH_PROBE, receiver.getID(), receiver._ttl, _endPoint._unicastEndPoint._port, nullData);
                            _endPoint._unicastEndPoint.send(packet);
                        }
                        catch (CyviLixRMException rme)
                        {
                            Log.Error("CyviLix ErrorCode: NPT1001", rme);
                        }
                        // Re-armed at the RTO even when building or sending the probe threw, so
                        // the probe repeats each RTO until the state leaves ADDING or MAX_DEAD is
                        // passed.
                        advanceNewPath(receiver, _sender.getRto());
                    }
                }
                else
                {
                    if (receiver._newPathState == Receiver.NEW_PATH_DELETING)
                    {
                        // Deleting applies only to a receiver that goes direct to the sender and
                        // has a unicast port; otherwise the tick ends with no re-arm.
                        if (receiver._unicastPort == 0 || !receiver._directToSender)
                        {
                            return;
                        }
                        if (EndPoint.debug4) Log.Message("sending a del pack from " + _sender._id + " to " + _sender._parentID + " for " + receiver.getID() + " on Port " + receiver._unicastPort);
                        if (_sender._parentPort == 0)
                        {
                            if (EndPoint.debug4) Log.Message("New Path Parent's port or ip is NULL");
                        }
                        else
                        {
                            try
                            {
                                // The delete probe goes to our parent, not to the receiver, and
                                // names the receiver whose path is removed.
                                CyviLixPacket unicast = new CyviLixPacket(_sender._id, 0, _sender._sessionID, _sender._parent, _sender._parentPort);
                                uint nullData = 0;
                                DatagramPacket packet = unicast.createNewPath(CyviLixPacket.DELETE_PATH_PROBE, receiver._id, receiver._ttl, _endPoint._unicastEndPoint._port, nullData);
                                _endPoint._unicastEndPoint.send(packet);
                            }
                            catch (CyviLixRMException rme)
                            {
                                Log.Error("CyviLix ErrorCode: NPT1001", rme);
                            }
                            advanceNewPath(receiver, _sender.getRto());
                        }
                    }
                    else
                    {
                        // Any other state gets no probe and no re-arm here.
                        checkForNewPaths();
                    }
                }
            }
        }

        public void checkForNewPaths()
        {
        }

        /// <summary>
        /// Starts add probing for each eligible receiver under the receiver list lock, then wakes
        /// threads waiting on _receiverInitComplete when none was started or the scan threw.
        /// </summary>
        public void checkForNewPaths1()
        {
            // The ack master never starts new paths.
            if (_sender.getID() == _sender._ackMasterID) return;
            Boolean waitFlag = true;
            lock (_endPoint._receiverList.SyncRoot)
            {
                if (_sender._ackMasterID != 0)
                {
                    _endPoint.lookupReceiver(_sender._ackMasterID);
                }
                try
                {
                    foreach (Receiver receiver in _endPoint._receiverList)
                    {
                        // Skipped: the ack master, ourselves, our parent, receivers already direct
                        // to the sender, and receivers whose TTL is above the parent's TTL.
                        if (_sender._ackMasterID == receiver._id) { continue; }
                        if (EndPoint.debug4) Log.Message("Reciever: " + receiver.getID() + " Self: " + _sender.getID() + " Parent: " + _sender._parentID + " TTL " + receiver._ttl + " parent's ttl: " + _sender._parentTTL);
                        if (receiver.getID() == _sender.getID() || receiver.getID() == _sender._parentID || receiver._directToSender)
                        {
                            continue;
                        }
                        else if (receiver._id == _sender._parentID)
                        {
                            if (EndPoint.debug4) Log.Message("Receiver: " + receiver._id + "Sender is parent.. not sending new path to parent");
                        }
                        else if ((uint)receiver._ttl > _sender._parentTTL)
                        {
                            continue;
                        }
                        else if (receiver._directToSender)
                        {
                            if (EndPoint.debug4) Log.Message("Check New Path Reciever: " + receiver.getID() + " Self: " + _sender.getID() + " Parent: " + _sender._parentID + " TTL " + receiver._ttl + " parents ttl: " + _sender._parentTTL + " New path already exists");
                        }
                        else if (receiver._newPathState != Receiver.NEW_PATH_DONE)
                        {
                            // A state other than DONE means this receiver's timer is already
                            // running.
                            if (EndPoint.debug4) Log.Message("Reciever: " + receiver.getID() + " Self: " + _sender.getID() + " Parent: " + _sender._parentID + " TTL " + receiver._ttl + " parent's ttl: " + _sender._parentTTL + " New path timer is already set for this ");
                        }
                        else if (receiver._newPathState == Receiver.NEW_PATH_DONE && receiver._newPathSubState != Receiver.NEW_PATH_DONE)
                        {
                            // DONE with a sub state other than DONE, such as NO_RESPONSE after
                            // MAX_DEAD, is not retried.
                            if (EndPoint.debug4) Log.Message("Reciever: " + receiver.getID() + " Self: " + _sender.getID() + " Parent: " + _sender._parentID + " TTL " + receiver._ttl + " parent's ttl: " + _sender._parentTTL + " New path timer is rejected for this receiver");
                        }
                        else
                        {
                            waitFlag = false;
                            // Delay 0 arms this receiver's first tick; handleTimerEvent then sends
                            // NEW_PATH_PROBE while the state stays ADDING.
                            receiver._newPathState = Receiver.NEW_PATH_ADDING;
                            advanceNewPath(receiver, 0);
                            if (EndPoint.debug4) Log.Message("np adding " + receiver.getID());
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Message(e.Message);
                    // After an exception the rest of the list is not scanned, but waiters are
                    // still released with a normal state.
                    lock (_endPoint._receiverInitComplete)
                    {
                        _endPoint._exceptionState = EndPoint.EXCEPTION_NORMAL;
                        Monitor.PulseAll(_endPoint._receiverInitComplete);
                    }
                }
                // When any receiver was started, the waiters are not pulsed here.
                if (waitFlag)
                {
                    // This lock is taken while the receiver list lock is held, so code holding
                    // _receiverInitComplete must not then take the list lock.
                    lock (_endPoint._receiverInitComplete)
                    {
                        _endPoint._exceptionState = EndPoint.EXCEPTION_NORMAL;
                        Monitor.PulseAll(_endPoint._receiverInitComplete);
                    }
                }
            }
        }

        /// <summary>
        /// Arms or re-arms this receiver's tick after timer, passing the receiver as event data for
        /// handleTimerEvent.
        /// </summary>
        public void advanceNewPath(Receiver receiver, uint timer)
        {
            // The returned recaller goes into the receiver's own _newPathTimerRecaller, which
            // recall() reads.
            receiver._newPathTimerRecaller = EventManager.shared().advanceTimer(receiver._newPathTimerRecaller, this, receiver, timer);
        }

        /// <summary>
        /// Cancels this receiver's pending tick and keeps the value returned by recallTimer.
        /// </summary>
        public void recall(Receiver receiver)
        {
            receiver._newPathTimerRecaller = EventManager.shared().recallTimer(receiver._newPathTimerRecaller);
        }
    }
}
