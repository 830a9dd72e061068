/*
 * Accepts TCP connections on one address and port and hands each connected socket to a new
 * XMLStreamParser, through one shared instance. Initialize builds the listener and returns a
 * background thread that isn't started yet; starting it runs Run, which begins listening and loops
 * on accept until the listener is no longer active. Stop halts the listener and drops the shared
 * instance, so GetInstance then makes a new one.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace com.cyvilix.common
{
	public class TCPListener
	{
		static TCPListener _instance = null;

		private CyvilixListener _server;

		

		private TCPListener()
		{

		}


        public static TCPListener GetInstance()
		{
			if (_instance == null)
				_instance = new TCPListener();

			return _instance;

		}

		public bool IsActive()
		{
			if (_server == null || !_server.isActive())
				return false;
			else
				return true;
		}

		public Thread Initialize(IPAddress localAddr, int port)
		{
			try
			{
				_server = new CyvilixListener(localAddr, port);
                            			
				Thread listener = new Thread(new ThreadStart(Run));
				listener.IsBackground = true;
			
				return listener;
			}
			catch (Exception ){throw;}
		}

		public void Stop()
		{
			if (_server != null && _server.isActive())
				_server.Stop();

			_instance = null;
		}


		void Run()
		{

			_server.Start();

			// Stop ends this loop: the blocked accept fails, the error is caught below, and this
			// Active check then turns false.
			while(_server.isActive()) 
			{
				Socket mySocket = null;
				try 
				{

					Log.Message("TCPListener now block on accept call");
					// block waiting for client connect
					mySocket = _server.AcceptSocket();
                    Log.Message("TCPListener client connected. ");

					if (mySocket.Connected)
					{
						XMLStreamParser parser = new XMLStreamParser(new NetworkStream(mySocket), null);
						parser.Start(mySocket);

						Log.Message("TCPListener start parser. ");
					}
					Log.Message("TCPListener ready to block ");

				}
				catch (SocketException e)
				{
					Log.Error("Cyvilix ErrorCode ADTL1001: SocketException while processing client request ", e);
				}
				catch (ObjectDisposedException){}
				catch (Exception e)
				{
				    Log.Error("Cyvilix ErrorCode TDTL1002: Unknown Exception while processing request ", e);
				}
			}

		}

		/// <summary>
		/// Subclassed only to expose the protected Active property of TcpListener through isActive.
		/// </summary>
		private class CyvilixListener:TcpListener 
		{
			public CyvilixListener (IPAddress addr, int port):base(addr, port)
			{
			}

			public bool isActive()
			{
			  return base.Active;
			}
		}


	}
}
