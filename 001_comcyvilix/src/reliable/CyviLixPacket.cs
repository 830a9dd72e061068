using System;
using System.Net;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
	/// <summary>
	/// A cyviLixRM packet and its wire format. Each packet starts with a 20-byte header
	/// (EndPoint.MTU_MDL_DIFF), numbers in network byte order:
	///   0 flags: the type in the low byte (MASK), ACK_FOR_ORIG_SENDER, PACK_NO_END, NAGLE above
	///   2 sender id, 4 seqno, 8 session id, 10 original sender, 12 time stamp (tSval),
	///   16 sender's unicast port (ackPort), 18 second level flags, 19 max tree level.
	/// The payload starts at byte 20. DATA carries the user data; a NAGLE packet starts it with
	/// the number of batched buffers and their ushort sizes. SESSION_ANNOUNCEMENT carries the
	/// host list. Every other type carries the CONTROL_LENGTH bytes written by writeControl.
	/// </summary>
	public class CyviLixPacket
	{
		/// <summary>
		/// Selects the packet type; the flag bits above it are masked off by every type test.
		/// </summary>
		public const ushort MASK = 0x00FF;
		public const ushort DATA = 1;
		public const ushort DATA_ACK = 2;
		public const ushort DATA_FACK2 = 3;
		public const ushort PACK_UNAVAILABLE = 4;
		public const ushort PROBE = 5;
		public const ushort PROBE_REPLY = 6;
		public const ushort PROBE_REPLY_ACK = 7;
		public const ushort PROBE_REPLY_ACK_REPLY = 8;
		public const ushort SENDER_AD = 9;
		public const ushort SENDER_AD_REPLY = 10;
		public const ushort SESSION_ANNOUNCEMENT = 11;
		// A MEMBER_DEAD sent back by unicast is the ack of a multicast one.
		public const ushort MEMBER_DEAD = 12;
		public const ushort PING = 13;
		public const ushort PING_REPLY = 14;
		public const ushort NEW_PATH_PROBE = 15;
		public const ushort NEW_PATH_PROBE_REPLY = 16;
		public const ushort NEW_PATH_PROBE_REPLY_ACK = 17;
		public const ushort DELETE_PATH_PROBE = 18;
		public const ushort DELETE_PATH_PROBE_REPLY = 19;
		public const ushort SENDER_NOTIFICATION_OF_INIT_COMPLETE = 20;
		public const ushort SENDER_NOTIFICATION_OF_INIT_COMPLETE_ACK = 21;

		public const ushort ACK_FOR_ORIG_SENDER = 0x0100;
		public const ushort PACK_NO_END = 0x0200;
		public const ushort NAGLE = 0x0400;

		public const byte NEED_IMMEDIATE_ACK = 1;
		public const byte LOGGING_ON = 2;
		public const byte LOGGING_OFF = 4;

		/// <summary>
		/// The control block's 33 bytes are six uints (24), four ushorts (8) and the accepted byte
		/// (1).
		/// </summary>
		public const ushort CONTROL_LENGTH = 33;

		public ushort _flags;
		public ushort _senderID;
		public uint _seqNo;
		public ushort _sessionID;
		public ushort _origSender;
		public uint _tSval;
		public uint _ackPort;
		public byte _secondLevelFlags;
		public ushort _maxLevel;

		public uint _probeTTL;
		public uint _lastStableSeqNo;
		public uint _drStableSeqNo;
		public uint _bitMap;
		public uint _newPathFlag;
		public uint _ackMasterConflictFlag;
		public ushort _treeLevel;
		public ushort _ackMasterID;
		public ushort _deadID;
		public ushort _newPathId;
		public bool _accepted;

		public bool _packNoEnd;
		public bool _nagle;
		public bool _ackForOrigSender;
		public bool _fack2;
		public uint _naglePackets;

		public byte[] _data;		// user data to send, or a received host list
		public uint _offset;		// where the data starts in _data (sending) or _finalData (received)
		public ushort _dataLength;
		public byte[] _finalData;	// the packet as it goes on the wire
		public IPAddress _address;
		public uint _port;

		public CyviLixPacket(DatagramPacket packet)
		{
			byte[] b = packet._data;
			_finalData = b;
			_address = packet._address;
			_port = packet._port;
			_flags = extractUshort(b, 0);
			_senderID = extractUshort(b, 2);
			_seqNo = get(b, 4, 4);
			_sessionID = extractUshort(b, 8);
			_origSender = extractUshort(b, 10);
			_tSval = get(b, 12, 4);
			// Two bytes on the wire, so only ports up to 65535 survive.
			_ackPort = extractUshort(b, 16);
			_secondLevelFlags = b[18];
			// One byte on the wire, so only levels 0 to 255 survive the round trip.
			_maxLevel = b[19];
			_packNoEnd = (_flags & PACK_NO_END) != 0;
			_nagle = (_flags & NAGLE) != 0;
			_ackForOrigSender = (_flags & ACK_FOR_ORIG_SENDER) != 0;
			_fack2 = (_flags & MASK) == DATA_FACK2;
			_offset = EndPoint.MTU_MDL_DIFF;
			// The payload length is the datagram length less the header: a 53-byte control packet
			// gives 33.
			_dataLength = (ushort)(packet._length - EndPoint.MTU_MDL_DIFF);
			// A received DATA packet keeps its payload in _finalData at _offset; _data stays null.
			if (isRetransmission()) {
				if (_nagle) {
					// A NAGLE packet's count is read, and _offset moves on to its table of sizes.
					_naglePackets = extractUshort(b, _offset);
					_offset += 2;
				}
			} else if ((_flags & MASK) == SESSION_ANNOUNCEMENT) {
				if (_dataLength > 0) {
					_data = new byte[_dataLength];
					Array.Copy(b, _offset, _data, 0, _dataLength);
				}
			} else {
				// Every other type is read as the 33-byte control block, so the datagram must hold
				// at least 53 bytes.
				uint c = _offset;
				_probeTTL = get(b, c, 4);
				_lastStableSeqNo = get(b, c + 4, 4);
				_drStableSeqNo = get(b, c + 8, 4);
				_bitMap = get(b, c + 12, 4);
				_newPathFlag = get(b, c + 16, 4);
				_ackMasterConflictFlag = get(b, c + 20, 4);
				_treeLevel = extractUshort(b, c + 24);
				_ackMasterID = extractUshort(b, c + 26);
				_deadID = extractUshort(b, c + 28);
				_newPathId = extractUshort(b, c + 30);
				_accepted = b[c + 32] != 0;
			}
		}

		/// <summary>
		/// The time is stamped here; _flags stays 0 until a create or prepare call sets it.
		/// </summary>
		public CyviLixPacket(ushort sender, uint seqNo, ushort sessionID, IPAddress address, uint port)
		{
			_senderID = sender;
			_seqNo = seqNo;
			_sessionID = sessionID;
			_address = address;
			_port = port;
			_tSval = CyviLixClock.ticks();
		}

		public CyviLixPacket(ushort sender, uint seqNo, ushort sessionID, IPAddress address, uint port,
			byte[] buf, uint offset, ushort length, bool packNoEnd) : this(sender, seqNo, sessionID, address, port)
		{
			// The sender's own data names itself as the original sender.
			_origSender = sender;
			_data = buf;
			_offset = offset;
			_dataLength = length;
			_packNoEnd = packNoEnd;
			_flags = (ushort)(DATA | (packNoEnd ? PACK_NO_END : 0));
		}

		public ushort getSenderID() { return _senderID; }
		public uint getSeqNo() { return _seqNo; }

		public bool isRetransmission() { return (_flags & MASK) == DATA; }
		public bool isDataAck() { return (_flags & MASK) == DATA_ACK; }
		public bool isPackUnavailable() { return (_flags & MASK) == PACK_UNAVAILABLE; }
		public bool isProbe() { return (_flags & MASK) == PROBE; }
		public bool isProbeReply() { return (_flags & MASK) == PROBE_REPLY; }
		public bool isProbeReplyAck() { return (_flags & MASK) == PROBE_REPLY_ACK; }
		public bool isSenderAd() { return (_flags & MASK) == SENDER_AD; }
		public bool isSenderAdReply() { return (_flags & MASK) == SENDER_AD_REPLY; }
		public bool isMemberDead() { return (_flags & MASK) == MEMBER_DEAD; }
		public bool isAckForOrigSender() { return _ackForOrigSender; }

		/// <summary>
		/// Copies the data into a packet of its own, so the caller's buffer may be reused.
		/// </summary>
		public void prepareRetran()
		{
			// _finalData is sized to header plus data only, so the datagram carries no trailing
			// bytes.
			_finalData = new byte[EndPoint.MTU_MDL_DIFF + _dataLength];
			Array.Copy(_data, _offset, _finalData, EndPoint.MTU_MDL_DIFF, _dataLength);
			writeHeader();
		}

		/// <summary>
		/// Drains the queued buffers into one NAGLE data packet.
		/// </summary>
		public void prepareNagleRetran(MPQueue queue, uint nagleLength)
		{
			// Layout: 20-byte header, 2-byte count, one 2-byte size per buffer, then the buffers.
			// Two buffers of 100 and 50 bytes with nagleLength 150 give _dataLength 2 + 4 + 150 =
			// 156 and 176 bytes in all.
			_flags = DATA | NAGLE;
			_origSender = _senderID;
			_naglePackets = (uint)queue.size();
			_offset = EndPoint.MTU_MDL_DIFF + 2u;
			// nagleLength must be the sum of the queued lengths; the ushort cast keeps only the
			// low 16 bits of the total.
			_dataLength = (ushort)(2 + 2 * _naglePackets + nagleLength);
			_finalData = new byte[EndPoint.MTU_MDL_DIFF + _dataLength];
			put(_finalData, EndPoint.MTU_MDL_DIFF, _naglePackets, 2);
			// Buffers start after the size table, at byte 22 + 2 * count.
			uint pos = _offset + 2 * _naglePackets;
			for (uint j = 0; j < _naglePackets; j++) {
				DatagramPacket p = (DatagramPacket)queue.remove();
				// Each size goes out as 2 bytes, so a buffer longer than 65535 bytes is not
				// described correctly.
				put(_finalData, _offset + 2 * j, p._length, 2);
				Array.Copy(p._data, 0, _finalData, pos, p._length);
				pos += p._length;
			}
			writeHeader();
		}

		public DatagramPacket createRetran()
		{
			return createRetran(false);
		}

		/// <summary>
		/// Stamps the current sender, flags and time into a prepared packet for (re)sending.
		/// </summary>
		public DatagramPacket createRetran(bool needImmediateAck)
		{
			// The header is rewritten so each send carries a fresh time stamp and the current
			// fields.
			_tSval = CyviLixClock.ticks();
			writeHeader();
			if (needImmediateAck)
				_finalData[18] |= NEED_IMMEDIATE_ACK;
			return toDatagram();
		}

		public DatagramPacket createDataAck(ushort from, uint seqNo, uint drStableSeqNo, uint bitMap, uint tSval, bool ackForOrigSender)
		{
			_origSender = from;
			_lastStableSeqNo = seqNo;
			_drStableSeqNo = drStableSeqNo;
			_bitMap = bitMap;
			// The ack echoes the time stamp it was given rather than the current time.
			_tSval = tSval;
			return createControl((ushort)(DATA_ACK | (ackForOrigSender ? ACK_FOR_ORIG_SENDER : 0)));
		}

		public DatagramPacket createPackUnavailable(ushort origSender, uint drStableSeqNo)
		{
			_origSender = origSender;
			_drStableSeqNo = drStableSeqNo;
			return createControl(PACK_UNAVAILABLE);
		}

		public DatagramPacket createProbe(uint ttl, uint port, ushort treeLevel)
		{
			_probeTTL = ttl;
			_ackPort = port;
			_treeLevel = treeLevel;
			return createControl(PROBE);
		}

		public DatagramPacket createProbeReply(uint probeTTL, uint port, uint ackFlag, ushort treeLevel, ushort ackMasterID)
		{
			_probeTTL = probeTTL;
			_ackPort = port;
			_ackMasterConflictFlag = ackFlag;
			_treeLevel = treeLevel;
			_ackMasterID = ackMasterID;
			return createControl(PROBE_REPLY);
		}

		public DatagramPacket createProbeReplyAck(uint ttl)
		{
			_probeTTL = ttl;
			return createControl(PROBE_REPLY_ACK);
		}

		public DatagramPacket createProbeReplyAckReply(bool accepted)
		{
			_accepted = accepted;
			return createControl(PROBE_REPLY_ACK_REPLY);
		}

		public DatagramPacket createSenderAd(uint port)
		{
			_ackPort = port;
			return createControl(SENDER_AD);
		}

		/// <param name="id">the id the ack master gives the new member</param>
		public DatagramPacket createSenderAdReply(ushort id, uint port)
		{
			_origSender = id;
			_ackPort = port;
			return createControl(SENDER_AD_REPLY);
		}

		public DatagramPacket createMemberDead(ushort id)
		{
			_deadID = id;
			return createControl(MEMBER_DEAD);
		}

		public DatagramPacket createMemberDeadAck()
		{
			// Same type as MEMBER_DEAD; it carries whatever _deadID the object still holds.
			return createControl(MEMBER_DEAD);
		}

		public DatagramPacket createPing()
		{
			return createControl(PING);
		}

		public DatagramPacket createPingReply()
		{
			return createControl(PING_REPLY);
		}

		public DatagramPacket createNewPath(ushort type, ushort newPathId, uint ttl, uint port, uint newPathFlag)
		{
			_newPathId = newPathId;
			_probeTTL = ttl;
			_ackPort = port;
			_newPathFlag = newPathFlag;
			return createControl(type);
		}

		public DatagramPacket createSenderNotification(ushort type, uint port)
		{
			_ackPort = port;
			return createControl(type);
		}

		public DatagramPacket createSessionAnnouncement(uint port, ushort maxLevel, byte[] hostnames)
		{
			_flags = SESSION_ANNOUNCEMENT;
			_ackPort = port;
			_maxLevel = maxLevel;
			// With no host list the packet is header-only, and a receiver leaves _data null.
			_dataLength = (ushort)(hostnames == null ? 0 : hostnames.Length);
			_finalData = new byte[EndPoint.MTU_MDL_DIFF + _dataLength];
			if (hostnames != null)
				Array.Copy(hostnames, 0, _finalData, EndPoint.MTU_MDL_DIFF, _dataLength);
			writeHeader();
			return toDatagram();
		}

		public static ushort extractUshort(byte[] b, uint pos)
		{
			return (ushort)get(b, pos, 2);
		}

		DatagramPacket createControl(ushort flags)
		{
			// Every control field is written from the object's current state, so values set by
			// earlier create calls on the same object go out again.
			_flags = flags;
			_dataLength = CONTROL_LENGTH;
			_finalData = new byte[EndPoint.MTU_MDL_DIFF + CONTROL_LENGTH];
			writeHeader();
			uint c = EndPoint.MTU_MDL_DIFF;
			put(_finalData, c, _probeTTL, 4);
			put(_finalData, c + 4, _lastStableSeqNo, 4);
			put(_finalData, c + 8, _drStableSeqNo, 4);
			put(_finalData, c + 12, _bitMap, 4);
			put(_finalData, c + 16, _newPathFlag, 4);
			put(_finalData, c + 20, _ackMasterConflictFlag, 4);
			put(_finalData, c + 24, _treeLevel, 2);
			put(_finalData, c + 26, _ackMasterID, 2);
			put(_finalData, c + 28, _deadID, 2);
			put(_finalData, c + 30, _newPathId, 2);
			_finalData[c + 32] = (byte)(_accepted ? 1 : 0);
			return toDatagram();
		}

		void writeHeader()
		{
			put(_finalData, 0, _flags, 2);
			put(_finalData, 2, _senderID, 2);
			put(_finalData, 4, _seqNo, 4);
			put(_finalData, 8, _sessionID, 2);
			put(_finalData, 10, _origSender, 2);
			put(_finalData, 12, _tSval, 4);
			put(_finalData, 16, _ackPort, 2);
			_finalData[18] = _secondLevelFlags;
			_finalData[19] = (byte)_maxLevel;
		}

		DatagramPacket toDatagram()
		{
			DatagramPacket d = new DatagramPacket(_finalData, (uint)(EndPoint.MTU_MDL_DIFF + _dataLength));
			d._address = _address;
			d._port = _port;
			return d;
		}

		static void put(byte[] b, uint pos, uint v, int size)
		{
			// Big-endian, most significant byte first: put(b, 4, 0x01020304, 4) writes 01 02 03 04
			// at bytes 4 to 7. Bits above size * 8 are dropped.
			for (int i = size - 1; i >= 0; i--) {
				b[pos + i] = (byte)v;
				v >>= 8;
			}
		}

		static uint get(byte[] b, uint pos, int size)
		{
			uint v = 0;
			// Reads the big-endian value that put writes.
			for (int i = 0; i < size; i++)
				v = (v << 8) | b[pos + i];
			return v;
		}
	}
}
