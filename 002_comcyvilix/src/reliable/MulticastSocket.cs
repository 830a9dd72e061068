/*
 * Multicast socket encapsulates all operations associated with a multicast
 * socket. Sends and receives datagram packets.
 */
using System.Net;
using System.Net.Sockets;
using com.cyvilix.common;
namespace com.cyvilix.reliable
{
    /// <summary>
    /// Wraps one IPv4 UDP socket, either connected to a group for sending by the address
    /// constructor or bound and joined to a group by joinGroup for receiving.
    /// </summary>
    public class MulticastSocket
    {
        /*
        * Used to change a byte array to a hex string.
        */
        private static char[] hexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        public int mc_port;
        public IPAddress inetAddress;
        public Socket sock;
        public MulticastOption mcastOption;
        /// <summary>
        /// Used as the ReuseAddress value in joinGroup, letting more than one socket on this host
        /// bind the same port.
        /// </summary>
        public static int flag_on = 1;
        public static int flag_off = 0;
        public int mc_ttl;
        /// <summary>
        /// Connects at once through init, which leaves mc_ttl at 15.
        /// </summary>
        public MulticastSocket(IPAddress mcastAddress, uint port)
        {
            mc_port = (int)port;
            mc_ttl = 1;
            inetAddress = mcastAddress;
            init();
        }

        /// <summary>
        /// Creates no socket; joinGroup must run before receive, leaveGroup or close use sock.
        /// </summary>
        public MulticastSocket(uint port)
        {
            mc_port = (int)port;
            mc_ttl = 1;
        }

        public uint getTTL()
        {
            return ((uint)mc_ttl);
        }

        /// <summary>
        /// The char is stored by its code, so setTTL((char)5) makes getTTL return 5.
        /// </summary>
        public void setTTL(char ttl)
        {
            mc_ttl = ttl;
        }
        /// <summary>
        /// Each call makes a fresh socket via common(), binds it to all local interfaces on mc_port
        /// and joins the group there, keeping the membership option for leaveGroup.
        /// </summary>
        public void joinGroup(IPAddress mcastAddr)
        {
            inetAddress = mcastAddr;
            common();
            IPAddress anyAddr = IPAddress.Any;                          // INADDR_ANY
            System.Net.EndPoint localEP = new IPEndPoint(anyAddr, mc_port);        // socket address object
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, MulticastSocket.flag_on);
            sock.Bind(localEP);

            mcastOption = new MulticastOption(inetAddress, anyAddr);
            sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);

        }

        /// <summary>
        /// Drops the membership saved by joinGroup; the argument is not read.
        /// </summary>
        public void leaveGroup(IPAddress mcastaddr)
        {
            if (mc_port == 0) return;                           // ensure group has been created
            sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcastOption);
        }

        /// <summary>
        /// High nibble first: {0x3C, 0x05} gives "3C05"; an empty array gives an empty string.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            char[] chars = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                chars[i * 2] = hexDigits[b >> 4];
                chars[i * 2 + 1] = hexDigits[b & 0xF];
            }
            return new string(chars);
        }

        /// <summary>
        /// The TTL set on the socket comes from ttl, not the mc_ttl field; sock must have been
        /// connected by init, as Send names no destination.
        /// </summary>
        public void send(DatagramPacket p, uint ttl)
        {
            int mc_ttl = (int)ttl;
            if (EndPoint.debug5) Log.Message(" multicast ttl before send: " + mc_ttl + " length " + p._data.Length);
            sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, mc_ttl);
            sock.Send(p._data, (int)p._length, SocketFlags.None);
            if (EndPoint.debug5) Log.Message("Sending multicast packet ");
        }

        public void init()
        {
            common();
            mc_ttl = 15;
            IPEndPoint callerEP = new IPEndPoint(inetAddress, mc_port);  // socket address object
            sock.Connect(callerEP);
        }

        /// <summary>
        /// Blocks for one datagram, writes it from offset 0 of p._data and keeps its byte count and
        /// source address; the source port is dropped.
        /// </summary>
        public void receive(DatagramPacket p)
        {
            if (EndPoint.debug5) Log.Message("Receiving multicast packet. length " + p._data.Length);

            System.Net.EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            p._length = (uint)sock.ReceiveFrom(p._data, ref from);
            p._address = ((IPEndPoint)from).Address;
            if (EndPoint.debug5) Log.Message("Received multicast packet from : " + from);
        }

        public void close()
        {
            sock.Close();
        }

        public void common()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }
    }
}
