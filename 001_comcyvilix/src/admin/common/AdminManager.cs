/*
 * Starts and stops the admin side in a fixed sequence. setupAdmin reads the install directory from
 * the registry, runs the license check, may offer an update, copies network settings from the
 * admin config, and then starts the TCP listener and the admin client. Each stage writes to the
 * shared CyvilixConstants fields that later stages read, so the order matters: the license key
 * path is built from CyvilixHome, and the listener binds to the IP address resolved during the
 * license stage. Most stage failures are rethrown as CyvilixException with an error code.
 * stopAdmin tears down the listener and the client.
 */
using System;
using Microsoft.Win32;
using System.Security;

using com.cyvilix.common;

namespace com.cyvilix.admin.common
{
	/// <summary>
	///    This is the access class for admin server. 
	///    This class provides the services through which Admin GUI Connects to admin server.
	/// </summary>
	public class AdminManager
	{
		/// <summary>
		///  Initiliazes the admin server. Should be the first function call from the client
		/// </summary>
		public static bool setupAdmin()
		{
			#region "checking registry"
		
			CyvilixConstants.IsAdmin = true;

			try
			{
				// If the subkey is missing, OpenSubKey returns null and the next line throws,
				// which ends in the AMS1001 catch. An empty or absent INSTALLDIR only shows a
				// message box, and setup continues.
				RegistryKey _key = Registry.LocalMachine.OpenSubKey(@"Software\cyviLix Technologies");
				CyvilixConstants.CyvilixHome = (string) _key.GetValue("INSTALLDIR");
				if(CyvilixConstants.CyvilixHome == null || CyvilixConstants.CyvilixHome.Equals(""))
					System.Windows.Forms.MessageBox.Show(@"Invalid registry key. HKEY_LOCAL_MACHINE\Software\cyviLix Technologies\INSTALLDIR.  Please reinstall XConsole.");
			}
			catch(Exception)
			{
				throw new CyvilixException(@"Cyvilix Errorcode: AMS1001: Invalid registry key. HKEY_LOCAL_MACHINE\Software\cyviLix Technologies\INSTALLDIR.  Please reinstall XConsole.");
			}

			#endregion

			#region "checking license"
			try 
			{
				// IsExpired returns false only when the key file exists, its signature verifies
				// and its expiry date is not yet past. An exception from reading the key file is
				// also wrapped as AMS1002 below.
				if(!LicenseVerifier.GetInstance().IsExpired()) 
				{
					string _hostname = System.Net.Dns.GetHostName();
					System.Net.IPHostEntry _host = System.Net.Dns.GetHostByName(_hostname);
					System.Net.IPAddress[] _addrs = _host.AddressList;
					// Takes the first address the resolver lists. An empty list throws into the
					// AMS1002 catch.
					System.Net.IPAddress _lIP = _addrs[0];
					CyvilixConstants.HostIPAddress = _lIP.ToString();
					CyvilixConstants.HostName =  _host.HostName.ToUpper();

					RemoteEndPoint _rep = (RemoteEndPoint)CyvilixConstants.HostIPAddress;
					RemoteEndPoint _realName = (RemoteEndPoint)CyvilixConstants.HostName;
				} 
				else 
				{
					// The catch below catches this too, so the license message reaches the caller
					// inside the AMS1002 text.
					throw new CyvilixException(LicenseVerifier.GetInstance().DisplayMessage);
				}
			}
			catch(Exception e)
			{
				throw new CyvilixException("Cyvilix ErrorCode: AMS1002: Exception raised while getting host information. \r\n " + e.Message);
			}
			
			#endregion

			#region "check for updates"

			// Stays true when the subkey can't be opened or the value can't be converted. A
			// missing NOUPDATES value converts from null to false, which turns updating on.
			bool _updatingTurnedOff = true;
			
			try 
			{
				RegistryKey _key = Registry.LocalMachine.OpenSubKey(@"Software\cyviLix Technologies");
				_updatingTurnedOff = Convert.ToBoolean(_key.GetValue("NOUPDATES"));
			}
			catch(Exception e) 
			{
				Log.Warning("error thrown while accessing registry NOUPDATES", e);
			}

			if (!_updatingTurnedOff) 
			{
				UpdateStatus _update = AutoUpdater.GetUpdateStatus(true);
				if (_update == UpdateStatus.ApplyUpdate) 
				{
					if (System.Windows.Forms.DialogResult.Yes == 
						System.Windows.Forms.MessageBox.Show(AutoUpdater.updateText, "Update Available", System.Windows.Forms.MessageBoxButtons.YesNo))
					{
						try 
						{
							AutoUpdater.ApplyUpdate();
						}
						catch (SecurityException) 
						{
							System.Windows.Forms.MessageBox.Show(AutoUpdater.updateErrorText, "Update Error");
						}
						// Once the user accepts, the exe is relaunched whether or not ApplyUpdate
						// succeeded. This is the only path that returns false, and it skips config
						// loading and the listener.
						AutoUpdater.RelaunchExe(true);
						return false;
					}
				}
			}
			#endregion

			#region "loading configuration"
			try
			{
				CyvilixConstants.HostListeningPort = XmlAdminConfig.HostListeningPort;
				CyvilixConstants.McastAddress = XmlAdminConfig.McastAddress;
				CyvilixConstants.McastPort = XmlAdminConfig.McastPort;
				CyvilixConstants.PGMAddress = XmlAdminConfig.PGMAddress; 
				CyvilixConstants.PGMPort = XmlAdminConfig.PGMPort; 
				CyvilixConstants.P2pChainPort = XmlAdminConfig.P2pChainPort;
				ActivityTimer.calledOnce = true;
			}
			catch(Exception e)
			{
				throw new CyvilixException("Cyvilix ErrorCode AM1003: "+ e.Message);
			}
			#endregion

			#region "starting listener"
			try
			{				
				Log.Message("Initiating start on Admin server.");
				// Initialize returns the listener thread, which is started on the next line. It
				// binds to the address and port stored in the earlier stages.
				System.Threading.Thread tcpListener = TCPListener.GetInstance().Initialize(System.Net.IPAddress.Parse(CyvilixConstants.HostIPAddress), CyvilixConstants.HostListeningPort);
				tcpListener.Start();
			
				Log.Message("Admin server started - hostname: " +  CyvilixConstants.HostName +" , port: " 
					+ CyvilixConstants.HostListeningPort + " and IP: " + CyvilixConstants.HostIPAddress);

				AdminClient.GetInstance().Initialize();

				Log.Message("quabeRel Client started.");

			}
			catch(Exception ee)
			{
				// Each stop has its own try, so a failing stop neither skips the other nor
				// replaces the AM1004 error.
				try {TCPListener.GetInstance().Stop();} catch(Exception) {}
				try {AdminClient.GetInstance().Stop();} catch(Exception) {}
				throw new CyvilixException("Cyvilix ErrorCode: AM1004: "+ ee.Message);
			}
			#endregion

			return true;
		}

		/// <summary>
		///  shutdown the admin server
		/// </summary>
		public static void stopAdmin()
		{
			// Listener stop errors are ignored; only client stop errors are logged.
			try { TCPListener.GetInstance().Stop(); } 
			catch(Exception) {}
			try 
			{
				AdminClient.GetInstance().Stop();
			}
			catch(Exception e) 
			{
				Log.Error("CyviLix ErrorCode: AM1005: Error while stopping admin server", e);
			}
		}
	}
}
