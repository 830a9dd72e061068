using System.Net;

namespace com.cyvilix.reliable
{
	/// <summary>
	/// A datagram: its buffer, the number of bytes used, and the far address and port (the
	/// destination when sending, the source once received).
	/// </summary>
	public class DatagramPacket
	{
		public byte[] _data;
		public uint _length;
		public IPAddress _address;
		public uint _port;

		public DatagramPacket(byte[] data, uint length)
		{
			_data = data;
			_length = length;
		}

		public DatagramPacket(byte[] data, uint length, string host, uint port)
		{
			_data = data;
			_length = length;
			_address = IPAddress.Parse(host);
			_port = port;
		}

		public IPAddress getAddress()
		{
			return _address;
		}
	}
}
