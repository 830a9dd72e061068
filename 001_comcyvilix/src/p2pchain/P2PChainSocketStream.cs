namespace com.cyvilix.p2pchain {
	using System;
	using System.IO;
	/// <summary>
	/// Stream over a chain socket: the head writes DATA down the chain, a member reads the DATA
	/// its socket received. Read returns 0 once the session has ended.
	/// </summary>
	public class P2PChainSocketStream : Stream {
		private P2PChainSocket _socket;
		// Rest of the block larger than the caller's buffer; the empty end block stays here.
		private byte[] _leftOver = null;
		private int _leftOverOffset = 0;

		public P2PChainSocketStream(P2PChainSocket socket) {
			_socket = socket;
		}

		public override bool CanRead {
			get { return !_socket.Head; }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override bool CanWrite {
			get { return _socket.Head; }
		}

		public override long Length {
			get { throw new NotSupportedException("Can't seek P2PChain stream. cyviLix ErrorCode: P2SS1001"); }
		}

		public override long Position {
			get { throw new NotSupportedException("Can't seek P2PChain stream. cyviLix ErrorCode: P2SS1001"); }
			set { throw new NotSupportedException("Can't seek P2PChain stream. cyviLix ErrorCode: P2SS1001"); }
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException("Can't seek P2PChain stream. cyviLix ErrorCode: P2SS1001");
		}

		public override void SetLength(long value) {
			throw new NotSupportedException("Can't seek P2PChain stream. cyviLix ErrorCode: P2SS1001");
		}

		public override int Read(byte[] buffer, int offset, int size) {
			if(_leftOver == null) {
				_leftOver = (byte[])_socket.Cache.Remove();
				_leftOverOffset = 0;
			}
			int count = Math.Min(size, _leftOver.Length - _leftOverOffset);
			Array.Copy(_leftOver, _leftOverOffset, buffer, offset, count);
			_leftOverOffset += count;
			if(_leftOver.Length > 0 && _leftOverOffset == _leftOver.Length)
				_leftOver = null;
			return count;
		}

		public override void Write(byte[] buffer, int offset, int size) {
			// An empty block would read as the end of the session.
			if(size > 0)
				_socket.Send(MsgType.DATA, buffer, offset, size);
		}

		public override void Flush() {
		}
	}
}
