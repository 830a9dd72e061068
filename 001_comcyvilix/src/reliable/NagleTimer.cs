using System;
using com.cyvilix.common;
using System.Net;
using System.Threading;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// Timer-driven batching of small outgoing datagrams for one sender. Buffers are queued until
    /// the batch would exceed EndPoint.MDL or the timer fires, then they go out as one packet
    /// stored in the original sender's window cache.
    /// </summary>
    public class NagleTimer : EventHandler
    {
        public Sender _sender;
        public System.Object _recaller;
        public EndPoint _endPoint;
        public uint _naglePackets;
        public uint _nagleLength;
        public MPQueue _queue;
        public Receiver _origSender;

        public NagleTimer(Sender sender, EndPoint endPoint)
        {
            _sender = sender;
            _endPoint = endPoint;
            // The original sender's receiver entry owns the window, sequence numbers and
            // retransmit timer that every batch and single packet uses.
            _origSender = _endPoint.lookupReceiver(_sender._id);
            _recaller = null;
            _naglePackets = 0;
            _nagleLength = 0;
        }

        public void handleTimerEvent(System.Object data, long time)
        {
            if (EndPoint.debug) Log.Message("Handling Nagle Timer " + _sender._seqNo);
            sendNagleMPQueue();
        }

        public void scheduleNagle(Sender sender, uint timer)
        {
            _recaller = EventManager.shared().checkTimer(_recaller, this, sender, timer);
        }

        public void recall()
        {
            _recaller = EventManager.shared().recallTimer(_recaller); 
        }

        public void sendNagleMPQueue()
        {
            uint i;
           

            // A timer firing after a flush, or a flush with nothing queued, must not use up a
            // sequence number.
            if (_queue == null || _queue.size() == 0)
                return; // nothing to do

            CyviLixPacket packet;

            if (EndPoint.debug) Log.Message("sendNagleMPQueue");

            lock (_origSender._window)
            {             
                // The sequence number is taken under the window lock, so each flushed batch takes
                // exactly one number of its own even if caching then has to wait.
                packet = new CyviLixPacket(_sender._id, _origSender.getNextSeqNo(), _sender._sessionID, _endPoint._address,
                _endPoint._port);

                // prepareNagleRetran is expected to drain the queue. Anything left behind is
                // dropped below so it cannot be sent again inside the next batch.
                packet.prepareNagleRetran(_queue, _nagleLength);

                if (EndPoint.debug) Log.Message("preparenagletran");

                if (_queue.size() > 0)
                {
                    if (EndPoint.debug) Log.Message("BUG. Elements in queue after sending it!");
                    // clear them out
                    for (i = 0; i < _queue.size(); i++)
                    {
                        try
                        {
                            _queue.remove();
                        }
                        catch (Exception err)
                        {
                            //Not able to remove the elements.. let it go
                            Log.Error("CyviLix ErrorCode NGLE1001", err);
                        }
                    }//end for
                }
                // The counters are reset under the same lock as the drain, so checkNagle's size
                // check starts from an empty batch.
                _nagleLength = 0;
                _naglePackets = 0;

                // updateCache returns false while the window is full. The wait is bounded at 5000
                // ms per round and is woken by a pulse on the window, and the loop retries until
                // the packet is cached.
                while (!_origSender.updateCache(packet))
                {
                    try
                    {
                        //recall cache's monitor
                        Monitor.Wait(_origSender._window, 5000);
                    }
                    catch (Exception err)
                    {
                        CyviLixRMException me = new CyviLixRMException("Exception while waiting for a monitor. cyviLix ErrorCode: NT1001" + err.ToString());
                        // A failed wait is treated as fatal. The method returns without the
                        // retransmit check, so the batch stays cached but is not sent from here.
                        _endPoint.throwException(EndPoint.FATAL, me);

                        return;
                    }
                }//end while
            }//end lock
            //now verify and send retran Packet
            _origSender._retranTimer.checkRetran(_sender.getRto());
        }


        /**
         *
         * Sends a single packet and also adds it to the cache of the window
         *
         */
        public void sendPacket(byte[] buff, uint length)
        {
            // Sends one buffer without batching. The length is cut to ushort, so only the low 16
            // bits of a length of 65536 or more reach the packet.
            lock (_origSender._window)
            {
                CyviLixPacket packet = new CyviLixPacket(_sender._id,
                    _origSender.getNextSeqNo(), _sender._sessionID, _endPoint._address,
                    _endPoint._port, buff, 0, (ushort)length, false);
                try
                {
                    // Same bounded wait as the flush path. Here a failed wait is only logged and
                    // the loop keeps retrying.
                    while (!_origSender.updateCache(packet))
                    {
                        try
                        {
                            //recall cache's monitor
                            Monitor.Wait(_origSender._window, 5000);
                        }
                        catch (Exception err)
                        {
                            Log.Error("CyviLix ErrorCode NGLE1002", err);
                        }
                    }
                    //now prepare the packet including session id and the seqno
                    packet.prepareRetran();

                    //we cannot send it out on the net..because it, will again go through
                    //the process of nagle
                }//try
                catch (CyviLixRMException e)
                {
                    _endPoint.throwException(EndPoint.FATAL, e);
                }
            }//end lock
            // An RTO of 0 asks the retransmit timer to check at once, because this path bypasses
            // batching.
            _origSender._retranTimer.checkRetran(0);
        }


        /**
         * Main Nagle algorithm
         * 
         */
        public void checkNagle(byte[] buff, uint length)
        {

            // Any pending flush is cancelled first. It is scheduled again below only if the buffer
            // is queued.
            recall();

            // Batching happens only while the stable sequence number trails the current one by
            // more than 3. When it is closer, the data goes out at once. Both are unsigned, so
            // while _seqNo is below 3 the subtraction wraps to a large value and the test is true.
            if (_origSender._drStableSeqNo < _origSender._seqNo - 3)
            {
                #region yes.. we can do nagle
                //Yes... we can do nagle

                //WE CAN ALWAYS BUFFER BUFFERS UNLESS, REALLY LARGE LENGTH THAT CAN HEAVILY PENALIZE THE SENDING RATE
                //BUT.. EVEN THEN, A APPLICATION CAN DECIDE IF IT NEEDS TO SEND OUT ASAP OR NOT.
                //WE CAN ALSO OFFER CONTROL TO THE APPLICATION BY IMPLICING AN API EVEN A DEFAULT TYPE OF NAGLE PARAMETERS
                //THAT CAN BE CONTROLLED BY THE APPLICATION.
                #endregion
                DatagramPacket dataPacket;
                if (EndPoint.debug)
                    Log.Message("Eligible for nagle Seqno" + _sender._seqNo + " max " + _sender._maxSeqNo);
                // Each queued buffer is counted with 2 bytes of overhead. For example, 3 queued
                // buffers totalling 1000 bytes plus a new 200-byte one give 1000+200+4*2 = 1208,
                // which is compared with MDL. If the batch would overflow, it is flushed before
                // this buffer is added.
                if (_nagleLength + length +
                    (_naglePackets + 1) * 2 > EndPoint.MDL)
                {
                    #region will the queue length exceed MTU
                    // Yikes.. nagle queue may exceed MTU!!
                    // send it out first, then store this datagram
                    if (EndPoint.debug) Log.Message("Flushing nagle");
                    sendNagleMPQueue();
                    #endregion
                }

                #region Add the buffer to the Nagle queue and prepare for sending out
                if (EndPoint.debug) Log.Message("Adding to nagle " + _sender._seqNo);
                // The timer thread flushes the batch and resets the counters under the same lock.
                lock (_origSender._window)
                {
                    _nagleLength += length;
                    _naglePackets++;
                    dataPacket = new DatagramPacket(buff, length);

                    _queue.add(dataPacket);
                }

                // The flush timer is re-armed for one RTO after every add, so a steady stream
                // keeps pushing the flush back until the size limit forces one.
                scheduleNagle(_sender, _sender.getRto());
                if (EndPoint.debug) Log.Message("Scheduling nagle " + _sender._srtt);
                #endregion
            }//if drstable


            else
            {
                #region will not nagle.. this is the last datastream stuff...Blast it out immediately!!!! along with the cache
                //Carpe Diem... root behaviour one does nothing else (nagle) send this out immediately along with the cache
                sendNagleMPQueue();
                // The queue is flushed before the single packet, so batched data keeps lower
                // sequence numbers than the packet sent straight after it.
                sendPacket(buff, length);
                //no need to schedule the nagle.. when OACK comes it is over and if still, application stops..nobody cares.
                #endregion
            }
        }
    }//nagleTimer
}//namespace
