using System;
using com.cyvilix.common;
using System.Net;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// Per-source receive state. _seqNo is the highest in-order sequence number, and bit k of
    /// _bitMap marks seqNo _seqNo+2+k as already received.
    /// </summary>
    public class Receiver : Entity
    {
        public uint _bitMap;
        public uint _dupacks;      //this proves that the receiver really lost a packet
        public IPAddress _unicastAddress;
        public uint _unicastPort;
        public uint _drStableSeqNo;
        public uint _drNextBitMap;
        public uint _leastDrStableSeqNo;
        public uint _numRetries;
        public uint _positionBitMap;
        public uint _origSenderBitMap;
        public DataAckTimer _dataAckTimer;
        public RetranTimer _retranTimer;
        public uint _masterPositionBitMap;
        //_lastSentSeqNo shows the receivers seq number of the sender!!!!
        public uint _lastSentSeqNo;
        public uint snd_max;



        public uint _deadBitMap;          //map of origsenders that have reportedly died
        public uint _prevDeadBitMap;      //to compare it with deadbitmap
        public uint _deadCounter;         //used to determine whether to mark a guy as dead
        public uint _deadWaitTime;        //... at the orig sender or the parent after receiving a dead report
        public uint _deadTimeOut;         //... how much time to wait befor concluding the guy is dead or the report is bogus
        public uint _deadSeqNo;

        public byte[] _finalData;
        public uint _finalLength;

        public uint _ttl;
        public bool _directToSender;
        public System.Object _newPathTimerRecaller;
        public bool _isNewPathReceiver;
        public uint _newPathDeadCounter;

        public uint _newPathState;
        public uint _newPathSubState;
        public static uint NEW_PATH_OK = 0;
        public static uint NEW_PATH_ADDING = 1;
        public static uint NEW_PATH_ADDED = 2;
        public static uint NEW_PATH_DELETING = 3;
        public static uint NEW_PATH_DONE = 4;
        public static uint NEW_PATH_REJECTED = 5;
        public static uint NEW_PATH_NO_RESPONSE = 6;

        public uint _fastRecover;
        public uint _fastStable;
        public uint _fastThresh;
        public uint _sendHigh;
        public uint _retranHigh;
        public bool _forceSend;
        public uint _bitMapPos;

        public com.cyvilix.common.MPQueue _dataList = new com.cyvilix.common.MPQueue();
        public EndPoint _endPoint;
        public Sender _sender;

        public static uint NEED_NACK = 0;
        public static uint PACK_ALREADY_EXISTS = 1;
        public static uint GOT_NEXT = 2;

        public uint acked;
        public uint unacked;

        public Receiver(ushort id, uint seqNo, EndPoint endPoint, Sender sender, uint cacheSize)
            : base(id, cacheSize, seqNo)
        {
            _retranTimer = new RetranTimer(sender, this, endPoint);
            _dataAckTimer = new DataAckTimer(endPoint, this);
            init(endPoint, sender);
        }

        public void init(EndPoint endPoint, Sender sender)
        {
            _endPoint = endPoint;
            _sender = sender;

            _bitMap = 0;
            _dupacks = 0;
            _unicastPort = 0;
            _drStableSeqNo = 0;
            _drNextBitMap = 0;
            // Starts at the largest positive int so the first value it is compared against can
            // replace it.
            _leastDrStableSeqNo = 0x7FFFFFFF;
            _numRetries = 0;
            _positionBitMap = 0;
            _origSenderBitMap = 0;
            _masterPositionBitMap = 0;
            _lastSentSeqNo = 0;
            snd_max = 0;

            _deadBitMap = 0;
            _prevDeadBitMap = 0;
            _deadCounter = 0;

            _deadTimeOut = 240000;
            _deadWaitTime = 0;
            _ttl = 128;
            _directToSender = false;

            _newPathTimerRecaller = null;
            _isNewPathReceiver = false;
            _newPathDeadCounter = 0;

            _newPathState = Receiver.NEW_PATH_DONE;
            _newPathSubState = Receiver.NEW_PATH_DONE;

            _fastRecover = 0;
            _fastStable = 0;
            _fastThresh = 0;
            _sendHigh = 0;
            _retranHigh = 0x44444444;
            _forceSend = false;
            _bitMapPos = 0;
        }

        public uint getNextSeqNo()
        {
            // Pre-increments, so a fresh entry created with seqNo n hands out n+1 first.
            return ++this._seqNo;
        }


        /**
         * called when anything is received from an OG sender...
         */
        public uint updateSeqNo(uint seqNo)
        {
            int offset;
            uint mask;

            lock (_window)
            {
                // An in-order arrival advances _seqNo by one, and shifting the bitmap keeps bit k
                // mapped to _seqNo+2+k.
                if (seqNo == _seqNo + 1) // got the next right one
                {
                    _seqNo++;
                    _bitMap >>= 1;

                    return Receiver.GOT_NEXT;
                }

                // get position in the cache for this packet

                if (exists(seqNo))
                    return Receiver.PACK_ALREADY_EXISTS;

                // The offset is the distance beyond the next expected number. For example, with
                // _seqNo 10, seqNo 14 gives offset 2, so bit 2 is set. An offset of 32 or more
                // lies past the bitmap and marks nothing (C# would wrap the shift count onto a
                // lower bit).
                offset = (int)((int)seqNo - _seqNo - 2);

                //specify position in the bit vector
                mask = (uint)(1 << offset);
                if (offset < 32)
                    _bitMap |= mask;

                return Receiver.NEED_NACK;

            }

        }

        public void packUnavailable(uint seqNo)
        {
            // A packet the source cannot supply is skipped in the same way as an arrival, but only
            // when it is the next expected one.
            if (seqNo == _seqNo + 1) // got the next right one
            {
                _seqNo++;
                _bitMap >>= 1;
            }
        }

        public bool exists(uint seqNo)
        {
            int offset;
            uint mask;

            if (seqNo <= _seqNo)
                return true;

            // Same offset as in updateSeqNo: bit k is tested for seqNo _seqNo+2+k, and a number
            // past bit 31 is not in the bitmap.
            offset = (int)((int)seqNo - _seqNo) - 2;
            mask = (uint)(1 << offset);

            return offset < 32 && ((_bitMap & mask) == mask);
        }

    }
}
