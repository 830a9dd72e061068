namespace com.cyvilix.tests {
	using System.Collections.Generic;
	using System.Net;
	using System.Threading;
	using com.cyvilix.reliable;
	using Xunit;

	/// <summary>
	/// The structures under every multicast session: the map, a peer's window of packets, a
	/// receiver's bitmap of packets that came early, and the shared timer queue. The agent's
	/// tests run this file on the agent's own copies.
	/// </summary>
	public class ReliableStructureTests {
		static CyviLixPacket Pack(uint seqNo) {
			return new CyviLixPacket(7, seqNo, 201, IPAddress.Loopback, 9925);
		}

		/// <summary>
		/// A key keeps its value until it is replaced; each() visits every stored key.
		/// </summary>
		[Fact]
		public void HashMapKeepsValuesByKey() {
			HashMap m = new HashMap();
			Assert.False(m.insert(3, "a"));
			Assert.False(m.insert(100, "b"));
			Assert.True(m.insert(3, "c"));
			Assert.Equal("c", m.find(3));
			Assert.Equal("b", m.get(100));
			Assert.Null(m.find(4));
			List<uint> keys = new List<uint>();
			uint i = 0, k = 0;
			object v = null;
			while (m.each(ref i, ref k, ref v))
				keys.Add(k);
			keys.Sort();
			Assert.Equal(new uint[] { 3, 100 }, keys);
		}

		/// <summary>
		/// Each new key counts, so the map grows past its first eight slots; a key that is not
		/// there leaves the count alone; a missing key gives the default the map was made with.
		/// </summary>
		[Fact]
		public void HashMapCountsAndGrows() {
			HashMap m = new HashMap("none");
			m.remove(5);
			Assert.True(m.empty());
			m.insert(1, "x");
			m.insert(2, "x");
			m.insert(2, "y");
			Assert.Equal(2u, m.size());
			for (uint key = 3; key <= 40; key++)
				m.insert(key, key);
			Assert.Equal(40u, m.size());
			Assert.Equal(40u, m.find(40));
			Assert.Equal("none", m.find(41));
		}

		/// <summary>
		/// Keys 4 and 36 start at the same slot, so 36 lies behind 4 on its probe path: removing 4
		/// must not cut 36 off.
		/// </summary>
		[Fact]
		public void HashMapFindsAKeyPastARemovedOne() {
			HashMap m = new HashMap();
			m.insert(4, "a");
			m.insert(36, "b");
			m.remove(4);
			Assert.Equal("b", m.find(36));
			Assert.True(m.insert(36, "c"));
			Assert.Equal(1u, m.size());
		}

		/// <summary>
		/// A window of eight holds the packets from its trailing number on, refuses one beyond,
		/// and takes it once the window has slid.
		/// </summary>
		[Fact]
		public void EntityCachesPacketsInItsWindow() {
			Entity e = new Entity(7, 8, 0);
			CyviLixPacket[] p = new CyviLixPacket[12];
			for (uint s = 1; s <= 8; s++)
				Assert.True(e.updateCache(p[s] = Pack(s)));
			Assert.False(e.updateCache(p[9] = Pack(9)));
			Assert.Same(p[3], e.getPack(3));
			e.updateWindow(3);
			Assert.Null(e.getPack(1));
			Assert.True(e.updateCache(p[9]));
			Assert.True(e.updateCache(p[10] = Pack(10)));
			Assert.False(e.updateCache(Pack(11)));
			Assert.Same(p[10], e.getPack(10));
		}

		/// <summary>
		/// The window slides past a number that never arrived; a late packet below the window
		/// leaves the packet in the slot it would wrap to; a ring of ten slots moved back from its
		/// first slot keeps its packets where they are found.
		/// </summary>
		[Fact]
		public void EntityWindowKeepsItsSlotsAtTheEdges() {
			Entity e = new Entity(7, 8, 0);
			e.updateCache(Pack(1));
			CyviLixPacket third = Pack(3);
			e.updateCache(third);
			e.updateWindow(4);
			Assert.Null(e.getPack(3));
			Assert.True(e.updateCache(Pack(11)));

			e = new Entity(7, 8, 0);
			e.updateCache(Pack(10));
			CyviLixPacket last = Pack(17);
			e.updateCache(last);
			e.updateCache(Pack(9));
			Assert.Same(last, e.getPack(17));

			e = new Entity(7, 10, 0);
			CyviLixPacket five = Pack(5);
			e.updateCache(five);
			e.moveWindowLeft(4);
			Assert.Same(five, e.getPack(5));
		}

		/// <summary>
		/// The bitmap holds 32 numbers from _seqNo+2: one 33 ahead is known when it comes again,
		/// one 34 ahead is not marked on a lower bit.
		/// </summary>
		[Fact]
		public void ReceiverBitmapEndsAtItsLastBit() {
			Receiver r = new Receiver(7, 10, null, null, 64);
			Assert.Equal(Receiver.NEED_NACK, r.updateSeqNo(43));
			Assert.Equal(Receiver.PACK_ALREADY_EXISTS, r.updateSeqNo(43));
			Assert.Equal(Receiver.NEED_NACK, r.updateSeqNo(44));
			Assert.False(r.exists(12));
			Assert.Equal(0x80000000u, r._bitMap);
		}

		class Fired : com.cyvilix.reliable.EventHandler {
			public List<object> Got = new List<object>();
			public void handleTimerEvent(object data, long time) {
				lock (Got)
					Got.Add(data);
			}
		}

		/// <summary>
		/// Timers fire in due order; a recalled one does not fire.
		/// </summary>
		[Fact]
		public void EventManagerFiresTimersInDueOrder() {
			EventManager m = EventManager.shared();
			m.blast();
			Fired h = new Fired();
			m.registerTimer(600, h, "late");
			object gone = m.registerTimer(400, h, "gone");
			m.registerTimer(200, h, "early");
			m.recallTimer(gone);
			for (int i = 0; i < 50 && h.Got.Count < 2; i++)
				Thread.Sleep(100);
			Thread.Sleep(200);
			lock (h.Got)
				Assert.Equal(new object[] { "early", "late" }, h.Got);
		}

		static Event[] SameTime(Fired h, long ms) {
			// Many at one time, so the search lands inside them whatever else is queued.
			Event[] same = new Event[64];
			same[0] = (Event)EventManager.shared().registerTimer(ms, h, 0);
			for (int i = 1; i < same.Length; i++)
				EventManager.shared().registerTimer(same[i] = new Event(same[0]._time, h, i));
			return same;
		}

		/// <summary>
		/// checkTimer leaves each queued timer of a shared due time where it is.
		/// </summary>
		[Fact]
		public void EventManagerFindsEachTimerOfADueTime() {
			EventManager m = EventManager.shared();
			Fired h = new Fired();
			Event[] same = SameTime(h, 60000);
			long time = same[0]._time;
			foreach (Event e in same) {
				Assert.Same(e, m.checkTimer(e, h, e.data, 1));
				Assert.Equal(time, e._time);
			}
			foreach (Event e in same)
				m.recallTimer(e);
		}

		/// <summary>
		/// Recalling every timer of a shared due time leaves none to fire.
		/// </summary>
		[Fact]
		public void EventManagerRecallsEachTimerOfADueTime() {
			EventManager m = EventManager.shared();
			m.blast();
			Fired h = new Fired();
			foreach (Event e in SameTime(h, 500))
				m.recallTimer(e);
			Thread.Sleep(1200);
			lock (h.Got)
				Assert.Empty(h.Got);
		}
	}
}
