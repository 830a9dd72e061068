namespace com.cyvilix.tests {
	using System.IO;
	using IPAddress = System.Net.IPAddress;
	using Dns = System.Net.Dns;
	using System.Threading;
	using com.cyvilix.common;
	using com.cyvilix.reliable;
	using Xunit;

	/// <summary>
	/// The reliable multicast timers and the sender's ack handling, as an endpoint drives them
	/// (compiled into the agent's tests too, against its own copies of the timers).
	/// </summary>
	public class ReliableTimerTests {
		static readonly IPAddress Group = IPAddress.Parse("224.0.0.10");

		static ReliableTimerTests() {
			if (CyvilixConstants.CyvilixHome == null)
				CyvilixConstants.CyvilixHome = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			if (CyvilixConstants.HostName == null)
				CyvilixConstants.HostName = Dns.GetHostName();
		}

		/// <summary>
		/// A new path timer advanced for a receiver (and advanced again, as each probe does) and
		/// then recalled does not fire.
		/// </summary>
		[Fact]
		public void RecalledNewPathTimerDoesNotFire() {
			EndPoint ep = new EndPoint(Group, 9929, new MPQueue(), 1);
			Sender s = ep._sender;
			s._state = Sender.DONE;
			Receiver child = ep.lookupReceiver((ushort)(s._id + 1));
			NewPathTimer timer = new NewPathTimer(s, ep);
			EventManager.shared().blast();
			timer.advanceNewPath(child, 100);
			timer.advanceNewPath(child, 100);
			timer.recall(child);
			Thread.Sleep(600);
			Assert.Equal(0u, child._newPathDeadCounter);
		}

		/// <summary>
		/// A round of new acks clears the duplicates counted before it, so one later duplicate
		/// (with a window above 4) does not start fast retransmit.
		/// </summary>
		[Fact]
		public void NewAckRoundClearsTheDuplicateCount() {
			EndPoint ep = new EndPoint(Group, 9929, new MPQueue(), 1);
			Sender s = ep._sender;
			Receiver self = ep.lookupReceiver(s._id);
			Receiver child = ep.lookupReceiver((ushort)(s._id + 1));
			child._positionBitMap = 2;
			self._masterPositionBitMap = 2;
			for (int i = 0; i < 10; i++) {
				CyviLixPacket p = new CyviLixPacket(s._id, self.getNextSeqNo(), s._sessionID, Group, 9929, new byte[10], 0, 10, false);
				p.prepareRetran();
				self.updateCache(p);
			}
			for (uint ackno = 1; ackno <= 4; ackno++)	// slow start opens the window to 5
				s.updateSenderDRSeqNo1(self, child, Ack(s, child, ackno));
			Assert.Equal(Sender.IGNORE, s.updateSenderDRSeqNo1(self, child, Ack(s, child, 4)));
			Assert.Equal(Sender.IGNORE, s.updateSenderDRSeqNo1(self, child, Ack(s, child, 4)));
			Assert.Equal(Sender.NEED_RETRAN, s.updateSenderDRSeqNo1(self, child, Ack(s, child, 5)));
			Assert.Equal(Sender.IGNORE, s.updateSenderDRSeqNo1(self, child, Ack(s, child, 5)));
			Assert.NotEqual(Sender.FAST_RETRANSMIT, s._congestionState);
		}

		static CyviLixPacket Ack(Sender s, Receiver child, uint ackno) {
			return new CyviLixPacket(new CyviLixPacket(child._id, 0, s._sessionID, IPAddress.Loopback, 1)
				.createDataAck(s._id, ackno, ackno, 0, 0, false));
		}

		/// <summary>
		/// A probe whose send fails (the endpoint's outgoing socket is not there yet) is followed
		/// by the next one: joining goes on once the socket is there.
		/// </summary>
		[Fact]
		public void ProbingGoesOnAfterAFailedSend() {
			EndPoint ep = new EndPoint(Group, 9929, new MPQueue(), 16);
			Sender s = ep._sender;
			ep._unicastEndPoint = new UnicastEndPoint(12495, s, ep);
			ep._cyvilixEventManager = new CyviLixEvent(ep, s);
			ProbeTimer timer = new ProbeTimer(s, ep);
			MulticastSocket listen = new MulticastSocket(9929);
			listen.joinGroup(Group);
			listen.sock.ReceiveTimeout = 3000;
			EventManager.shared().blast();
			s._state = Sender.AM_BOUND;
			s._levelTTL = 1;
			timer.handleTimerEvent(s, 0);
			ep._sockOut = new MulticastSocket(Group, 9929);
			DatagramPacket probe = new DatagramPacket(new byte[EndPoint.MTU], EndPoint.MTU);
			try {
				listen.receive(probe);
				Assert.True(new CyviLixPacket(probe).isProbe());
			} finally {
				s._state = Sender.UNINITIALIZED;
				timer.recall();
				listen.close();
				ep._sockOut.close();
				ep._unicastEndPoint.stop();
			}
		}
	}
}
