using System;
using System.Net;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{ 
	/// <summary>
	/// Per-peer receive state: _seqNo is the highest in-order seqno, and bit k of _bitMap means
	/// seqNo _seqNo+2+k has arrived out of order.
	/// </summary>
	public class Receiver : Entity
	{
		/*
		 * Fields
		 */

		public MPQueue _dataList = new MPQueue();		// put _dataList.SyncRoot as a lock for
														// accessing the _dataList
		public uint _bitMap;		// current receive window
		public uint _dupacks;		// number of duplicate packets
		
		public System.Net.IPAddress _unicastAddress;	// unicast ip
		public uint _unicastPort;		// unicast port
		public uint _drStableSeqNo;	// seqno of packet member has reliably received
        
		public uint _drNextBitMap;	// next bitmap considering missing packets
		public uint _leastDrStableSeqNo;	// min of drstableseqnos

		public uint _numRetries;

		public uint _positionBitMap;	// position to cache retran request

		public uint _origSenderBitMap;	// original senders position bit

		public DataAckTimer _dataAckTimer;		// sends location reporting AckUps

		public RetranTimer _retranTimer;		// sends nacks to request packets

		public uint _masterPositionBitMap;		// bit map sent to cache ack master 
	
		public uint _lastSentSeqNo;
	
		public uint snd_max;			// highest transmitted byte+1

		public uint _deadBitMap;		// map of members reported dead

		public uint _prevDeadBitMap;	// index for collating member deaths

		public uint _deadCounter;	// counter for deaths

		public uint _deadWaitTime;	// wait time before muliticast deaths

		public uint _deadTimeOut;	// limit on waiting for a block

		public uint _deadSeqNo;		// sequencenumber that member is probably dead

		public byte[] _finalData;		// last pkt.. if receiver is dead..
		public uint _finalLength;	// last pkt length

		public uint _ttl;			// ttl that we r receiving ucast and mcast on

		public bool _directToSender;	// this var is being phased out..

		public object _newPathTimerRecaller;	// object that recalls this event. null when no event was queued.
		public bool _isNewPathReceiver;
		public uint _newPathDeadCounter;		// probes sent out.. after max, we just give up and assume dead path
		public uint _newPathState;
		public uint _newPathSubState;

		public uint _fastRecover;	// seqno that needs to be stable for fastmode

		public uint _fastStable;		// part of fast TCP like recovery

		public uint _fastThresh;		// how many times data is delivered

		public uint _sendHigh;		// part of TCP like fast recovery

		public uint _retranHigh;		// part of TCP like fast recovery

		public bool _forceSend;	// part of TCP like fast recovery

		public uint _bitMapPos;		// part of TCP like fast recovery for what pkt needs stabilization

		public EndPoint _endPoint;

		public Sender _sender;

						// CLASS VARIABLES representing possible new path receiver states:
		public static uint NEW_PATH_OK = 0;
		public static uint NEW_PATH_ADDING = 1;
		public static uint NEW_PATH_ADDED = 2;
		public static uint NEW_PATH_DELETING = 3;
		public static uint NEW_PATH_DONE = 4;
		public static uint NEW_PATH_REJECTED = 5;
		public static uint NEW_PATH_NO_RESPONSE = 6;

		// class statics for packet Advancing Return values..
		public static uint NEED_NACK = 0;
		public static uint PACK_ALREADY_EXISTS = 1;
		public static uint GOT_NEXT = 2;

		public uint acked = (uint)0;

		public uint unacked = (uint)0;

        public Receiver(ushort id, uint seqNo, EndPoint endPoint, Sender sender, uint cacheSize) : base (id, cacheSize, seqNo)
		{
			_retranTimer = new RetranTimer(sender, this, endPoint);
			_dataAckTimer = new DataAckTimer(endPoint, this);
			init(endPoint, sender);
		}

		public void init(EndPoint endPoint, Sender sender)
		{
			_endPoint = endPoint;
			_sender = sender;
			_bitMap = 0x0;
			_dupacks = 0;
			_unicastPort = 0;
			_drStableSeqNo = 0;
			_drNextBitMap = 0;
			_leastDrStableSeqNo = Int32.MaxValue;
			_numRetries = 0;
			_positionBitMap = 0;
			_origSenderBitMap = 0;
			_masterPositionBitMap = 0;
			_lastSentSeqNo = 0;
			snd_max = 0;
			_deadBitMap = 0;
			_prevDeadBitMap = 0;
			_deadCounter = 0;
			_deadTimeOut = 240000;		// 4 mins..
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
		/*
		 * Semantics: assumes sender will synchronize.
		 */
		public uint getNextSeqNo()
		{	
			// Pre-increment, so the first call returns the initial seqNo plus 1.
			return ++_seqNo;
		}
		/*
		 * 
		 * Semantics: assumes synchronization for _bitMap and _seqNo
		 */
		public uint updateSeqNo(uint seqNo)
		{
			lock(_window)
			{

				if(seqNo == _seqNo + 1)
				{
					_seqNo++;
					// The shift slides the window by one; a bit that was set for the next seqno is
					// dropped, not used to advance _seqNo further.
					_bitMap >>= 1;
					return GOT_NEXT;
				}
				else
				{	
					if(exists(seqNo))
						return PACK_ALREADY_EXISTS;
					// An offset of seqNo - _seqNo - 2 uses bit 0 for _seqNo+2, as exists() reads it.
					int difference = (int)(seqNo - _seqNo) - 2;
					// Shifts in C# use only the low 5 bits, so a gap of 34 or more, past the
					// bitmap, is not marked rather than wrapped onto a low bit.
					uint seqMask = (uint)(1 << difference);
					if(difference < 32)
						_bitMap |= seqMask;
					return NEED_NACK;
				}
			}
		}

		public void packUnavailable(uint seqNo)
		{	
			// Skips a seqno that cannot be recovered, but only when it is the next one expected.
			if(seqNo == _seqNo + 1){
				_seqNo++;
				_bitMap >>= 1; 
			}
		}

	
		/*
		 * Semantics - assumes synchronization for _bitMap and _seqNo
		 */
		public bool exists(uint seqNo)
		{
			// Anything at or below _seqNo counts as received, including wrapped or very old
			// numbers.
			if(seqNo <= _seqNo )
				return true;
			int difference = (int)(seqNo - _seqNo) - 2;
			// With the offset seqNo - _seqNo - 2, seqNo _seqNo+3 tests bit 1; the shift uses only
			// the low 5 bits, so a gap of 34 or more, past the bitmap, is not read from a low bit.
			uint seqMask = (uint)(1 << difference);
			return difference < 32 && ((seqMask & _bitMap) == seqMask);
		}
	}
} 
