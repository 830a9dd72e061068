using System.Net;

namespace com.cyvilix.reliable
{
	/// <summary>
	/// Summary description for PingReplyListener.
	/// </summary>
	public interface PingReplyListener
	{
		void onPingReply(IPAddress p);
	}
}
