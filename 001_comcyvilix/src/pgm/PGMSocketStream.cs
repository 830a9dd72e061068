namespace com.cyvilix.pgm {
	using System;
	using System.IO;
	/// <summary>
	/// Stream over a PGM socket: a sender's stream only writes, a receiver's only reads its
	/// accepted session.
	/// </summary>
	public class PGMSocketStream : Stream {
		private PGMSocket _socket;

		public PGMSocketStream(PGMSocket socket) {
			_socket = socket;
		}

		public override bool CanRead {
			get { return !_socket.IsSender(); }
		}

		public override bool CanWrite {
			get { return _socket.IsSender(); }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override long Length {
			get { throw new NotSupportedException("Can't seek a PGM stream"); }
		}

		public override long Position {
			get { throw new NotSupportedException("Can't seek a PGM stream"); }
			set { throw new NotSupportedException("Can't seek a PGM stream"); }
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException("Can't seek a PGM stream");
		}

		public override void SetLength(long value) {
			throw new NotSupportedException("Can't seek a PGM stream");
		}

		public override void Flush() {
		}

		/// <summary>
		/// Receive takes no offset, so a read into the middle of buffer goes through a copy.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int size) {
			if(offset == 0) return _socket.Receive(buffer, size);
			byte[] data = new byte[size];
			int len = _socket.Receive(data, size);
			Array.Copy(data, 0, buffer, offset, len);
			return len;
		}

		public override void Write(byte[] buffer, int offset, int size) {
			if(offset != 0) {
				byte[] data = new byte[size];
				Array.Copy(buffer, offset, data, 0, size);
				buffer = data;
			}
			_socket.Send(buffer, size);
		}

		/// <summary>
		/// Ends the session: a sender closes its socket, a receiver only its accepted session, so
		/// it can accept the next one.
		/// </summary>
		public override void Close() {
			if(_socket.IsSender()) _socket.Close();
			else ((PGMReceiver) _socket).CloseClient();
			base.Close();
		}
	}
}
