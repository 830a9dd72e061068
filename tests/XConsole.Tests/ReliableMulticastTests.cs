namespace com.cyvilix.tests {
	using System;
	using System.IO;
	using System.Linq;
	using IPAddress = System.Net.IPAddress;
	using Dns = System.Net.Dns;
	using System.Threading;
	using com.cyvilix.common;
	using com.cyvilix.reliable;
	using Xunit;

	public class ReliableMulticastTests {
		static ReliableMulticastTests() {
			if (CyvilixConstants.CyvilixHome == null)
				CyvilixConstants.CyvilixHome = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			if (CyvilixConstants.HostName == null)
				CyvilixConstants.HostName = Dns.GetHostName();
		}

		/// <summary>
		/// A data packet keeps its header fields and data across the wire; an ack carries its
		/// stable numbers and bitmap.
		/// </summary>
		[Fact]
		public void PacketsRoundTrip() {
			byte[] buf = new byte[300];
			new Random(2).NextBytes(buf);
			CyviLixPacket data = new CyviLixPacket(7, 42, 201, IPAddress.Loopback, 9927, buf, 100, 150, true);
			data.prepareRetran();
			buf[100]++;	// the packet holds its own copy
			CyviLixPacket got = new CyviLixPacket(data.createRetran(true));
			Assert.True(got.isRetransmission() && got._packNoEnd);
			Assert.Equal(new object[] { (ushort)7, 42u, (ushort)201, (ushort)7, (ushort)150 },
				new object[] { got._senderID, got._seqNo, got._sessionID, got._origSender, got._dataLength });
			Assert.Equal(CyviLixPacket.NEED_IMMEDIATE_ACK, got._secondLevelFlags);
			buf[100]--;
			Assert.Equal(new ArraySegment<byte>(buf, 100, 150), new ArraySegment<byte>(got._finalData, 20, 150));

			CyviLixPacket ack = new CyviLixPacket(new CyviLixPacket(9, 0, 201, IPAddress.Loopback, 12494)
				.createDataAck(7, 40, 38, 5, 1234, true));
			Assert.True(ack.isDataAck() && ack.isAckForOrigSender());
			Assert.Equal(new object[] { (ushort)9, (ushort)7, 40u, 38u, 5u, 1234u },
				new object[] { ack._senderID, ack._origSender, ack._lastStableSeqNo, ack._drStableSeqNo, ack._bitMap, ack._tSval });
		}

		/// <summary>
		/// close wakes a reader blocked on an empty queue; closeWhenDone (a new session) still
		/// hands out what is queued before the end.
		/// </summary>
		[Fact]
		public void QueueCloseEndsBlockedReaders() {
			MPQueue q = new MPQueue();
			object got = "none";
			Thread reader = new Thread(delegate() { got = q.remove(); });
			reader.Start();
			Thread.Sleep(200);
			q.close();
			Assert.True(reader.Join(2000));
			Assert.Null(got);

			q = new MPQueue();
			q.add("last");
			q.closeWhenDone();
			Assert.Equal("last", q.remove());
			Assert.Null(q.remove());
		}

		/// <summary>
		/// A receiver marks packets that arrive ahead of a gap and knows them when they come again,
		/// so its acks report them and repeats are not taken as new.
		/// </summary>
		[Fact]
		public void ReceiverTracksPacketsAfterAGap() {
			Receiver r = new Receiver(7, 10, null, null, 64);
			Assert.Equal(Receiver.NEED_NACK, r.updateSeqNo(13));
			Assert.Equal(Receiver.NEED_NACK, r.updateSeqNo(12));
			Assert.Equal(Receiver.PACK_ALREADY_EXISTS, r.updateSeqNo(13));
			Assert.Equal(3u, r._bitMap);
			Assert.Equal(Receiver.GOT_NEXT, r.updateSeqNo(11));
		}

		/// <summary>
		/// An ack from the only child moves the sender's stable point; three repeats of it resend
		/// the first unacked packet on the group.
		/// </summary>
		[Fact]
		public void AckMovesStablePointAndRepeatedAcksRetransmit() {
			IPAddress group = IPAddress.Parse("224.0.0.10");
			EndPoint ep = new EndPoint(group, 9928, new MPQueue(), 1);
			ep._sockOut = new MulticastSocket(group, 9928);
			MulticastSocket listen = new MulticastSocket(9928);
			listen.joinGroup(group);
			listen.sock.ReceiveTimeout = 5000;
			Sender s = ep._sender;
			Receiver self = ep.lookupReceiver(s._id);
			Receiver child = ep.lookupReceiver((ushort)(s._id + 1));
			child._positionBitMap = 2;
			self._masterPositionBitMap = 2;
			for (int i = 0; i < 3; i++) {
				CyviLixPacket p = new CyviLixPacket(s._id, self.getNextSeqNo(), s._sessionID, group, 9928, new byte[10], 0, 10, false);
				p.prepareRetran();
				self.updateCache(p);
			}
			CyviLixPacket ack = new CyviLixPacket(new CyviLixPacket(child._id, 0, s._sessionID, IPAddress.Loopback, 1)
				.createDataAck(s._id, 1, 1, 0, 0, false));
			Assert.Equal(Sender.NEED_RETRAN, s.updateSenderDRSeqNo(self, child, ack));
			Assert.Equal(1u, self._drStableSeqNo);
			s.updateSenderDRSeqNo(self, child, ack);
			s.updateSenderDRSeqNo(self, child, ack);
			Assert.Equal(Sender.NEED_RETRAN, s.updateSenderDRSeqNo(self, child, ack));
			DatagramPacket resent = new DatagramPacket(new byte[EndPoint.MTU], EndPoint.MTU);
			listen.receive(resent);
			Assert.Equal(2u, new CyviLixPacket(resent).getSeqNo());
			listen.close();
			ep._sockOut.close();
		}

		/// <summary>
		/// A member's endpoint in session 5 of its ack master, as the master's announcement
		/// leaves it.
		/// </summary>
		static EndPoint Member(out ushort master) {
			EndPoint ep = new EndPoint(IPAddress.Parse("224.0.0.10"), 9929, new MPQueue(), 1);
			master = (ushort)(ep._sender._id + 1);
			ep._sender._ackMasterID = master;
			ep._sender._sessionID = 5;
			ep._sender._maxKnownTime = 5000;
			ep._sender._state = Sender.DONE;
			ep.lookupReceiver(master);
			return ep;
		}

		/// <summary>
		/// A packet as the endpoint's receive loop hands it on, in a buffer of MTU bytes.
		/// </summary>
		static DatagramPacket Received(DatagramPacket sent) {
			byte[] b = new byte[EndPoint.MTU];
			Array.Copy(sent._data, b, sent._length);
			DatagramPacket p = new DatagramPacket(b, sent._length);
			p._address = IPAddress.Loopback;
			p._port = 9929;
			return p;
		}

		/// <summary>
		/// Each message of a nagle bundle reaches the endpoint's queue whole and in order.
		/// </summary>
		[Fact]
		public void NagleBundleDeliversEachMessage() {
			ushort master;
			EndPoint ep = Member(out master);
			byte[][] messages = { new byte[] { 1 }, new byte[] { 2, 2 }, new byte[] { 3, 3, 3 } };
			MPQueue bundle = new MPQueue();
			foreach (byte[] m in messages)
				bundle.add(new DatagramPacket(m, (uint)m.Length));
			CyviLixPacket nagle = new CyviLixPacket(master, 1, 5, ep._address, 9929);
			nagle.prepareNagleRetran(bundle, 6);
			ep.handlePacket(Received(nagle.createRetran()));
			ep.lookupReceiver(master)._retranTimer.recall();
			Assert.Equal(messages.Length, ep._queue.size());
			foreach (byte[] m in messages)
				Assert.Equal(m, ((DatagramPacket)ep._queue.remove())._data);
		}

		/// <summary>
		/// After a gap of more than 32 packets is filled, the bitmap that the acks carry marks
		/// only what came past it: here 42, with 41 still missing.
		/// </summary>
		[Fact]
		public void LongGapFilledLeavesNoStaleMarks() {
			ushort master;
			EndPoint ep = Member(out master);
			foreach (int seqNo in Enumerable.Range(2, 39).Concat(new int[] { 1, 42 })) {
				CyviLixPacket data = new CyviLixPacket(master, (uint)seqNo, 5, ep._address, 9929, new byte[] { 7 }, 0, 1, false);
				data.prepareRetran();
				ep.handlePacket(Received(data.createRetran()));
			}
			Receiver received = ep.lookupReceiver(master);
			received._retranTimer.recall();
			Assert.Equal(40u, received._seqNo);
			Assert.Equal(1u, received._bitMap);
		}

		/// <summary>
		/// An older announcement of the ack master, arriving out of order, leaves the member in
		/// the current session: its data still arrives.
		/// </summary>
		[Fact]
		public void StaleAnnouncementOfTheMasterKeepsTheSession() {
			ushort master;
			EndPoint ep = Member(out master);
			CyviLixPacket stale = new CyviLixPacket(master, 0, 4, ep._address, 9929);
			stale._tSval = 4000;
			ep.handlePacket(Received(stale.createSessionAnnouncement(12494, 3, null)));
			CyviLixPacket data = new CyviLixPacket(master, 1, 5, ep._address, 9929, new byte[] { 7 }, 0, 1, false);
			data.prepareRetran();
			ep.handlePacket(Received(data.createRetran()));
			ep.lookupReceiver(master)._retranTimer.recall();
			Assert.Equal(1, ep._queue.size());
		}

		/// <summary>
		/// A bind to a master whose session has a pre-registered member list keeps the session
		/// open for that session's longer time (90 s), not the open session's 12 s.
		/// </summary>
		[Fact]
		public void BindKeepsAPreRegisteredSessionOpen() {
			EndPoint ep = new EndPoint(IPAddress.Parse("224.0.0.10"), 9929, new MPQueue(), 1);
			ep.setAckMaster();
			ep._cyvilixEventManager = new CyviLixEvent(ep, ep._sender);
			ep._sessionTimer = new SessionTimer(ep._sender, ep);
			ep.addPreRegisteredListeners(new string[] { CyvilixConstants.HostName });
			ep._sender._state = Sender.SESSION_OPEN;
			uint now = new CyviLixPacket(0, 0, 0, null, 0)._tSval;	// a new packet carries the clock's time
			Assert.True(ep._cyvilixEventManager.handleEvent(Sender.GOT_BIND));
			long left = ((Event)ep._sessionTimer._recaller)._time - now;
			ep._sessionTimer.recall();
			Assert.True(left >= 90000, "session closes in " + left + " ms");
		}

		/// <summary>
		/// Two unicast endpoints started in one process each receive: the second one's master
		/// acks a member-dead notice and the member forgets it.
		/// </summary>
		[Fact]
		public void SecondUnicastEndPointReceives() {
			IPAddress group = IPAddress.Parse("224.0.0.10");
			EndPoint a = new EndPoint(group, 9929, new MPQueue(), 1);
			EndPoint b = new EndPoint(group, 9929, new MPQueue(), 1);
			UnicastEndPoint ua = new UnicastEndPoint(12494, a._sender, a);
			UnicastEndPoint ub = new UnicastEndPoint(12494, b._sender, b);
			ua.start();
			ub.start();
			ushort master = (ushort)(b._sender._id + 1);
			b._sender._ackMasterID = master;
			ua.send(new CyviLixPacket(master, 0, b._sender._sessionID, IPAddress.Loopback, ub._port).createMemberDeadAck());
			for (int i = 0; i < 50 && b._sender._ackMasterID != 0; i++)
				Thread.Sleep(100);
			ua.stop();
			ub.stop();
			Assert.Equal(0, b._sender._ackMasterID);
		}
	}
}
