/*
 * Declares Winsock structures and wsock32.dll imports that PGMSender and PGMReceiver use to
 * create, bind, connect, listen on and close native sockets. It also provides MAKEWORD for the
 * WSAStartup version, a one-entry error-name lookup, and two routines that run a sender and a
 * receiver with one ASCII message. The structs are laid out to match native memory, and the
 * imports return raw Winsock results that callers check themselves.
 */
namespace com.cyvilix.pgm {
	using System;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Net.Sockets;
	using System.Management;
	using com.cyvilix.common;
	public class PGMHelper {
		/// <summary>
		/// Marshalled as 2 + 2 + 4 + 8 = 16 bytes, with chars as single bytes under the default
		/// Ansi struct charset; that is the length callers pass to bind, connect and accept.
		/// </summary>
		public struct sockaddr_in {
			public short sin_family;
			public ushort sin_port;
			public in_addr sin_addr;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			public char[] sin_zero;
		};

		/// <summary>
		/// Exactly four bytes are marshalled; the callers allocate eight and fill the first four.
		/// </summary>
		public struct in_addr {
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=4)]
			public byte[] sin_addr;
		};

		/// <summary>
		/// WSAStartup fills this through its ref parameter; the callers here only test WSAStartup's
		/// return value.
		/// </summary>
		public struct WSAData {
			public ushort wVersion;
			public ushort wHighVersion;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=257)]
			public char[] szDescription;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=129)]
			public char[] szSystemStatus;
			private ushort iMaxSockets;
			private ushort iMaxUdpDg;
			[MarshalAs(UnmanagedType.LPStr)]
			private string lpVendorInfo;
		}

		public struct sockaddr {
			public ushort sa_family; // address family
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public char[] sa_data;
		}

		public static int WSABASEERR = 10000;
		/// <summary>
		/// Evaluates to 10000 + 93 = 10093, the only code getWsaErrorString names.
		/// </summary>
		public static int WSANOTINITIALISED = WSABASEERR + 93; 

		/// <summary>
		/// Three uints make 12 bytes, the option length PGMSender passes when setting it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RM_SEND_WINDOW
		{
			public uint RateKbitsPerSec;
			public uint WindowSizeInMSecs;
			public uint WindowSizeInBytes;
		}

		/// <summary>
		/// A failed call comes back as UInt32.MaxValue, the value both constructors test for.
		/// </summary>
		[DllImport("wsock32.dll", SetLastError=true)]
		public static extern uint socket(int af, int type, int protocol);

		[DllImport("wsock32.dll", EntryPoint="bind", SetLastError=true)]
		public static extern int bind(uint socket, ref sockaddr_in addr, int namelen);

		[DllImport("wsock32.dll", EntryPoint="WSAGetLastError", SetLastError=true)]
		public static extern int WSAGetLastError();

		[DllImport("wsock32.dll", EntryPoint="htons", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern ushort htons(ushort hostshort);

		[DllImport("wsock32.dll", EntryPoint="connect", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int connect(uint s, ref sockaddr_in sockaddr, int namelen);

		[DllImport("wsock32.dll", EntryPoint="htonl", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern uint htonl(uint hostlong);

		[DllImport("wsock32.dll", EntryPoint="send", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int send(uint s, byte[] buf, int len, int flags);

		[DllImport("wsock32.dll", EntryPoint="recv", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int recv(uint s, byte[] buf, int len, int flags);

		[DllImport("wsock32.dll", EntryPoint="listen", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int listen(uint s, int backlog);

		[DllImport("wsock32.dll", EntryPoint="accept", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern uint accept(uint s, ref sockaddr_in addr, ref int addrlen); 

		[DllImport("wsock32.dll", EntryPoint="WSAStartup", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int WSAStartup(ushort wVersionRequired, ref WSAData wsadata);

		[DllImport("wsock32.dll", EntryPoint="closesocket", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int closesocket(uint s);

		/// <summary>
		/// These overloads share one entry point and differ only in how optval is marshalled: an
		/// int by reference, a raw byte array, or the send-window struct by reference with an int
		/// or enum level.
		/// </summary>
		[DllImport("wsock32.dll", EntryPoint="setsockopt", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int setsockopt(uint s, int level, int optname, ref int optval, int optlen);

		[DllImport("wsock32.dll", EntryPoint="setsockopt", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int setsockopt(uint s, int level, int optname, byte[] optval, int optlen);

		[DllImport("wsock32.dll", EntryPoint="setsockopt",CharSet=CharSet.Ansi, SetLastError=true)]
		public static extern int setsockopt(uint s, int level, int optname, ref RM_SEND_WINDOW optval, int optlen);

		[DllImport("wsock32.dll", EntryPoint="setsockopt",CharSet=CharSet.Ansi, SetLastError=true)]
		public static extern int setsockopt(
			[In] uint socketHandle,            
			[In] SocketOptionLevel optionLevel, 
			[In] int optionName,                  
			[In] ref RM_SEND_WINDOW rmopt,      
			[In] int optionLength);            

		/// <summary>
		/// Keeps the low byte of each argument, with a low and b high: MAKEWORD(2, 2) = 2 | (2
		/// &lt;&lt; 8) = 514, and any value above 255 loses its upper bits.
		/// </summary>
		public static ushort MAKEWORD(ushort a, ushort b) {
			return (ushort) ((byte) a | (byte) b << 8);
		}
		/// <summary>
		/// Any code other than WSANOTINITIALISED yields an empty string.
		/// </summary>
		public static string getWsaErrorString(int error) {
			if(error == WSANOTINITIALISED) return "WASNOTINITIALISED";
			return string.Empty;
		}


		/// <summary>
		/// The sender constructor binds and connects, so Send only transmits the 14 ASCII bytes.
		/// </summary>
		public static void TestSend() {
			PGMSender sender = new PGMSender("224.0.0.10",8000);
			String message = "Lets test this";
			System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
			byte[] msg = enc.GetBytes(message);
			sender.Send(msg,msg.Length);
		}

		public static void TestReceive() {
			PGMReceiver receiver = new PGMReceiver("224.0.0.10",8000);
			byte[] buffer = new byte[100];
			
			// Blocks until a sender connects; Receive then reads at most 100 bytes, and only the
			// returned count is decoded.
			receiver.Accept();
			int len = receiver.Receive(buffer,100);
			System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
			String str = enc.GetString(buffer,0,len);
			Log.Message("Receiver: "+str);
		}
	}
}
