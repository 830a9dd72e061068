using System;

using System.Net.Sockets;
using System.Threading;

using com.cyvilix.pgm;

namespace com.cyvilix.common
{
    /// <summary>
    /// listens to incoming admin requests.
    /// </summary>
    public class PGMListener
    {
        private static PGMReceiver _socket = null;
        private static PGMListener _instance = null;

        private bool _running = false;

        private static bool _calledOnce = false;

        private PGMListener()
        {
        }
        
        public static PGMListener GetInstance()
        {
            if (null == _instance)
                _instance = new PGMListener();
            
            return(_instance);
        }
        
        /// <summary>
        /// Only the first call takes effect; later calls keep the first address and port.
        /// </summary>
        public void Initialize(string localAddr, int port)
        {
            if (_calledOnce)
                return;
            
            _running = true;
            
            _socket = new PGMReceiver(localAddr,port);            

            _calledOnce = true;

            // A background thread, so it does not hold the process open at shutdown.
            Thread t = new Thread(new ThreadStart(Run));
            Log.Message("Starting new PGM thread");
            t.IsBackground = true;
            t.Start();
        }        
        
        public bool IsActive()
        {
            if (_socket == null)
                    Log.Message("PGMT: PGM Socket null");

            if (!_running)
                Log.Message("PGMT:This thread is not running");


            if (null != _socket  && _running)
                return (true);

            else
                return (false);
        }

        public void Stop()
        {
            _running = false;
        }

        // thread
        private void Run()
        {
            // Accept blocks, so after Stop the loop ends only once the next connection has been
            // handled.
            while (_running)
            {
                // connection socket
                _socket.Accept();
                // The stream wraps the receiver only after Accept returns.
                PGMSocketStream stream = new PGMSocketStream(_socket);
                
                try
                {
                    Log.Message("PGM parser started");

                    XMLStreamParser parser = new XMLStreamParser(stream, null, true);
                    parser.Start();
                    
                }
                catch (SocketException se)
                {
                    Log.Error("Cyvilix ErrorCode: APGL1001: SocketException while processing client request ", se);
                }
                catch (ObjectDisposedException e)
                {
                    Log.Error("Cyvilix ErrorCode: APGL1002. General exception", e);
                }
                catch (Exception e)
                {
                    Log.Error("Cyvilix ErrorCode: APGL1003. General exception", e);
                }
                
                // Every exception from parsing is caught above, so the stream is closed after each
                // job.
                stream.Close();
                Log.Message("Done with an pgm job");
            }
        }
    }
}
