namespace com.cyvilix.reliable
{
	/// <summary>
	/// Summary description for DeadListener
	/// </summary>
	public interface DeadListener
	{
		/// <summary>
		/// A ushort id, so member ids fall between 0 and 65535.
		/// </summary>
		void onDead(ushort id);
	}
}
