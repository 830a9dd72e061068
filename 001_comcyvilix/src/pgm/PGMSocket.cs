namespace com.cyvilix.pgm
{
	/// <summary>
	/// Summary description for PGMSocket.
	/// </summary>
	public interface PGMSocket
	{
		void Send(byte[] data, int length);
		void Accept();
		void Close();
		/// <summary>
		/// Returns an int count, written into buffer with at most size bytes requested.
		/// </summary>
		int Receive(byte[] buffer, int size);
		bool IsSender();
	}
}
