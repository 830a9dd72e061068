/*
 * A single shared client sends the agent's queued tasks to the admin. Its background loop, `Run`,
 * takes one task at a time from `TaskHandler`. For each task it opens a new `TcpClient` to the
 * admin, trying the hostname first and the stored IP second. The task then runs over that stream
 * and the connection is closed. The admin IP and port start from `XmlAgentConfig`'s last known
 * values and are written back whenever they change. `Initialize` returns an unstarted thread that
 * the caller must start, and `Stop` ends the loop and discards the shared instance.
 */
using System;
using System.Net.Sockets;
using com.cyvilix.common;
using System.Xml.Serialization;
using System.Threading;

namespace com.cyvilix.agent
{
    public class TCPClient
    {
        /// <summary>
        /// Built lazily by `GetInstance`. `Stop` sets it back to null, so the next `GetInstance`
        /// builds a fresh client that reloads the admin address from config.
        /// </summary>
        private static TCPClient _instance = null;

        private int _adminIPPort;
        /// <summary>
        /// Replaced by a new `TcpClient` for every task in `Run`, and again when the hostname
        /// connect fails.
        /// </summary>
        private TcpClient _socket = null;
        /// <summary>
        /// `Run` keeps looping while this is true; only `Stop` clears it.
        /// </summary>
        private Boolean _open = true;

        private string _adminIPAddr = String.Empty;
        private string _adminHostname = String.Empty;

        private TCPClient()
        {
            // The fields start empty and zero, so any stored non-empty IP with a nonzero port
            // counts as a change. It is copied in and written back to the config file unchanged.
            SetAdminInfo(XmlAgentConfig.LastKnownAdminIP, XmlAgentConfig.LastKnownAdminPort);

            ActivityTimer.updateTicks();
        }

        public static TCPClient GetInstance()
        {
            if (_instance == null) _instance = new TCPClient();
            return _instance;
        }

        public Thread Initialize()
        {
            try
            {
                // The thread is returned unstarted, and the caller must call `Start`.
                Thread newThread = new Thread(new ThreadStart(Run));
                // A background thread does not keep the process alive on shutdown.
                newThread.IsBackground = true;
                return newThread;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public string AdminHostname
        {
            get { return _adminHostname; }
        }

        public string AdminHostIP
        {
            get { return _adminIPAddr; }
        }

        public void SetAdminInfo(String ip, int port)
        {
            // A null or empty IP, or port 0, leaves the previous address in place.
            if (ip != null && !ip.Equals(string.Empty) && port != 0)
            {
                // For example, with the same IP and the port going from 9000 to 9001, the port
                // differs, so both fields are updated.
                if ((_adminIPAddr != null && !_adminIPAddr.Equals(ip)) || _adminIPPort != port)
                {
                    _adminIPAddr = ip;
                    _adminIPPort = port;

                    // Update the xml agent config;
                    XmlAgentConfig.LastKnownAdminIP = ip;
                    XmlAgentConfig.LastKnownAdminPort = port;
                    Log.Message("TcpClient. Set IP and Port. IP = " + ip + " port = " + port);
                }
            }
        }

        public void SetAdminHostname(String name)
        {
            // An empty name keeps the current hostname, and a repeated name is ignored without
            // logging.
            if (_adminHostname == null || (!name.Equals("") && !_adminHostname.Equals(name)))
            {
                _adminHostname = name;
                Log.Message("TcpClient. Set hostname = " + _adminHostname);
            }
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="SocketException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public void CreateAdminSocketConnection()
        {
            //
            // Connect by hostname; fall back to the IP address if that fails.
            //
            if (_adminHostname == null)
            {
                Log.Message("TCPClient trying to connect to admin");

                _socket.Connect(System.Net.IPAddress.Parse(_adminIPAddr), _adminIPPort);
            }
            else
            {
                try
                {
                    Log.Message("TCPClient trying to connect to admin");
                    // The hostname is resolved by DNS, and any failure falls through to the
                    // IP-only path below.
                    _socket.Connect(_adminHostname, _adminIPPort);
                }
                catch (Exception)
                {
                    // Fall back to trusting the IP and noly IP
                    // Window appears to have some issues with calling Connect twice
                    // on the same socket.
                    try
                    {
                        // Errors from closing the failed socket are ignored because it is about to
                        // be replaced.
                        _socket.Close();
                    }
                    catch (Exception)
                    {
                    }

                    // A new client is needed because the old one has just been closed.
                    _socket = new TcpClient();


                    // Exceptions here reach `Run`, which logs them and drops the task.
                    _socket.Connect(System.Net.IPAddress.Parse(_adminIPAddr), _adminIPPort);
                }
            }

        }

        public void Stop()
        {
            try
            {
                // `Run` reads this only at the top of each pass. A thread blocked in
                // `RemoveNextTask` stays there until the queue is pulsed.
                _open = false;
                _instance = null;

                if (_socket != null)
                    _socket.Close();

                _socket = null;

            }
            catch (Exception)
            {
                // eat it.
            }
        }

        private void execute(com.cyvilix.common.Task task)
        {
            try
            {
                // The task reads and writes over the already connected stream, so
                // `CreateAdminSocketConnection` must have succeeded first.
                task.execute(_socket.GetStream());
            }
            catch (Exception ex)
            {
                Log.Error("Cyvilix ErrorCode:TPCL1001: TCPCLient.execute(). Exception while executing task.", ex);
                // Rethrown so that `Run` logs it under its own code and skips the normal close.
                throw;
            }
        }

        /// <summary>
        /// Process tasks assigned to agent
        /// </summary>
        private void Run()
        {
            while (_open)
            {
                // This blocks while the queue is empty and can return null after waking, in which
                // case the loop simply asks again.
                com.cyvilix.common.Task task = TaskHandler.getInstance().RemoveNextTask();

                if (task != null)
                {
                    try
                    {
                        Log.Message("Executing task - > " + task.TaskName + " id: " + task.TaskID);

                        // Every task gets its own connection to the admin.
                        _socket = new TcpClient();
                        CreateAdminSocketConnection();

                        execute(task);

                        // Not reached when `execute` throws; the next task's `new TcpClient`
                        // replaces this one.
                        _socket.Close();
                        Log.Message("Done executing task id: " + task.TaskID);

                    }
                    catch (Exception ex)
                    {
                        // The task was already dequeued, so a failed task is not sent again.
                        Log.Error("Cyvilix ErrorCode: TCPL1002: TCPClient.Run(). Exception executing queued task " + task.TaskName + " id: " + task.TaskID, ex);
                    }
                }
            }
        }
    }
}
