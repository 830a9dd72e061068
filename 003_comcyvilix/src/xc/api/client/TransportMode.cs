/*
 * Lists three delivery modes: Unicast, UnicastChain and ReliableMulticast.
 */
namespace com.cyvilix.xc.api.client
{
		public enum TransportMode {
			Unicast,
			UnicastChain,
			ReliableMulticast
		}
}
