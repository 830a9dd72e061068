/*
 * Controls the local XConsole Windows service through ServiceController, using the service name in
 * CyvilixConstants. It tests liveness by opening and closing a TCP connection to the admin.
 */
using System;
using System.ServiceProcess;
using com.cyvilix.common;
using com.cyvilix.xc.api.client;

namespace com.cyvilix.xc.api.service
{
				public class AdministrativeService:IDisposable
				{
								public AdministrativeService ()
								{
								}

								/// <summary>
								/// Starts the cyviLix XConsole Service of this machine; false when it
								/// already runs. An unknown service throws InvalidOperationException.
								/// </summary>
								public bool StartAdmin () {
												return ControlAdmin (true);
								}

								public bool StopAdmin () {
												return ControlAdmin (false);
								}

								/// <summary>
								/// Only Running counts as started. For example, starting while
								/// Stopped gives false == true, which is false, so Start is called.
								/// Stopping while Paused returns false, since Paused is not
								/// Running. Start and Stop only send the request and do not wait
								/// for the new status.
								/// </summary>
								private bool ControlAdmin (bool start) {
												ServiceController service = new ServiceController (CyvilixConstants.CYVILIX_XCONSOLE_SERVICE);
												if ((service.Status == ServiceControllerStatus.Running) == start)
																return false;
												if (start)
																service.Start ();
												else
																service.Stop ();
												return true;
								}

								/// <summary>
								/// The service counts as alive when Connect succeeds. The factory
								/// returns the same TcpConnectionService both times, so the finally
								/// block closes the socket that Connect opened.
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
