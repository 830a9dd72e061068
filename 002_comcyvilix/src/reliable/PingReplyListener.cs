using System.Net;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// Interface representing Contract for CallBack for Ping Reply
    /// </summary>
    public interface PingReplyListener
    {
        /// <summary>
        /// Called with the address of the host that answered the ping.
        /// </summary>
        void onPingReply(IPAddress p);
    }
}
