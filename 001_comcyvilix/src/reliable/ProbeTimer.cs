using System;
using com.cyvilix.common;


namespace com.cyvilix.reliable
{
    /// <summary>
    /// Expanding-ring probe. Each firing multicasts a probe at _levelTTL, then raises the TTL by
    /// one and fires again after 300 ms.
    /// </summary>
    public class ProbeTimer : EventHandler
    {
        public Sender _sender;
        public System.Object _recaller;
        public EndPoint _endPoint;


        public ProbeTimer(Sender sender, EndPoint endPoint)
        {
            _sender = sender;
            _endPoint = endPoint;
            _recaller = null;
        }


        public void handleTimerEvent(System.Object data, long time)
        {
            if (EndPoint.debug) Log.Message("ProbeTimer: handling timer event");

            if (!_endPoint._cyvilixEventManager.handleEvent(Sender.PROBE_TIMER_EVENT))
                return;

            // Send Probe with new TTL
            if (_sender._levelTTL > (uint)_endPoint.MAX_TTL)
            {
                // no guys in the tree.. speak out directly on the channel
                // send this info up the chain

                if (!_endPoint._cyvilixEventManager.handleEvent(Sender.PROBE_TIMEOUT))
                    return;
            }


            // increment level and prepare packet;
            if (EndPoint.debug4) Log.Message(" Sending probe: with ttl " + _sender._levelTTL);

            if (EndPoint.debug2) Log.Message("RMCHKP6: Sending probe. State: " + _sender.dumpState());
            CyviLixPacket packet = new CyviLixPacket(_sender._id, 0,
                _sender._sessionID, _endPoint._address,
                _endPoint._port);

            try
            {
                DatagramPacket probe = packet.createProbe((uint)_sender._levelTTL, _endPoint._unicastEndPoint._port, _sender._treeLevel);
                //will do the multicast and the unicast messages inside the send
                _endPoint.send(probe, (ushort)_sender._levelTTL);
                probe._data = null;
                probe = null;
                // The TTL increment happens only when the send succeeds. An error is logged only
                // at debug6, and the same TTL is probed again at the next tick.
                _sender._levelTTL++;
            }//end try
            catch (Exception e)
            {
                if (EndPoint.debug6) Log.Error("CyviLix ErrorCode: PRBT1001", e);
            }
            scheduleProbe(_sender, 300);
        }//end handleTimerEvent


        public void scheduleProbe(Sender sender, int timer)
        {
            _recaller = EventManager.shared().checkTimer(_recaller, this, sender, timer);
        }

        public void recall()
        {
            // The returned handle is not stored back into _recaller.
            EventManager.shared().recallTimer(_recaller); 
        }
    }
}//namespace
