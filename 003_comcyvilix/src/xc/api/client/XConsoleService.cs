/*
 * A client front end for the admin side. It starts, stops and probes the admin Windows service
 * through AdministrativeService and hands out the task service. Each constructor writes the admin
 * host name and first resolved IP, and in one case the port, into the static CyvilixConstants.
 * TcpConnectionService.Connect reads the host name and port from there, so the last instance built
 * or setter called decides where later connections go.
 */
using System;
using System.Runtime.InteropServices;
using com.cyvilix.common;
using com.cyvilix.xc.api.service;
using com.cyvilix.xc.api.exception;
using System.Net;

namespace com.cyvilix.xc.api.client 
{
				[Guid("671410F5-0E12-485b-9434-498434560E74")]
				public class XConsoleService : XConsoleServiceInterface,IDisposable
				{
								private AdministrativeService _adminService=null;
								private TaskServiceInterface  _taskServiceInterface=null;

								public XConsoleService ()
								{ 
												_adminService = new AdministrativeService ();
												_taskServiceInterface = new TaskServiceImpl ();
												String hostname = System.Net.Dns.GetHostName ();
												System.Net.IPHostEntry he = System.Net.Dns.GetHostByName (hostname);
												System.Net.IPAddress[] ips = he.AddressList;
												// Only the first address is kept, and an empty list
												// makes ips[0] throw IndexOutOfRangeException.
												// Connect resolves the name again on its own and
												// tries every address.
												System.Net.IPAddress ip = ips [0];
												CyvilixConstants.AdminIPAddress = ip.ToString ();
												// Only this constructor upper-cases the name. The
												// others store the name as given.
												CyvilixConstants.AdminHostName = hostname.ToUpper ();
								}

								public XConsoleService (string hostname)
								{
												_adminService = new AdministrativeService ();
												_taskServiceInterface = new TaskServiceImpl ();
												CyvilixConstants.AdminHostName = hostname;
												System.Net.IPHostEntry he = System.Net.Dns.GetHostByName (hostname);
												System.Net.IPAddress[] ips = he.AddressList;
												System.Net.IPAddress ip = ips [0];
												CyvilixConstants.AdminIPAddress = ip.ToString ();

								}

								public XConsoleService(string hostname, int port)
								{
												_adminService = new AdministrativeService ();
												_taskServiceInterface = new TaskServiceImpl ();
												CyvilixConstants.AdminHostName = hostname;
												System.Net.IPHostEntry he = System.Net.Dns.GetHostByName (hostname);
												System.Net.IPAddress[] ips = he.AddressList;
												System.Net.IPAddress ip = ips [0];
												CyvilixConstants.AdminIPAddress = ip.ToString ();
												CyvilixConstants.AdminListeningPort= port;
								}

								/// <summary>
								/// Changes only the name. AdminIPAddress keeps the value set at
								/// construction, but later connections resolve the new name.
								/// </summary>
								public void SetAdminHost (String hostname) {
												CyvilixConstants.AdminHostName = hostname;
								}

								public void SetAdminPort (int port) {
												CyvilixConstants.AdminListeningPort = port;
								}

								public void StartService () {
												_adminService.StartAdmin ();
								}

								public void StopService () {
												_adminService.StopAdmin ();
								}

								public bool IsServiceRunning () {
												return _adminService.IsAdminAlive ();
								}

								public TaskServiceInterface GetTaskService () {
												return _taskServiceInterface;
								}


								/// <summary>
								/// The cast works because the constructors are the only places that
								/// set this field, and each sets it to a TaskServiceImpl.
								/// </summary>
								public void Dispose() {
												((TaskServiceImpl)this._taskServiceInterface).Dispose ();
												this._adminService.Dispose ();
												System.GC.SuppressFinalize (this);
								}
				}
}
