using System;
using System.Net.Sockets;
using System.Threading;


namespace com.cyvilix.common
{
	public class P2pChainListener
	{
		private static p2pchain.P2PChainSocket _socket;
		private static P2pChainListener _instance;
		
		private bool _running = false;
		
		private static bool _calledOnce = false;
		
		private P2pChainListener()
		{
		}
		
		public static P2pChainListener GetInstance()
		{
			if (null == _instance)
				_instance = new P2pChainListener();
			
			return(_instance);
		}
		
		/// <summary>
		/// Only the first call has any effect; a later call with a different port is ignored.
		/// </summary>
		public void Initialize(int port)
		{
			if (_calledOnce)
				return;
			
			// This must be true before the thread starts, or Run's loop exits at once.
			_running = true;

			//p2pchain init
			_socket = new com.cyvilix.p2pchain.P2PChainSocket(port, false);

			Thread t = new Thread(new ThreadStart(Run));
			t.IsBackground = true;
			t.Start();
			
			_calledOnce = true;
		}
		
		public bool IsActive()
		{
			if (null != _socket && _socket.IsActive && _running)
				return(true);
			else
				return(false);
		}

		public void Stop()
		{
			_running = false;
		}

		// thread
		private void Run()
		{
			// Accept blocks, so Stop takes effect only after the next connection has been accepted
			// and parsed.
			while (_running)
			{
                try
                {
                       Log.Message("P2PChainListener cleared.  Listening for new P2pChain data");
                       // connection socket
                        com.cyvilix.p2pchain.P2PChainSocketStream stream = new com.cyvilix.p2pchain.P2PChainSocketStream(_socket);

                        // block for an incoming connection
                        _socket.Accept();

                    XMLStreamParser parser = new XMLStreamParser(stream,null,true);
                    parser.Start();
                    
                    if (null != stream)
                        stream.Close();
                }
                catch (SocketException se)
                {
                    Log.Error("Cyvilix ErrorCode APCL1001: SocketException while processing client request ", se);
                }
                catch (ObjectDisposedException e)
                {
                    Log.Error("Cyvilix ErrorCode APCL1002: General exception", e);
                }
                catch (Exception e)
                {
                    // Every error is logged and the loop waits for the next connection.
                    Log.Error("Cyvilix ErrorCode APCL1002: General exception", e);
                }


                }
		}
	}
}
