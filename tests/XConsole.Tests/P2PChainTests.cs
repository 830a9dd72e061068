using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.cyvilix.common;
using com.cyvilix.p2pchain;
using Xunit;

namespace com.cyvilix.tests
{
	public class P2PChainTests
	{
		/// <summary>
		/// Port 0 lets the system choose a free port, which is released again before the caller
		/// binds it.
		/// </summary>
		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		// One session of a member, as the agent's P2pChainListener runs it.
		static System.Threading.Tasks.Task<byte[]> Member(P2PChainSocket socket)
		{
			// The member listens from its constructor on; its listener thread then waits for Accept.
			while (!socket._listenerAcceptWaitingNow)
				Thread.Sleep(10);
			// The member's stream is built before Accept, as in a session of the agent's listener.
			return System.Threading.Tasks.Task.Run(() =>
			{
				P2PChainSocketStream stream = new P2PChainSocketStream(socket);
				socket.Accept();
				MemoryStream received = new MemoryStream();
				// Reads until the stream ends, which happens when the head closes.
				stream.CopyTo(received);
				return received.ToArray();
			});
		}

		[Fact]
		public void ChainCopyReachesBothMembersAndTheHeadIsReusedAfterClose()
		{
			int pa = FreePort(), pb = FreePort();
			P2PChainSocket a = new P2PChainSocket(pa, false), b = new P2PChainSocket(pb, false);
			IPEndPoint ea = new IPEndPoint(IPAddress.Loopback, pa), eb = new IPEndPoint(IPAddress.Loopback, pb);
			P2PChainSocket head = new P2PChainSocket(true);
			P2PChainSocketStream headStream = new P2PChainSocketStream(head);
			// Fixed seed, so each run sends the same 200 KiB.
			byte[] payload = new byte[200 * 1024];
			new Random(5).NextBytes(payload);
			// A second round on the same head and members shows both work again after Close.
			for (int round = 0; round < 2; round++)
			{
				System.Threading.Tasks.Task<byte[]> ra = Member(a), rb = Member(b);
				// Connect returns the members it reached, in chain order.
				Assert.Equal(new object[] { ea, eb }, head.Connect(new ArrayList { ea, eb }).ToArray());
				BufferedStream output = new BufferedStream(headStream, 64320);
				output.Write(payload, 0, payload.Length);
				output.Flush();
				// Closing the head ends both members' streams, so their results complete.
				head.Close();
				Assert.Equal(payload, ra.Result);
				Assert.Equal(payload, rb.Result);
			}
		}

		[Fact]
		public void ConnectLeavesOutAMemberThatIsNotListening()
		{
			int pa = FreePort();
			// Nothing ever listens on the dead endpoint's port.
			IPEndPoint dead = new IPEndPoint(IPAddress.Loopback, FreePort()), ea = new IPEndPoint(IPAddress.Loopback, pa);
			System.Threading.Tasks.Task<byte[]> ra = Member(new P2PChainSocket(pa, false));
			P2PChainSocket head = new P2PChainSocket(true);
			Assert.Equal(new object[] { ea }, head.Connect(new ArrayList { dead, ea }).ToArray());
			head.Close();
			// Nothing was written, so the member receives zero bytes.
			Assert.Empty(ra.Result);
		}

		[Fact]
		public void AMemberGoingOfflineIsNamedToTheHead()
		{
			int pa = FreePort();
			IPEndPoint ea = new IPEndPoint(IPAddress.Loopback, pa);
			System.Threading.Tasks.Task<byte[]> ra = Member(new P2PChainSocket(pa, false));
			// The last member joins, then drops out at the first data.
			TcpListener last = new TcpListener(IPAddress.Loopback, 0);
			last.Start();
			IPEndPoint eb = (IPEndPoint)last.LocalEndpoint;
			System.Threading.Tasks.Task.Run(() =>
			{
				using (TcpClient c = last.AcceptTcpClient())
				{
					// Reads the logon, acknowledges it, reads one packet (the first data) and then
					// closes.
					new Packet(c.GetStream());
					Packet.Send(c.GetStream(), MsgType.LOGON_ACK, null);
					new Packet(c.GetStream());
				}
			});
			P2PChainSocket head = new P2PChainSocket(true);
			Assert.Equal(2, head.Connect(new ArrayList { ea, eb }).Count);
			ManualResetEvent reported = new ManualResetEvent(false);
			object offline = null;
			// The callback takes the first host in the offline list.
			head.RegisterOfflineCB(ar => { offline = ar.OfflineList[0]; reported.Set(); }, "task");
			new P2PChainSocketStream(head).Write(new byte[10], 0, 10);
			Assert.True(reported.WaitOne(10000));
			Assert.Equal(eb, offline);
			head.Close();
			// The remaining member still gets all 10 bytes after the last one drops out.
			Assert.Equal(new byte[10], ra.Result);
		}

		[Fact]
		public void AMemberOnABusyPortThrowsToItsCaller()
		{
			TcpListener busy = new TcpListener(IPAddress.Any, 0);
			busy.Start();
			try
			{
				// The member fails in its constructor because the port is already bound.
				Assert.Throws<SocketException>(() => new P2PChainSocket(((IPEndPoint)busy.LocalEndpoint).Port, false));
			}
			finally
			{
				busy.Stop();
			}
		}

		[Fact]
		public void TheCacheKeepsOnlyWhatIsNotYetRemoved()
		{
			MPCache cache = new MPCache();
			cache.Add("a");
			cache.Add("b");
			// Remove returns the oldest entry.
			Assert.Equal("a", cache.Remove());
			Assert.Equal(new object[] { "b" }, cache.Cache.ToArray());
		}

		[Fact]
		public void CloseWakesEveryThreadWaitingToRemove()
		{
			MPCache cache = new MPCache();
			Exception[] thrown = new Exception[2];
			Thread[] waiters = new Thread[2];
			for (int i = 0; i < 2; i++)
			{
				int n = i;
				waiters[n] = new Thread(() => { try { cache.Remove(); } catch (Exception e) { thrown[n] = e; } });
				waiters[n].IsBackground = true;
				waiters[n].Start();
			}
			// Both waiters must be blocked before Close, or Close would not be waking them.
			foreach (Thread waiter in waiters)
				while ((waiter.ThreadState & ThreadState.WaitSleepJoin) == 0)
					Thread.Sleep(10);
			// Past the lock and into Wait.
			Thread.Sleep(200);
			cache.Close();
			foreach (Thread waiter in waiters)
				Assert.True(waiter.Join(10000));
			// Each woken waiter gets a CyvilixException rather than an item.
			Assert.All(thrown, e => Assert.IsType<CyvilixException>(e));
		}

		/// <summary>
		/// Forces the Packet constructor to gather its bytes through many 1-byte reads.
		/// </summary>
		class OneByteReads : MemoryStream
		{
			public OneByteReads(byte[] data) : base(data) { }
			public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 1)); }
		}

		[Fact]
		public void PacketIsReadWholeThroughShortReads()
		{
			byte[] data = new byte[1000];
			new Random(7).NextBytes(data);
			MemoryStream sent = new MemoryStream();
			Packet.Send(sent, MsgType.OFFLINE, data);
			Packet packet = new Packet(new OneByteReads(sent.ToArray()));
			Assert.Equal(MsgType.OFFLINE, packet.MsgType);
			Assert.Equal(data, packet.Data);
		}
	}
}
