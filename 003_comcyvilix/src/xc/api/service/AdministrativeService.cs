using System;
using com.cyvilix.xc.api.client;

namespace com.cyvilix.xc.api.service
{
				public class AdministrativeService:IDisposable
				{
								public AdministrativeService ()
								{
								}

								/// <summary>
								/// Always reports false without doing anything.
								/// </summary>
								public bool StartAdmin () {
												return false;
								}

								public bool StopAdmin () {
												return false;
								}

								/// <summary>
								/// Alive means a TCP connection to the admin could be opened; the
								/// connection is always closed again.
								/// </summary>
								public bool IsAdminAlive () {
												bool isAlive = true;

												try
												{
																ConnectionServiceFactory.GetConnectionService(ServiceConnectionType.Remote).Connect();
												}
												catch(Exception)
												{
																isAlive = false;
												}
												finally
												{
																// Runs even after a failed connect, so it must
																// tolerate having no socket.
																ConnectionServiceFactory.GetConnectionService(ServiceConnectionType.Remote).Disconnect();
												}

												return isAlive;
								}

								public String[] pingDomain () {
												return null;
								}

								public String[] getActiveAgents () {
												return null;
								}

								public void Dispose () 
								{
												System.GC.SuppressFinalize (this);
								}
				} //class AdministrativeService
}
