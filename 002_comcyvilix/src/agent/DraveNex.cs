using System;
using System.Net;
using System.IO.Ports;
using System.Net.Sockets;

using Microsoft.Win32;

using System.ServiceProcess;
using System.Threading;

using com.cyvilix.common;

namespace com.cyvilix.agent
{
    /// <summary>
    /// Process-wide singleton that owns two threads. Slot 0 holds the TCP listener and slot 1 the
    /// TCP client; the restart methods, Stop and Join rely on this order.
    /// </summary>
    public class DraveNex
    {
        // singleton
        private static DraveNex _agent = null;

        private Thread[] _threads;
        private static long activeTicks = DateTime.Now.Ticks;

        /// <summary>
        /// Sets the host identity in CyvilixConstants for the rest of the agent. The IP must be set
        /// before the host name.
        /// </summary>
        private DraveNex()
        {
            _threads = new Thread[2];

            // This refers to the port from where new tcp connection will be accepted
            CyvilixConstants.HostListeningPort = CyvilixConstants.AgentTCPListenerPort;

            // Make sure to set host IP address default before setting hostname, the setHostname function needs host ip address.
            string name = System.Net.Dns.GetHostName();

            // Takes the first address DNS returns for the host name, and the listener binds to
            // that address. An empty address list throws here, before anything starts.
            IPHostEntry entry = System.Net.Dns.GetHostByName(name);

            CyvilixConstants.HostIPAddress = entry.AddressList[0].ToString();

            // The upper-cased name is the one the WMI queries in CommandHelper use.
            CyvilixConstants.HostName = entry.HostName.ToUpper();
            Log.Message("Agent Starting: Setting Hostname " + CyvilixConstants.HostName);
            // set the startup IP address
            RemoteEndPoint ep = CyvilixConstants.HostIPAddress;

            // set the startup hostname
            RemoteEndPoint hEP = CyvilixConstants.HostName; 

        }

        /// <summary>
        /// The first call runs the constructor, which does DNS lookups and can block.
        /// </summary>
        public static DraveNex GetInstance()
        {
            if (_agent == null)
                _agent = new DraveNex();
           
            return _agent;
        }
        public void Start()
        {
            try
            {
                RegistryKey RootKey = Registry.LocalMachine;
                // OpenSubKey returns null for a missing key, so the next line then throws and
                // Start fails.
                RegistryKey DraveNexKey = RootKey.OpenSubKey("Software\\cyviLix Technologies");
               
                //Set the home directory. This is needed in TCPListener to dump request xml
                CyvilixConstants.CyvilixHome = (string)DraveNexKey.GetValue("AGENTINSTALLDIR");

                int count = 0;

                //start thread to listen for tcp connections
                 if (CyvilixConstants.CyvilixHome != null && !CyvilixConstants.CyvilixHome.Equals(""))
                  {
                    Log.Message("Starting listener thread on local IP" + IPAddress.Parse(CyvilixConstants.HostIPAddress));
                    Log.Message("Version of this agent is: " + AutoUpdater.GetThisVersion());

                    _threads[count] = TCPListener.GetInstance().Initialize(IPAddress.Parse(CyvilixConstants.HostIPAddress), CyvilixConstants.HostListeningPort);                    
                    // The post-increment puts the listener in slot 0 and the client in slot 1.
                    _threads[count++].Start();

                    // start a thread to deal with the agent 
                    Log.Message("Starting client thread...");
                    _threads[count] = TCPClient.GetInstance().Initialize();
                    _threads[count++].Start();                    
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Tears down the listener, ignoring errors, then always starts a fresh listener thread in
        /// slot 0.
        /// </summary>
        public void ReStartTCPListener()
        {
            try
            {
                TCPListener.GetInstance().Stop();
            }
            catch (System.Exception) { }

            try
            {
                if (_threads[0].IsAlive)
                    _threads[0].Abort();
            }
            catch (System.Exception) { }

            //reinit
            Log.Message("Re Starting listener thread...");

            _threads[0] = TCPListener.GetInstance().Initialize(IPAddress.Parse(CyvilixConstants.HostIPAddress), CyvilixConstants.HostListeningPort);
            
            _threads[0].Start();
        }

        /// <summary>
        /// Same as ReStartTCPListener, for the client thread in slot 1.
        /// </summary>
        public void ReStartTCPClient()
        {
            try
            {
                TCPClient.GetInstance().Stop();                
            }
            catch (System.Exception ) { }

            try
            {
                if (_threads[1].IsAlive)
                    _threads[1].Abort();
            }
            catch (System.Exception ) { }

            Log.Message("Restarting TCP client...");

            _threads[1] = TCPClient.GetInstance().Initialize();
            
            _threads[1].Start(); 
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Each shutdown step has its own try, so one failure does not stop the rest.
        /// </summary>
        public void Stop()
        {
           
            // send stop to the _tcpListener
            try
            {
                TCPListener.GetInstance().Stop();
                TCPClient.GetInstance().Stop();

                // interrupt!
                if (_threads[0].IsAlive)
                    _threads[0].Abort();
            }
            catch (Exception ) { }

            try
            {
                TCPClient.GetInstance().Stop();
                
                // interrupt!
                if (_threads[1].IsAlive)
                    _threads[1].Abort(); 

            }
            catch (Exception ) { }

            try
            {
                if ((MulticastListener.GetInstance()).IsActive())
                    MulticastListener.GetInstance().Stop();
            }
            catch (Exception ) { }
            
            try
            {
                if ((PGMListener.GetInstance()).IsActive())
                    PGMListener.GetInstance().Stop();
            }
            catch (Exception ) { }

        }
        /// <summary>
        /// Blocks until both worker threads end.
        /// </summary>
        public void Join()
        {
            _threads[0].Join();
            _threads[1].Join();
        }
    }
}
