/*
 * Wraps a native sending socket that is fully set up in the constructor. Winsock is started, and
 * the socket is created, bound to any local address on port 0, given a send-window option and
 * connected to the group address and port. Send then writes directly to that socket, Accept and
 * Receive always throw, and Close releases it. Any failure during setup closes the socket and
 * rethrows.
 */
namespace com.cyvilix.pgm {
	using System;
	using System.Text;
	using System.Net;
	using System.Net.Sockets;
	using com.cyvilix.common;
	public class PGMSender : PGMSocket{

		private uint _socket;
		private ushort _port;
		private IPAddress _ipAddress;

		public bool IsSender() {
			return true;
		}

		public PGMSender(string addrStr, int port) {
			try {
				//Create socket value
				this._port = (ushort) port;

				// WSA startup
				ushort usRequestedVersion = PGMHelper.MAKEWORD(2, 2);
				PGMHelper.WSAData wsaData = new PGMHelper.WSAData();
				int serr = PGMHelper.WSAStartup(usRequestedVersion, ref wsaData);
				Log.Message("serr = "+serr);
				// If startup fails, _socket is still 0 and the catch closes nothing.
				if(serr != 0){
					int err = PGMHelper.WSAGetLastError();
					throw new Exception("Cyvilix ErrroCode: PGMS1001. Error in PGM WSAStartup");
				}
				// Try to create socket
				this._socket = PGMHelper.socket((int) AddressFamily.InterNetwork, (int) SocketType.Stream, 113);
				Log.Message("sock returns "+_socket+" ~ 0 "+UInt32.MaxValue);
				// On this path _socket holds UInt32.MaxValue, so the catch skips closesocket.
				if(_socket == UInt32.MaxValue) {
					int err = PGMHelper.WSAGetLastError();
					Log.Message("return value = "+err);
					throw new Exception("Cyvilix ErrorCode, PGMS1002: Unable to create a PGM Socket");
				}

				PGMHelper.sockaddr_in sockAddIn1 = new PGMHelper.sockaddr_in();
				sockAddIn1.sin_addr = new PGMHelper.in_addr();
				// Eight bytes are allocated, but the marshalled in_addr takes only the first four,
				// which the address below fills.
				sockAddIn1.sin_addr.sin_addr = new byte[8];
				sockAddIn1.sin_family = (short) AddressFamily.InterNetwork;
				// Port 0 together with the converted IPAddress.Any address, copied in below,
				// leaves the choice of local port and interface to the system.
				sockAddIn1.sin_port = PGMHelper.htons(0);
				Log.Message("htons 0: "+PGMHelper.htons(0));
				Log.Message("htons 0: "+	IPAddress.HostToNetworkOrder(0));
				Log.Message("Any: "+PGMHelper.htonl((uint) IPAddress.Any.Address));

				byte[] bs = BitConverter.GetBytes(PGMHelper.htonl((uint) IPAddress.Any.Address));

				Array.Copy(bs, sockAddIn1.sin_addr.sin_addr, 4);
				int ret = PGMHelper.bind(_socket,ref sockAddIn1,16);
				if(ret != 0){
					int err = PGMHelper.WSAGetLastError();
					Log.Message("return value bind = "+err);
					throw new Exception("Cyvilix ErrorCode PGMS1003: Unable to bind to PGM Socket");
				}
				PGMHelper.RM_SEND_WINDOW rmSendWindow = new PGMHelper.RM_SEND_WINDOW();
				rmSendWindow.RateKbitsPerSec = 10000;
				rmSendWindow.WindowSizeInMSecs = 0;    // sender window size in milliseconds
				rmSendWindow.WindowSizeInBytes = 10000000; // sender window size in bytes
				// The result is only logged, so the constructor continues whether or not the
				// window option took effect.
				int optRet = PGMHelper.setsockopt(_socket,
					113,
					1001,
					ref rmSendWindow,
					12);
				Log.Message("setsockopt XXX ret: "+optRet);
				PGMHelper.sockaddr_in sockAddIn = new PGMHelper.sockaddr_in();

				sockAddIn.sin_addr = new PGMHelper.in_addr();
				sockAddIn.sin_addr.sin_addr = new byte[8];
				sockAddIn.sin_family = (short) AddressFamily.InterNetwork;
				sockAddIn.sin_port = PGMHelper.htons((ushort) port);

				_ipAddress = IPAddress.Parse(addrStr);
				byte[] bytes = _ipAddress.GetAddressBytes();
				// Only four bytes of an IPv4 address are copied; an IPv6 string's 16 bytes
				// overflow the eight-byte array and make the constructor throw.
				Array.Copy(bytes,sockAddIn.sin_addr.sin_addr,bytes.Length);
				Log.Message("add = "+_ipAddress);
				Log.Message("add2 = "+sockAddIn.sin_addr.sin_addr);
				// Logs all eight array bytes, including the four past the marshalled address.
				for(int i  = 0;i<sockAddIn.sin_addr.sin_addr.Length;i++){
					Log.Message(" i "+i+" "+sockAddIn.sin_addr.sin_addr[i]);
				}
				// Unlike bind, a failed connect does not log WSAGetLastError before throwing.
				ret = PGMHelper.connect(_socket, ref sockAddIn, 16);
				if(ret != 0){
					throw new Exception("Cyvilix ErrorCode PGMS1004: Unable to Connect to remote PGM Group IP" );
				}
			} catch(Exception e) {
				// No object is returned to close a socket already made.
				if(_socket != 0 && _socket != UInt32.MaxValue)
					PGMHelper.closesocket(_socket);
				throw e;
			}
		}

		public void Send(byte[] data, int length) {
			int ret = PGMHelper.send(_socket, data, length, 0);
			Log.Message(" send return code: "+ret);
			// A short count and the -1 error return both fail this test; the exception carries
			// WSAGetLastError.
			if(ret != length) {
				throw new Exception("Cyvilix ErrorCode PGMC1005: Unable to send data to remote PGM Group IP: WSALastError "+PGMHelper.WSAGetLastError());
			}

		}

		public void Accept() {
			throw new Exception("Cyvilix ErrorCode PGMS1006: Accept not supported for senders");
		}

		public int Receive(byte[] buffer, int size) {
			throw new Exception("Cyvilix ErrorCode PGMS1006: Receive not supported for senders");
		}

		public void Close() {
			int ret = PGMHelper.closesocket(_socket);
			Log.Message("Return for pgmclosesocket: "+ret);
		}
	}
}
