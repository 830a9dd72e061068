/*
 * A single shared server accepts inbound connections carrying task results and passes each socket
 * to an `XMLStreamParser`. `Initialize` creates the listener and an unstarted background thread.
 * That thread's `Run` starts listening and keeps accepting for as long as the listener is active.
 * `Stop` halts the listener, which ends that loop, and clears the shared instance.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.cyvilix.common;

namespace com.cyvilix.agent
{
    /// <summary>
    /// This class is used to listen for incoming Tcp socket connections for task results.
    /// </summary>
    public class TCPListener
    {

        /// <summary>
        /// Local socket server that receives Task results from LAN nodes
        /// </summary>
        private class CyvilixListener : TcpListener
        {
            /// <summary>
            /// The base listener is bound to `IPAddress.Any` on the given port.
            /// </summary>
            public CyvilixListener(IPAddress addr, int port)
                : base(IPAddress.Any, port)
            {
            }

            /// <summary>
            /// Exposes the protected `Active` flag, which is true between `Start` and `Stop`.
            /// </summary>
            public bool isActive()
            {
                return Active;
            }
        }

        /// <summary>
        /// Cleared by `Stop`, so a later `GetInstance` returns a new instance that needs
        /// `Initialize` again.
        /// </summary>
        private static TCPListener _instance = null;
        private CyvilixListener _server;

        private TCPListener()
        {

        }

        public static TCPListener GetInstance()
        {
            if (_instance == null) _instance = new TCPListener();
            return _instance;
        }

        /// <summary>
        /// Checks if the local TcpServer is running
        /// </summary>
        /// <returns></returns>
        public Boolean IsActive()
        {
            // Returns false before `Initialize`, and also before the `Run` thread has called
            // `Start`.
            if (_server == null || !_server.isActive()) return false;
            return true;
        }

        public Thread Initialize(IPAddress localAddr, int port)
        {
            try
            {
                Log.Message("initializing cyvilix listener " + localAddr + " port " + port);

                // Constructing the listener does not bind the port; binding happens in `Start`
                // inside `Run`.
                _server = new CyvilixListener(localAddr, port);

                Log.Message("Trying to create new TCPListener thread ");

                // The thread is returned unstarted, and the caller must call `Start`.
                Thread newThread = new Thread(new ThreadStart(Run));
                Log.Message("Created new TCPListener thread ");

                newThread.IsBackground = true;
                return newThread;
            }
            catch (Exception)
            {
                Log.Message("caught exception");
                throw;
            }
        }

        /// <summary>
        /// Stops the TcpServer thread and cleans up
        /// </summary>
        public void Stop()
        {
            // cleanup
            if (_server != null && _server.isActive()) _server.Stop();
            _instance = null;
        }

        private void Run()
        {
            // This binds and begins listening. It runs before the loop's try block, so a bind
            // failure is not caught by the handlers below.
            _server.Start();
            Byte[] bytes = new Byte[CyvilixConstants.BufferLength];

            // Once `Stop` has run, `Active` is false and the loop ends.
            while (_server.isActive())
            {
                Socket socket = null;
                try
                {
                    // blocking
                    Log.Message("Waiting for a connection");

                    // Blocks until a client connects. If `Stop` is called meanwhile the call
                    // fails, the exception is handled below and the loop condition is checked
                    // again.
                    socket = _server.AcceptSocket();
                    if (socket.Connected)
                    {
                        Log.Message("Connected..");

                        // The parser reads from a `NetworkStream` over the accepted socket, and
                        // the socket is also passed to `Start`.
                        XMLStreamParser xmlStreamParser = new XMLStreamParser(new NetworkStream(socket), null);
                        xmlStreamParser.Start(socket);
                    }
                }
                catch (SocketException se)
                {
                    // The error is logged and the loop goes on to accept the next connection.
                    Log.Error("Cyvilix ErrorCode: ATCL 1001: SocketException while processing client request ", se);
                }
                catch (ObjectDisposedException)
                {
                    // eat it. 
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and accepting continues.
                    Log.Error("Cyvilix ErrorCode: ATCL 1002: Unknown Exception while processing request ", ex);
                }
            }
        }
    }
}
