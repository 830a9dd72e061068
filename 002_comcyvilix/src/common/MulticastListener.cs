using System;
using System.Net.Sockets;
using System.Threading;

using com.cyvilix.reliable;

namespace com.cyvilix.common
{
    /// <summary>
    /// Singleton that receives reliable multicast through RMCast and parses each delivered stream
    /// on its own background thread.
    /// </summary>
    public class MulticastListener
    {
        private static RMCast _socket = null;
        private static MulticastListener _instance = null;

        private bool _running = false;

        private static bool _calledOnce = false;

        private MulticastListener()
        {
        }
        
        public static MulticastListener GetInstance()
        {
            if (null == _instance)
                _instance = new MulticastListener();

            return (_instance);
        }

        /// <summary>
        /// A socket is created whenever the endpoint is not started, whether or not Initialize ran
        /// before. So a repeated call while the endpoint is down creates and registers a new
        /// socket.
        /// </summary>
        public void Initialize(string localAddr, int port)
        {
            //endpoint initialization
            if (!EndPoint._started)
            {             
                _socket = new RMCast(localAddr, port);

                _socket.setMTU(CyvilixConstants.MulticastMTU);              
                _socket.asyncStart();

                _socket.RegisterConnectionCB(new AsyncConnectionCB(handleMcastCB), null);

                Log.Message("MLST:EndPoint not started. Starting it again");
                RMCast.setDebug(2, true);
                RMCast.setDebug(4, true);
            }

            // After the first call this returns before setting _running, so a later Initialize
            // does not undo Stop.
            if (_calledOnce)
                return;

            _running = true;

            _calledOnce = true;
        }

        public bool IsActive()
        {
            if(_socket == null)
                    Log.Message("MLST: Multicast Socket null");

            if (!EndPoint._started)
                Log.Message("MLST:EndPoint not started");

            if (!_running)
                Log.Message("MLST:This thread is not running");


            if (null != _socket && EndPoint._started && _running)
                return (true);

            else
                return (false);
        }

        public void Stop()
        {
            _running = false;
        }


        /// <summary>
        /// After Stop, callbacks are ignored but the socket keeps running.
        /// </summary>
        private void handleMcastCB(IAsyncConnectionResult ar)
        {
            if (!_running)
                return;

            Log.Message("Handling mcast cb");
             Thread t = new Thread(new ThreadStart(Run));
             Log.Message("Starting new thread");
             // As a background thread, it does not keep the process alive at shutdown.
             t.IsBackground = true;
             t.Start();
        }

        // thread
        private void Run()
        {
            // connection socket
            MCastSocketStream stream = new MCastSocketStream(_socket);

            // Each job's exceptions are logged, and the thread ends after one stream.
            try
            {
                Log.Message("Multicast parser started");

                XMLStreamParser parser = new XMLStreamParser(stream, null, true);
                parser.Start();
                
            }
            catch (SocketException se)
            {
                Log.Error("Cyvilix ErrorCode: AGML 1001: SocketException while processing client request ", se);
            }
            catch (ObjectDisposedException e)
            {
                Log.Error("Cyvilix ErrorCode: AGML 1002: General exception", e);
            }
            catch (Exception e)
            {
                Log.Error("Cyvilix ErrorCode: AGML 1003: General exception", e);
            }

            Log.Message("Done with an mcast job and thread");
        }
        
    }
}
