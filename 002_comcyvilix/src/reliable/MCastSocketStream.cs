/*
 * Wraps an RMCast socket as a System.IO.Stream whose direction is fixed at construction: writable
 * only when the sender is the ack master, readable otherwise. Reads take whole DatagramPackets
 * from the socket's receiver queue and hand them out in pieces, keeping the unread rest in
 * _leftOver between calls. A one-byte packet holding 0x1A is reported as end of stream. Writes go
 * straight to the socket's send, seeking and length are not supported, and disposal only sets a
 * flag.
 */
using System;
using System.IO;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
  /// <summary>
  /// Summary description for MCastSocketStream.
  /// </summary>
  public class MCastSocketStream : Stream, IDisposable
  {
    /// <summary>
    /// Holds the packet being handed out until all of its bytes are read; _leftOverOffset indexes
    /// its first unread byte.
    /// </summary>
    private DatagramPacket  _leftOver = null;
    private int             _leftOverOffset = 0;

    internal RMCast         m_StreamSocket;
    private bool            m_Readable;
    private bool            m_Writeable;
    private bool            m_CleanedUp = false;
    private MPQueue         m_Queue;

    public MCastSocketStream (RMCast socket)
    {
      if (socket == null)
        throw new ArgumentNullException ("Mcast socket");

      InitNetworkStream (socket);
    }

    //Used by the two constructor to initialize this instance
    private void InitNetworkStream (RMCast socket)
    {
      // These checks run before any field is set, so a stream is never built on a socket without
      // an endpoint and sender, or on a finished one.
      if (socket._endPoint == null)
        throw new IOException ("RMCast Socket is not initialized. cyviLix ErrorCode: MCS1001");
      if (socket._endPoint._sender == null)
        throw new IOException ("RMCast Socket is not initialized. cyviLix ErrorCode: MCS1009");
      if (socket._endPoint._finished)
        throw new IOException ("RMCast Socket is closed. cyviLix ErrorCode: MCS1003");

      m_StreamSocket = socket;
      m_Queue = socket.ReceiverQ;

      // Exactly one of the two directions is enabled, and nothing here changes it later.
      if (socket._endPoint._sender._ackMaster)
      {
        m_Writeable = true;
        m_Readable = false;
      }
      else
      {
        m_Readable = true;
        m_Writeable = false;
      }
    }

    protected RMCast RMCast
    {
      get {return m_StreamSocket;}
      set {m_StreamSocket = value;}
    }

    protected bool Readable
    {
      get {return m_Readable;}
      set {m_Readable = value;}
    }

    protected bool Writeable
    {
      get {return m_Writeable;}
      set {m_Writeable = value;}
    }

    public override bool CanRead
    {
      get {return m_Readable;}
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get {return m_Writeable;}
    }

    /// <summary>
    /// Does not block: it is true when unread bytes remain in _leftOver or the receiver queue is
    /// non-empty.
    /// </summary>
    public virtual bool DataAvailable
    {
      get
      {
        if (m_CleanedUp)
          throw new ObjectDisposedException (this.GetType ().FullName);

        RMCast s = m_StreamSocket;
        if (s == null)
          throw new IOException ("RMCast Net IO read failure. cyviLix ErrorCode: MCS 1004");

        if (s._receiverQ == null)
          throw new IOException ("RMCast Net IO read failure. cyviLix ErrorCode: MCS 1005");

        if ((_leftOver != null) && (_leftOver._length > 0))
          return true;
        else
          return (s._receiverQ.size () != 0);
      }
    }

    //For probing with multicast network streams. Ideally the caller
    //must check CanSeek first
    //in all cases this will throw.
    public override long Length
    {
      get
      {
        throw new NotSupportedException ("Can't seek Mcast Network Stream. cyviLix ErrorCode: 1005");
      }
    }

    //For probing with multicast network streams. Ideally the caller
    //must check CanSeek first
    public override long Position
    {
      get
      {
        throw new NotSupportedException ("Can't seek/set/get Mcast Stream. cyviLix ErrorCode: 1006");
      }
      set
      {
        throw new NotSupportedException ("Can't seek/set/get Mcast Stream . cyviLix ErrorCode: 1007");
      }
    }

    //For probing with multicast network streams. Ideally the caller
    //must check CanSeek first
    //in all cases this will throw.
    public override long Seek (long offset, SeekOrigin origin)
    {
      throw new NotSupportedException ("Can't seek/set/get MCast Sream. cyviLix ErrorCode: 1008");
    }

    /// <summary>
    /// Returns at most the rest of one packet per call and never joins bytes from two packets. A
    /// return of 0 means no packet arrived or the end marker was reached.
    /// </summary>
    public override int Read (byte [] buffer, int offset, int size)
    {
      if (m_CleanedUp)
        throw new ObjectDisposedException (this.GetType ().FullName);
      // parameter validation
      if (buffer == null)
        throw new ArgumentNullException ("buffer");
      if (offset < 0 || offset > buffer.Length)
        throw new ArgumentOutOfRangeException ("offset");
      if (size < 0 || size > buffer.Length - offset)
        throw new ArgumentOutOfRangeException ("size");

      RMCast s = m_StreamSocket;
      if (s == null)
        throw new IOException ("MCast Stream is Null. cyviLix ErrorCode: 1010");

      try
      {
        if (_leftOver == null)
        {
          // A new packet is fetched only when the previous one is fully consumed.
          _leftOver = s.receive (m_Queue);
          _leftOverOffset = 0;
        }
        if (_leftOver == null)
          return 0;
        else if ((_leftOver._data.Length == 1) && (_leftOver._data [0] == 0x1A)) //eof given to client
        {
          if (EndPoint.debug5) Log.Message ("RAM Leftover 26");
          return 0;
        }
        // Example: for a 100-byte packet and size 40, the first two calls copy 40 bytes each and
        // leave the offset at 80. The third copies the last 20 and clears _leftOver.
        if ((_leftOver._data.Length - _leftOverOffset) > size)
        {
          if (EndPoint.debug5)
            Log.Message ("Leftover length " + _leftOver._data.Length + " leftover offset " + _leftOverOffset + " size requested " + size);
          Array.Copy (_leftOver._data, _leftOverOffset, buffer,
                        offset, size);
          _leftOverOffset += size;
          return size;
        }
        else
        {
          int bytesReceived = _leftOver._data.Length - _leftOverOffset;
          Array.Copy (_leftOver._data, _leftOverOffset, buffer,
                      offset, bytesReceived);
          if (EndPoint.debug5)
            Log.Message ("Leftover length " + _leftOver._data.Length + " leftover offset " + _leftOverOffset + " size requested " + size + " bytes transferred " + bytesReceived);
          for (int i = 0; i < (size - offset - bytesReceived); i++)
            buffer [offset + bytesReceived + i] = 0;
          _leftOver = null;
          _leftOverOffset = 0;
          return bytesReceived;
        }
      }
      catch (Exception e)
      {
        Log.Message (e.Message);
        throw (e);
      }
    }

    public override void Write (byte [] buffer, int offset, int size)
    {
      if (m_CleanedUp)
        throw new ObjectDisposedException (this.GetType ().FullName);
      // parameter validation
      if (buffer == null)
        throw new ArgumentNullException ("buffer");
      if (offset < 0 || offset > buffer.Length)
        throw new ArgumentOutOfRangeException ("offset");
      if (size < 0 || size > buffer.Length - offset)
        throw new ArgumentOutOfRangeException ("size");

      RMCast s = m_StreamSocket;
      if (s == null)
        throw new IOException (" Null Socket during send. cyviLix ErrorCode: 1011");

      try
      {
        s.send (buffer, offset, size);
      }
      catch (Exception e)
      {
        Log.Message (e.Message);
        throw (e);
      }
    }
    /// <summary>
    /// Close leaves the socket alone and does not set m_CleanedUp, so reads and writes still work
    /// afterwards.
    /// </summary>
    public override void Close ()
    {

      return;
    }

    /// <summary>
    /// Only marks the stream disposed, after which Read, Write and DataAvailable throw
    /// ObjectDisposedException; the RMCast socket is not closed here.
    /// </summary>
    protected virtual void
    Dispose (bool disposing)
    {
      if (m_CleanedUp)
        return;
      m_CleanedUp = true;
    }


    // IDisposable
    void IDisposable.Dispose ()
    {
      Dispose (true);
      GC.SuppressFinalize (this);
    }

    ~MCastSocketStream ()
    {
      Dispose (false);
    }

    /// <summary>
    /// Write passes data straight to send without buffering, so there is nothing to flush.
    /// </summary>
    public override void Flush ()
    {
      return;
    }

    public override void SetLength (long value)
    {
      throw new NotSupportedException ("Not allowed by mcast. cyviLix ErrorCode: MCS1012");
    }
  } //NetworkStream
}
