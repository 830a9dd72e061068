/*
 * Wraps a native receiving socket. The constructor starts Winsock, creates the socket and binds it
 * to the given group address and port. Accept listens, then blocks until a sender connects and
 * stores that session in _clientSocket, which Receive reads from, so Accept must come before
 * Receive. CloseClient and Close release the session and the bound socket separately, and Send
 * always throws.
 */
namespace com.cyvilix.pgm {
	using System;
	using System.Net;
	using System.Net.Sockets;
	using com.cyvilix.common;
	public class PGMReceiver:PGMSocket {
		private uint _socket;
		private uint _clientSocket;
		private ushort _port;
		private IPAddress _ipAddress;

		public bool IsSender() {
			return false;
		}

		public PGMReceiver(string addrStr, int port) {
			try {
				//Create socket value
				this._port = (ushort) port;

				// WSA startup
				ushort usRequestedVersion = PGMHelper.MAKEWORD(2, 2);
				PGMHelper.WSAData wsaData = new PGMHelper.WSAData();
				// A non-zero result aborts before any socket exists, so _socket is still 0 and the
				// catch closes nothing.
				int serr = PGMHelper.WSAStartup(usRequestedVersion, ref wsaData);
				Log.Message("serr = "+serr);
				if(serr != 0){
					int err = PGMHelper.WSAGetLastError();
					throw new Exception("Cyvilix ErrroCode: PGMR1001. Error in PGM WSAStartup");
				}
				// Try to create socket
				this._socket = PGMHelper.socket((int) AddressFamily.InterNetwork, (int) SocketType.Stream, 113);
				Log.Message("sock returns "+_socket+" ~ 0 "+UInt32.MaxValue);
				if(_socket == UInt32.MaxValue) {
					int err = PGMHelper.WSAGetLastError();
					Log.Message("return value = "+err);
					throw new Exception("Cyvilix ErrorCode; PGMR1002: Unable to create a PGM Socket");
				}

				PGMHelper.sockaddr_in sockAddIn1 = new PGMHelper.sockaddr_in();
				sockAddIn1.sin_addr = new PGMHelper.in_addr();
				sockAddIn1.sin_addr.sin_addr = new byte[8];
				sockAddIn1.sin_family = (short) AddressFamily.InterNetwork;
				sockAddIn1.sin_port = PGMHelper.htons((ushort) port);   
				_ipAddress = IPAddress.Parse(addrStr);
				byte[] bytes = _ipAddress.GetAddressBytes();
				// An IPv4 address yields four bytes, filling the marshalled part; an IPv6 string
				// yields 16, which do not fit the eight-byte array, so Array.Copy throws and
				// construction fails.
				Array.Copy(bytes,sockAddIn1.sin_addr.sin_addr,bytes.Length);
				Log.Message("add = "+_ipAddress);
				// 16 is the marshalled size of sockaddr_in.
				int ret = PGMHelper.bind(_socket,ref sockAddIn1,16);
				if(ret != 0){
					int err = PGMHelper.WSAGetLastError();
					Log.Message("return value bind = "+err);
					throw new Exception("Cyvilix ErrorCode PGMR1003: Unable to bind to PGM Socket");
				}
			} catch(Exception e) {
				// No object is returned to close a socket already made.
				if(_socket != 0 && _socket != UInt32.MaxValue)
					PGMHelper.closesocket(_socket);
				throw e;
			}
		}

		private void Listen() {
			// The backlog is 10 and the result is only logged, so a failed listen surfaces later
			// as an accept error.
			int ret = PGMHelper.listen(_socket, 10);
			Log.Message("Listen return val "+ret);
		}

		public void Accept() {
			Listen();
			int size = 16;
			PGMHelper.sockaddr_in sockAddIn1 = new PGMHelper.sockaddr_in();
			sockAddIn1.sin_addr = new PGMHelper.in_addr();
			sockAddIn1.sin_addr.sin_addr = new byte[8];	
			// accepts block until a client is connected
			_clientSocket = PGMHelper.accept(_socket, ref sockAddIn1, ref size);
			if(_clientSocket == UInt32.MaxValue) {
				int err = PGMHelper.WSAGetLastError();
				Log.Message("return value = "+err);
				throw new Exception("Cyvilix ErrorCode; PGMR1002: Unable to get socket on accept");
			}
		}

		public int Receive(byte[] buffer,int size){
			int ret = PGMHelper.recv(_clientSocket, buffer, size, 0);
			Log.Message("Receive errcode: "+ret);
			// A zero return, which recv uses for a closed session, is passed back rather than
			// thrown.
			if(ret < 0 ) throw new Exception("Cyvilix ErrorCode PGMR1005: Unable to receive data from remote PGM Group IP. WSALastError: "+PGMHelper.WSAGetLastError());
			return ret;
		}

		public void Send(byte[] data, int length) {
			throw new Exception("Cyvilix ErrorCode PGMR1006: Sending data is unsupported for receivers");
		}

		public void CloseClient() {
			int ret = PGMHelper.closesocket(_clientSocket);
			Log.Message("Return for pgmclosesocket: "+ret);
		}

		public void Close() {
			int ret = PGMHelper.closesocket(_socket);
			Log.Message("Return for pgmclosesocket: "+ret);
		}
	}
}
