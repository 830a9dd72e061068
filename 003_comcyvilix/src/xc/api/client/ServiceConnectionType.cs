/*
 * Chooses the connection kind. ConnectionServiceFactory handles only Remote.
 */
using com.cyvilix.common;


namespace com.cyvilix.xc.api.client 
{
				public enum ServiceConnectionType 
				{
								Remote,
								Local
				};
}
