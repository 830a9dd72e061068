namespace com.cyvilix.tests {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using com.cyvilix.pgm;
	using Xunit;

	public class PGMTests {
		/// <summary>
		/// The admin's PGM runner writes a record and a file to a PGMSender's stream; an agent
		/// accepts the session and reads it to the end. Port 9946 keeps clear of agents on 9945.
		/// </summary>
		[Fact]
		public void CopiesRecordAndFileByPGM() {
			byte[] file = new byte[100000];
			new Random(1).NextBytes(file);
			MemoryStream got = new MemoryStream();
			PGMReceiver receiver = new PGMReceiver("224.0.0.20", 9946);
			Thread agent = new Thread(delegate() {
				receiver.Accept();
				using(PGMSocketStream stream = new PGMSocketStream(receiver)) stream.CopyTo(got);
			});
			agent.Start();
			PGMSender sender = new PGMSender("224.0.0.20", 9946);
			using(PGMSocketStream stream = new PGMSocketStream(sender)) {
				stream.Write(file, 0, 100);
				stream.Write(file, 100, file.Length - 100);
			}
			Assert.True(agent.Join(10000));
			receiver.Close();
			Assert.Equal(file, got.ToArray());
		}

		/// <summary>
		/// An RM_SEND_WINDOW given to setsockopt as bytes sets the rate: 3000 bytes at 20 kbit/s
		/// take over a second to send.
		/// </summary>
		[Fact]
		public void SendWindowGivenAsBytesPacesTheSender() {
			uint s = PGMHelper.socket(2, (int) SocketType.Stream, 113);
			PGMHelper.sockaddr_in group = new PGMHelper.sockaddr_in();
			group.sin_family = (short) AddressFamily.InterNetwork;
			group.sin_port = PGMHelper.htons(9946);
			group.sin_addr.sin_addr = IPAddress.Parse("224.0.0.20").GetAddressBytes();
			Assert.Equal(0, PGMHelper.connect(s, ref group, 16));
			byte[] window = new byte[12];
			BitConverter.GetBytes(20).CopyTo(window, 0);
			Assert.Equal(0, PGMHelper.setsockopt(s, 113, 1001, window, 12));
			Stopwatch watch = Stopwatch.StartNew();
			Assert.Equal(3000, PGMHelper.send(s, new byte[3000], 3000, 0));
			Assert.True(watch.ElapsedMilliseconds >= 1000, watch.ElapsedMilliseconds + " ms");
			PGMHelper.closesocket(s);
		}
	}
}
