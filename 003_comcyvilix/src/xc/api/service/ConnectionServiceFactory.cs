/*
 * Maps a connection type to a service. Remote gives the shared TcpConnectionService instance,
 * while Local or any other value gives null.
 */
using com.cyvilix.xc.api.client;

namespace com.cyvilix.xc.api.service
{
				public class ConnectionServiceFactory
				{
								public static BaseConnectionService GetConnectionService(ServiceConnectionType connection) 
								{
												BaseConnectionService service = null;
												switch(connection) 
												{
																case ServiceConnectionType.Remote:
																service = TcpConnectionService.GetInstance();
																break;
												}
												return service;
								}
				}
}
