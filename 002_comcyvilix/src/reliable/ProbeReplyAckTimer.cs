/*
 * The ProbeReplyAckTimer sends probe reply acks to the parent by unicast.
 * This is a sender side timer.
 *
 */

using System;
using System.Net;
using System.Net.Sockets;
using com.cyvilix.common;

namespace com.cyvilix.reliable 
{
	public class ProbeReplyAckTimer : EventHandler
	{		
		/*
		 * Fields
		 */
		public Sender _sender;
		public object _recaller;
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
	
		/// <summary>
		/// If the event manager refuses PROBE_REPLY_ACK_TIMER_EVENT, the tick ends without
		/// re-arming, which stops the repeating acks.
		/// </summary>
		public void handleTimerEvent(Object data, long time)
		{	
			if(EndPoint.debug4) Log.Message("ProbeReplyAckTimer: handling timer event");	
			if(!_endPoint._cyvilixEventManager.handleEvent(Sender.PROBE_REPLY_ACK_TIMER_EVENT))
				return;		// racecondition way. Other threads can still destroy this thread

			if(EndPoint.debug4) Log.Message("Sending ProbeReplyAck to: " + _sender._parentPort);
            // Each ack is addressed from the sender's current parent fields, read at every tick,
            // with sequence number 0.
            CyviLixPacket probeReplyAck = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, _sender._parent, _sender._parentPort);
            try
            {
                DatagramPacket packet = probeReplyAck.createProbeReplyAck((uint)_sender._parentTTL);

              _endPoint.unicastSend(packet);   // a unicast prb reply ack...
              packet._data = null; 
              packet = null; 
            }
            catch(CyviLixRMException rme)
            {
                // A failed build or send is reported as fatal, yet the next tick is still
                // scheduled.
                _endPoint.throwException(EndPoint.FATAL, rme);
            }
            // Re-arms itself with 20, so acks repeat until the event manager refuses the event or
            // recall cancels it.
            scheduleProbeReplyAck(20);
        }

		public void scheduleProbeReplyAck(uint timer)
		{	
			// The timer passes this object as its own event data.
			_recaller = EventManager.shared().advanceTimer(_recaller,this,this,timer);
		}


		public void recall()
		{
			_recaller = EventManager.shared().recallTimer(_recaller);

		}
	}
}
