/*
 * Sends a probe-reply-ack to the sender's parent on each timer tick and reschedules itself every
 * 20 ms, until the event manager rejects the timer event. The handle in _recaller links scheduling
 * and recall().
 */
using System;
using System.Net;
using com.cyvilix.common;


namespace com.cyvilix.reliable
{
    public class ProbeReplyAckTimer : EventHandler
    {
        public Sender _sender;
        public System.Object _recaller;
        public IPAddress _address;
        public uint _port;
        public EndPoint _endPoint;


        public ProbeReplyAckTimer(Sender sender, IPAddress address, uint port, EndPoint endPoint)
        {
            _sender = sender;
            _address = address;
            _port = port;
            _endPoint = endPoint;
            _recaller = null;
        }

        public void handleTimerEvent(System.Object data, long time)
        {
            if (EndPoint.debug4) Log.Message("ProbeReplyAckTimer: handling timer event");

            // A rejected event returns before sending or rescheduling, which ends the repeating
            // chain.
            if (!_endPoint._cyvilixEventManager.handleEvent(Sender.PROBE_REPLY_ACK_TIMER_EVENT))
                return;

            // Send ProbeReplyAck to Parent
            if (EndPoint.debug4) Log.Message("Sending ProbeReplyAck to: " + _sender._parentPort);

            // The packet goes to the parent's address and port, with sequence number 0.
            CyviLixPacket packet = new CyviLixPacket(_sender.getID(), 0,
                _sender._sessionID, _sender._parent, _sender._parentPort);

            try
            {
                DatagramPacket reply =
                packet.createProbeReplyAck((uint)_sender._parentTTL);
                _endPoint.unicastSend(reply);
                reply._data = null;
                reply = null;
            }
            catch (CyviLixRMException e)
            {
                // A failure is raised as FATAL, yet the timer is still rescheduled below.
                _endPoint.throwException(EndPoint.FATAL, e);
            }
           
            scheduleProbeReplyAck(20);  // reschedule  in case we have not become DONE;
        }


        public void scheduleProbeReplyAck(uint timer)
        {
            // The returned handle replaces _recaller so recall() can cancel the pending tick; the
            // handler itself is passed as the event data.
            _recaller = EventManager.shared().advanceTimer(_recaller, this, this, timer);
        }


        public void recall()
        {
            _recaller = EventManager.shared().recallTimer(_recaller);
        }
    }//class
}//namespace
