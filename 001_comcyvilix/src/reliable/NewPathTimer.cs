using System;
using System.Threading;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// Per-receiver timer that sets up a direct path (NEW_PATH_ADDING) or removes one
    /// (NEW_PATH_DELETING) by sending unicast probes. Each receiver keeps its own recaller.
    /// </summary>
    public class NewPathTimer : EventHandler
    {
        public Sender _sender;
        public System.Object _recaller;
        public EndPoint _endPoint;

        public uint MAX_DEAD;


        public NewPathTimer(Sender sender, EndPoint endPoint)
        {
            _sender = sender;
            _endPoint = endPoint;
            _recaller = null;
            MAX_DEAD = 100;
        }

        /**
         *
         * sends a probe to the receiver after rto of sender
         * 
         */
        public void handleTimerEvent(System.Object data, long time)
        {
            if (EndPoint.debug) Log.Message("NewpathTimer: handling timer event");
            Receiver receiver = (Receiver)data;
            if (EndPoint.debug4) Log.Message("Handling NewPath Timer " + _sender._seqNo);

            // Until the sender reaches DONE, no probes are sent and the timer is polled again
            // every 200 ms.
            if (_sender._state != Sender.DONE)
            {
                advanceNewPath(receiver, 200); //200ms initial
                return;
            }

            // we should not send/recv a new path to our path.....
            if (_sender._parentID == receiver._id)
            {
                Log.Message("Parent can't have a new path");
                return;
            }

            // This counter is raised on every firing, whatever the state. After MAX_DEAD (100)
            // firings the receiver is given up as not responding.
            receiver._newPathDeadCounter++;

            if (receiver._newPathDeadCounter > MAX_DEAD)
            {
                // no response coming... so over..
                receiver._newPathState = Receiver.NEW_PATH_DONE;
                receiver._newPathSubState = Receiver.NEW_PATH_NO_RESPONSE;
                Receiver self = _endPoint.lookupReceiver(_sender._id);

                // Bit 1 is added to the receiver's position bitmap in the dead report sent to the
                // original sender's retransmit timer.
                self._retranTimer.handleOrigSenderMemberDead(receiver._masterPositionBitMap, receiver._positionBitMap | 1);

                checkForNewPaths();
                if (EndPoint.debug4)
                    Log.Message("new Path receiver: " + receiver._id + " doesn't reply ");
                return;
            }

            if (receiver._newPathState == Receiver.NEW_PATH_ADDING)
            {

                // A direct probe needs both unicast ports and a parent port. A receiver that
                // already has a direct path is skipped. In these cases the method returns without
                // re-arming, so this receiver's timer stops.
                if (receiver._unicastPort == 0 ||
                    receiver._directToSender ||
                    _endPoint._unicastEndPoint._port == 0 ||
                    _sender._parentPort == 0)
                {
                    if (EndPoint.debug4) Log.Message(" This receiver: " + receiver._id + " has a NULL address or ...");
                    return;
                }
                if (EndPoint.debug4)
                    Log.Message("sending a newpathprobe pack to " +
                                receiver.getID() + " Port " +
                                receiver._unicastPort);

                // send them directly...
                try
                {
                    // Path probes carry sequence number 0, so they take no slot in the data
                    // sequence.
                    CyviLixPacket packet = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, receiver._unicastAddress,
                    receiver._unicastPort);
                    uint nullData = 0;
                    DatagramPacket probe = packet.createNewPath(CyviLixPacket.NEW_PATH_PROBE, receiver.getID(), receiver._ttl, _endPoint._unicastEndPoint._port, nullData);
                    _endPoint._unicastEndPoint.send(probe);
                }
                catch (CyviLixRMException e)
                {
                    Log.Error("CyviLix ErrorCode: NPT1001", e);
                }
                // After each probe the timer is re-armed at one RTO until a reply changes the
                // state or the dead counter runs out.
                advanceNewPath(receiver, _sender.getRto());
                return;
            }
            else if (receiver._newPathState == Receiver.NEW_PATH_DELETING)
            {
                // A deletion is only meaningful for a receiver that currently has a direct path.
                if (receiver._unicastPort == 0 ||
                    !(receiver._directToSender))
                    return;
                if (EndPoint.debug4)
                    Log.Message("sending a del pack from " +
                                _sender._id + " to " +
                                _sender._parentID + " for " +
                                receiver.getID() + " on Port " +
                                receiver._unicastPort);
                if (_sender._parentPort == 0)
                {
                    if (EndPoint.debug4)
                        Log.Message("New Path Parent's port or ip is NULL");
                    return;
                } // if parent port

                // nobody should be sending del requests to me....
                try
                {
                    // The delete request goes to the parent, not to the receiver.
                    CyviLixPacket packet = new CyviLixPacket(_sender._id, 0, _sender._sessionID, _sender._parent,
                    _sender._parentPort);
                    uint nullData = 0;
                    DatagramPacket probe = packet.createNewPath(CyviLixPacket.DELETE_PATH_PROBE, receiver._id, receiver._ttl, _endPoint._unicastEndPoint._port, nullData);
                    _endPoint._unicastEndPoint.send(probe);
                }
                catch (CyviLixRMException e)
                {
                    Log.Error("CyviLix ErrorCode: NPT1001", e);
                }
                advanceNewPath(receiver, _sender.getRto());
                return;
            }

            checkForNewPaths();
        }//end handle timer event


        /// <summary>
        /// This method has an empty body, so every call site here that reaches it does nothing
        /// more.
        /// </summary>
        public void checkForNewPaths()
        {
        }//end check for new paths

        public void checkForNewPaths1()
        {

            //not for the parent....
            if (_sender.getID() == _sender._ackMasterID) return;

            //.. even if one new path exists... we should not disturb
            //.. the new path to root or use ttl... at least not now...
            bool overallStatus = true;
            Receiver receiver;

            lock (_endPoint._receiverList.SyncRoot)
            {
                // The lookup result is discarded.
                if (_sender._ackMasterID != 0)
                    _endPoint.lookupReceiver(_sender._ackMasterID);

                try
                {

                    foreach (Receiver tr in _endPoint._receiverList)
                    {
                        receiver = tr;
                        //do not consider the ackmaster as a new path...
                        if (_sender._ackMasterID == receiver._id)
                            continue;

                        if (EndPoint.debug4)
                            Log.Message("Reciever: " + receiver.getID() + " Self: " + _sender.getID()
                                    + " Parent: " + _sender._parentID + " TTL "
                                    + receiver._ttl + " parent's ttl: " + _sender._parentTTL);


                        // Skips self, the parent and receivers that already have a direct path.
                        // Because of this, the later checks for the parent and for a direct path
                        // never match.
                        if (receiver.getID() == _sender.getID() ||
                            receiver.getID() == _sender._parentID ||
                            receiver._directToSender)
                        {
                            continue;
                        }
                        if (receiver._id == _sender._parentID)
                            //already exists as an orig sender
                        {
                            if (EndPoint.debug4)
                                Log.Message("Receiver: " + receiver._id + "Sender is parent.. not sending new path to parent");
                            continue;
                        }


                        {
                            //do not send to receivers new paths near itself
                            //if the nearby.. I will be less than the ttl of the receiver

                            //still one problem... This sender is unable to send the seqno
                            //ackmaster will be hung at a seqno.. but this _sender will be
                            //streaming below the seqno.. maybe ignoring or may be nacking it
                            //the acks could be slow or the ackmaster(origsender) will
                            //find a way to ignore it... this situation occurs cause
                            //data packets has a ttl between (ttl limit- hier_level) and ttl limit..
                            //(ttl limit -3) to (ttl limit) during lossy scenarios...

                            if (receiver._ttl > _sender._parentTTL)
                            {
                                continue;
                            }



                            if (receiver._directToSender)
                            {
                                if (EndPoint.debug4)
                                    Log.Message("Check New Path Reciever: " + receiver.getID() + " Self: " + _sender.getID()
                                            + " Parent: " + _sender._parentID + " TTL "
                                            + receiver._ttl + " parents ttl: " + _sender._parentTTL
                                            + " New path already exists");

                                continue;
                            }


                            if (receiver._newPathState != Receiver.NEW_PATH_DONE)
                            {
                                if (EndPoint.debug4)
                                    Log.Message("Reciever: " + receiver.getID() + " Self: " + _sender.getID()
                                            + " Parent: " + _sender._parentID + " TTL "
                                            + receiver._ttl + " parent's ttl: " + _sender._parentTTL
                                            + " New path timer is already set for this ");

                                continue;
                            }
                            else
                            {
                                // A receiver that ended with a sub-state such as NO_RESPONSE is
                                // not probed again.
                                if (receiver._newPathState == Receiver.NEW_PATH_DONE
                                    && receiver._newPathSubState != Receiver.NEW_PATH_DONE)
                                {
                                    if (EndPoint.debug4)
                                        Log.Message("Reciever: " + receiver.getID() + " Self: " + _sender.getID()
                                                + " Parent: " + _sender._parentID + " TTL "
                                                + receiver._ttl + " parent's ttl: " + _sender._parentTTL
                                                + " New path timer is rejected for this receiver");

                                    continue;

                                }

                                // Once any probe is started, the waiters on _receiverInitComplete
                                // are not pulsed here. They are pulsed only when nothing was
                                // started, or when an error occurs.
                                overallStatus = false;
                                receiver._newPathState = Receiver.NEW_PATH_ADDING;
                                advanceNewPath(receiver, 0);
                                if (EndPoint.debug4)
                                    Log.Message("np adding " + receiver.getID());
                            }//else
                        }
                    }//foreach
                }//try
                catch (Exception err)
                {
                    Log.Message(err.Message);
                    lock (_endPoint._receiverInitComplete)
                    {
                        _endPoint._exceptionState = EndPoint.EXCEPTION_NORMAL;
                        Monitor.PulseAll(_endPoint._receiverInitComplete);
                    }
                }

                if (overallStatus)
                {
                    lock (_endPoint._receiverInitComplete)
                    {
                        _endPoint._exceptionState = EndPoint.EXCEPTION_NORMAL;
                        Monitor.PulseAll(_endPoint._receiverInitComplete);
                    }
                }
            }//end of lock
        }//end of checkForNewPaths


        /// <summary>
        /// The timer is advanced on the receiver's own recaller, and the handle is kept there, so
        /// recall(receiver) cancels the receiver's live timer.
        /// </summary>
        public void advanceNewPath(Receiver receiver, uint timer)
        {
            receiver._newPathTimerRecaller = EventManager.shared().advanceTimer(receiver._newPathTimerRecaller,
                this, receiver, timer);
        }

        public void recall(Receiver receiver)
        {
            receiver._newPathTimerRecaller = EventManager.shared().recallTimer(receiver._newPathTimerRecaller); 
        }
    }//class
}//namespace
