/*
 * This is a Timer that multicasts probes with an increasing TTL to join the 
 * RM session. It does not send out probes if the event manager does not
 * accept the probe timer event.
 * 
 */
using System;
using System.Net;
using System.Net.Sockets;
using com.cyvilix.common;
namespace com.cyvilix.reliable
{
    public class ProbeTimer : EventHandler
    {
        /*
        * Fields - no defaults, set in constructor.
        */

        public Sender _sender;
        public object _recaller;
        public EndPoint _endPoint;

        public ProbeTimer(Sender sender, EndPoint endPoint)
        {
            _sender = sender;
            _endPoint = endPoint;
            _recaller = null;
        }


        /// <summary>
        /// Each accepted tick multicasts a probe with TTL _levelTTL and then raises it by one, so
        /// the search radius grows by one hop every 300 ms.
        /// </summary>
        public void handleTimerEvent(object data, long time)
        {
            if (EndPoint.debug) Log.Message("ProbeTimer: handling timer event");

            if (!_endPoint._cyvilixEventManager.handleEvent(Sender.PROBE_TIMER_EVENT))
                return;	 // low probability
            /*
            * This Probe and the corresponding ProbeReply will have a global TTL of
            * sender._levelTTL. 
            */

            if (_sender._levelTTL > _endPoint.MAX_TTL && !_endPoint._cyvilixEventManager.handleEvent(Sender.PROBE_TIMEOUT))
                return;

            if (EndPoint.debug4) Log.Message(" Sending probe: with ttl " + _sender._levelTTL);
            if (EndPoint.debug2) Log.Message("RMCHKP6: Sending probe. State: " + _sender.dumpState());

            CyviLixPacket probe = new CyviLixPacket(_sender._id,
                                                            0,
                                                            _sender._sessionID,
                                                            _endPoint._address,                                                            _endPoint._port);

            try
            {
                DatagramPacket packet = probe.createProbe((uint)_sender._levelTTL, _endPoint._unicastEndPoint._port, _sender._treeLevel);
                                // Casting through ushort keeps only the low 16 bits of the TTL.
                                _endPoint.send(packet, (uint)(ushort)_sender._levelTTL);
                packet._data = null;
                packet = null;
                // The TTL goes up only after a send without error; after an exception the same
                // TTL is probed again at the next tick.
                _sender._levelTTL++;
            }
            catch (Exception e)
            {
                if (EndPoint.debug6) Log.Error("CyviLix ErrorCode: PRBT1001", e);
            }
            scheduleProbe(_sender, 300);
        }

        public void scheduleProbe(Sender sender, System.Int32 timer)
        {
            _recaller = EventManager.shared().checkTimer(_recaller, this, sender, timer);
        }

        public void recall()
        {
            // The result is thrown away, so _recaller keeps its stale value, unlike in the other
            // timers.
            EventManager.shared().recallTimer(_recaller);
        }

    }
}
