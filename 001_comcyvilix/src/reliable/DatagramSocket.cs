using System;
using System.Net;
using System.Net.Sockets;

namespace com.cyvilix.reliable
{
	/// <summary>
	/// A unicast UDP socket. Binding a port that is taken throws, so callers can try the next
	/// one; a receive that fails, as on a closed socket, throws CyviLixRMException.
	/// </summary>
	public class DatagramSocket
	{
		public Socket _socket;

		public DatagramSocket()
		{
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		}

		public DatagramSocket(uint port) : this()
		{
			// Mono turns address reuse on for every socket; off, a taken port fails to bind.
			_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
			_socket.Bind(new IPEndPoint(IPAddress.Any, (int)port));
		}

		public void send(DatagramPacket p)
		{
			_socket.SendTo(p._data, (int)p._length, SocketFlags.None, new IPEndPoint(p._address, (int)p._port));
		}

		public void receive(ref DatagramPacket p)
		{
			System.Net.EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				p._length = (uint)_socket.ReceiveFrom(p._data, ref from);
			}
			catch (Exception e)
			{
				throw new CyviLixRMException("Unable to receive via ucast. cyviLix ErrorCode: DS1001 " + e.Message);
			}
			p._address = ((IPEndPoint)from).Address;
			p._port = (uint)((IPEndPoint)from).Port;
		}

		public void close()
		{
			_socket.Close();
		}
	}
}
