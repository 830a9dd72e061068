/*
 * Connects to the endpoint in the constructor and starts a background thread that builds Packets
 * from the stream and passes each to the owner's HandleChildPacket. When that loop ends, by error
 * or by close, the thread calls ChildClosed unless Abort ran, then sets _threadClosed. Stop and
 * Abort end a pending read by closing the stream and socket from another thread.
 */
namespace com.cyvilix.p2pchain{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Net;
    using System.Threading;
    using com.cyvilix.common;
	public class ChildSocket
	{
		private IPEndPoint _endPoint		;
		private TcpClient _socket;
		private NetworkStream _stream;
		private P2PChainSocket _chainSocket;
		private bool _threadClosed = false;
		private bool _aborting = false;
		public ChildSocket(IPEndPoint endPoint, P2PChainSocket socket)
		{
			_endPoint = endPoint;
			_chainSocket = socket;
			if(_endPoint == null){
				CyvilixException e = new CyvilixException("Cyvilix ErrorCode TCCS1001: Hostname or port is null");
				Log.Error("Cyvilix ErrorCode: TCCS1002: Null value",e);
				throw e;
			}

			Log.Message("P2PCHAIN ChildSocket trying to connect to host");
			_socket = new TcpClient();
			// Connect throws on failure, so the constructor never returns an unconnected object.
			_socket.Connect(_endPoint);
			LingerOption option = new LingerOption(false,0);
			_socket.LingerState = option;
			_stream = _socket.GetStream();    
			// Reading starts before the constructor returns, so HandleChildPacket may run before
			// the caller holds this object.
			Start();
		}

		public Stream Stream{
			get { return _stream; }
		}

		public IPEndPoint IPEndPoint{
			get { return _endPoint; }
		}

        private void Run()
        {
				Packet packet;
            try
            {
                while (_stream.CanRead && !_threadClosed)
                {
                    packet = new Packet(_stream);
                    _chainSocket.HandleChildPacket(packet);
                }
            }
            catch (Exception e)
            {
                // Closing during shutdown makes the pending read throw, so that expected error
                // goes unlogged.
                if(!_chainSocket.Finishing)
					Log.Error("Cyvilix ErrorCode TCCS1003: ", e);
            }
			if(!_aborting) 
				_chainSocket.ChildClosed();
			_threadClosed = true;
			Log.Message("Child Thread closed");
        }
		public void Start() {
            Thread thread = new Thread(new ThreadStart(this.Run));
			Log.Message("Created new ChildListener thread ");
            thread.IsBackground = true;
            thread.Start();
        }

        public void Abort() {
            // The flag is set before Stop closes the stream, so the reader sees it when its read
            // fails and skips ChildClosed.
            _aborting = true;
            Stop();
        }

		public void Stop() {
			if(_threadClosed)
				return;
			Log.Message("Stopping Child");
            try
            {
                _stream.Close();
            }
            catch(Exception e) {
                Log.Error("Cyvilix ErrorCode: TCCS1201. Error Stopping P2P ChildListener",e);
            }
            // Separate try blocks let the socket close even if closing the stream fails.
            try
            {
                _socket.Close();
            }
            catch (Exception e)
            {
                Log.Error("Cyvilix ErrorCode: TCCS1202. Error Stopping P2P ChildListener", e);
            }
		}
	}
}
