/*
 * The NagleTimer handles the latency vs. throughput tradeoffs inherent in
 * re-multicasting packets. This is adapted from the TCP Nagle algorithm.
 * Small packets are queued in an MPQueue and sent together in one packet
 * when the Nagle timer pops or when the queue would exceed the maximum
 * datagram length.
 *
 * The basic idea behind a Nagle timer is to wait for other work to do
 * before resending all you have. Using Nagles avoids contention on the network 
 * by not sending small packets.
 *
 */

using System;
using System.Threading;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// Holds back small retransmissions for the original sender and sends them as one packet; the
    /// queue belongs to the original sender's receiver entry.
    /// </summary>
    public class NagleTimer : EventHandler
    {
        /*
        * Fields
        */
        public Sender _sender;
        public object _recaller;
        public EndPoint _endPoint;
        public uint _naglePackets;
        public uint _nagleLength;
        public MPQueue _queue;
        public Receiver _origSender;
        /*
        * Constructor 
        */

        public NagleTimer(Sender sender, EndPoint endPoint)
        {
            _sender = sender;
            _endPoint = endPoint;
            // _origSender is found once at construction, so the original sender's receiver entry
            // has to exist before this timer is built.
            _origSender = _endPoint.lookupReceiver(_sender._id);
            _recaller = null;
            _naglePackets = 0;			// queue has no packets
            _nagleLength = 0;			// queue has no bytes
        }

        public void handleTimerEvent(Object data, long time)
        {
            if (EndPoint.debug) Log.Message("Handling Nagle Timer " + _sender._seqNo);
            sendNagleMPQueue();			// we have a packet to remulticast
        }

        public void scheduleNagle(Sender sender, uint timer)
        {
            // checkTimer gets the earlier recaller, so a pending Nagle timer is replaced rather
            // than duplicated.
            _recaller = EventManager.shared().checkTimer(_recaller, this, sender, timer);
        }

        public void recall()
        {
            _recaller = EventManager.shared().recallTimer(_recaller);
        }
        /*
        * Semantics: the Sender timer thread flushes under the window lock.
        * MPQueue has to be locked (the window) because Receiver thread adds to it.
        */
        public void sendNagleMPQueue()
        {
            // A null or empty queue means there is nothing to flush, so no sequence number is used
            // up.
            if (_queue == null) return;
            if (_queue.size() == 0) return;
            if (EndPoint.debug) Log.Message("sendNagleMPQueue");
            lock (_origSender._window)
            {				// we are in mulitple threads!
                // The sequence number is taken under the lock on _window, as getNextSeqNo expects
                // the caller to synchronize.
                CyviLixPacket nagle = new CyviLixPacket(_sender._id, _origSender.getNextSeqNo(), _sender._sessionID, _endPoint._address, _endPoint._port);
                nagle.prepareNagleRetran(_queue, _nagleLength);	// this creates new packets and adds to cache!
                if (EndPoint.debug) Log.Message("preparenagletran");
                if (_queue.size() > 0)
                {
                    if (EndPoint.debug) Log.Message("BUG. Elements in queue after sending it!");
                    // The loop tests size() again after each remove, so about half the leftover
                    // entries are removed on each pass.
                    for (uint i = 0; i < _queue.size(); i++)
                    {
                        try
                        {
                            _queue.remove();
                        }
                        catch (Exception exc)
                        {
                            Log.Error("CyviLix ErrorCode NGLE1001", exc);
                        }
                    }
                }
                // now reset nagle values
                _nagleLength = 0;
                _naglePackets = 0;
                // need to wait until a slot in cache is available
                while (!_origSender.updateCache(nagle))
                {
                    try
                    {
                        // The wait gives up the window lock for up to 5 s so that acks can free
                        // cache slots, then checks updateCache again.
                        Monitor.Wait(_origSender._window, 5000);
                    }
                    catch (Exception exc)
                    {
                        CyviLixRMException rme = new CyviLixRMException("Exception while waiting for a monitor. cyviLix ErrorCode: NT1001" + exc.ToString());
                        _endPoint.throwException(EndPoint.FATAL, rme);
                        return; // should never happen
                    }
                }
            }
            // Retransmission is armed only after the lock is released, with the sender's current
            // RTO.
            _origSender._retranTimer.checkRetran(_sender.getRto());
        }

        public void sendPacket(byte[] buff, uint length)
        {
            lock (_origSender._window)
            {				// we are in mulitple threads!
                CyviLixPacket packet = new CyviLixPacket(_sender._id, _origSender.getNextSeqNo(), _sender._sessionID, _endPoint._address, _endPoint._port, buff, 0, (ushort)length, false);
                try
                {
                    // need to wait until a slot in cache is available
                    while (!_origSender.updateCache(packet))
                    {
                        try
                        {
                            Monitor.Wait(_origSender._window, 5000);
                        }
                        catch (Exception exc)
                        {
                            Log.Error("CyviLix ErrorCode NGLE1002", exc);
                        }
                    }
                    packet.prepareRetran();
                }
                catch (CyviLixRMException rme)
                {
                    _endPoint.throwException(EndPoint.FATAL, rme);
                }
            }
            // A zero delay makes the retransmit timer fire at once for a packet that was not
            // batched.
            _origSender._retranTimer.checkRetran(0);		// want this to fire right away..0
        }

        public void checkNagle(byte[] buff, uint length)
        {
            // Any pending flush timer is cancelled first; it is scheduled again below only when
            // the packet goes into the batch.
            recall();						// old Timer Event, if it was set..
            /*
            * Sending is delayed only if the stable seqno is more than
            * 3 packets away from the highest seqno in the window..
            *
            * If it's not an eligible packet, we will send everything in the queue,
            * and then send the present packet..
            */
            if (_origSender._drStableSeqNo < _origSender._seqNo - 3)
            {
                if (EndPoint.debug) Log.Message("Eligible for nagle Seqno" + _sender._seqNo + " max " + _sender._maxSeqNo);
                // Every queued packet costs 2 extra length bytes: three queued packets of 100
                // bytes plus a new 100-byte one need 400 + 4*2 = 408 bytes against MDL.
                if (_nagleLength + length + (_naglePackets + 1) * 2 > EndPoint.MDL)	// header of size 2 for each packet.. 16 bit lengths...
                {					// send 'em all!
                    if (EndPoint.debug) Log.Message("Flushing nagle");
                    sendNagleMPQueue();
                }
                if (EndPoint.debug) Log.Message("Adding to nagle " + _sender._seqNo);
                lock (_origSender._window)
                {				// the timer thread flushes and resets these under the same lock
                    _nagleLength += length;
                    _naglePackets++;
                    DatagramPacket p = new DatagramPacket(buff, length);
                    _queue.add(p);
                }
                scheduleNagle(_sender, _sender.getRto());
                if (EndPoint.debug) Log.Message("Scheduling nagle " + _sender._srtt);
            }
            else
            {
                // The queue is flushed first so the batched packets go out before this one.
                sendNagleMPQueue();
                sendPacket(buff, length);
            }
        }
    }
}
