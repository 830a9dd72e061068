namespace com.cyvilix.tests {
	using System;
	using System.IO;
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
	}
}
