/*
 * Writes and reads length-prefixed messages on a stream. Each frame is a 4-byte length counting
 * the 2-byte type plus the payload, then the type, then the payload, with both numbers in
 * BitConverter's machine byte order. The static Send overloads write a frame, and the constructor
 * blocks until it has read exactly one, relying on Receive to fill each buffer. Stream failures
 * surface as CyvilixException.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using com.cyvilix.common;

namespace com.cyvilix.p2pchain
{
    public class Packet
    {     
        public MsgType MsgType
        {
            get { return _msgType; }
            set { _msgType = value; }
        }

        public byte[] Data
        {
            get { return _packet; }
            set { _packet = value; }
        }

        public void Send(Stream stream)
        {
            Send(stream, _msgType, _packet, 0, _packet.Length);
        }

        public static void Send(Stream stream, MsgType msgType, byte[] data)
        {
            // A null payload still sends a header, with length 2 and the type, so the reader gets
            // an empty payload.
            if(data != null) 
                Send(stream, msgType, data, 0, data.Length);
            else 
                Send(stream, msgType, data, 0, 0);
        }

        public static void Send(Stream stream, MsgType msgType, byte[] data, int offset, int length)
        {          
            try
            {
                ushort msgTypeValue = (ushort) msgType;

                // For example, a 10-byte payload writes length 12, which the constructor reduces
                // back to 10 after reading the type.
                int len = length + 2; // msg type (2 bytes) + data bytes
                byte[] lenBytes = BitConverter.GetBytes(len);
                stream.Write(lenBytes, 0, 4);

                byte[] msgTypeBytes = BitConverter.GetBytes(msgTypeValue);
                stream.Write(msgTypeBytes, 0, 2);

                if(data != null)
                    stream.Write(data, offset, length); // variable bytes
            }
            catch(Exception ex)
            {
                // The underlying error is logged here because the exception thrown next does not
                // wrap it.
                Log.Error("Cyvilix ErrorCode: TCPK1501 ", ex);
                throw new CyvilixException("Cyvilix ErrorCode: TCPK1002. " +
                          "Socket error");
            }     
        }

        private byte[] _packet = null;
        private MsgType _msgType = MsgType.INVALID;

        public Packet(Stream stream)
        {
            try
            {
                byte[] lenBytes = new byte[4];
                int bytesRead = Receive(stream, lenBytes, 0, 4);

                int len = BitConverter.ToInt32(lenBytes, 0);

                byte[] msgTypeBytes = new byte[2];
                bytesRead = Receive(stream, msgTypeBytes, 0, 2);

                _msgType = (MsgType) BitConverter.ToUInt16(msgTypeBytes, 0);

                // Subtracts the 2 type bytes so that len becomes the payload size; a header that
                // claims fewer than 2 bytes goes negative and is rejected.
                len -= bytesRead;
                if(len < 0)
                    throw new CyvilixException("Cyvilix ErrorCode: TCPK1002. " +
                              "Invalid packet length");

                int offset = 0;
                // Reads the payload in pieces of at most BufferLength bytes, so a 100000-byte
                // payload takes reads of 64320 and then 35680; the minimum of 1 keeps an empty
                // payload valid.
                byte[] chunk = new byte[Math.Max(1, Math.Min(len, CyvilixConstants.BufferLength))];
                using(MemoryStream received = new MemoryStream(chunk.Length))
                {
                    while(len > 0)
                    {
                        bytesRead = Receive(stream, chunk, 0, Math.Min(len, chunk.Length));
                       
                        Log.Message("Offset: " + offset + " recv " + bytesRead + " size " + len);

                        received.Write(chunk, 0, bytesRead);
                        offset += bytesRead;
                        len -= bytesRead;
                    }
                    _packet = received.ToArray();
                }
            }
            catch(Exception ex)
            {
                // Its own exceptions pass through unchanged, and anything else, such as an
                // IOException from the stream, is wrapped.
                if(ex is CyvilixException)
                    throw;

                throw new CyvilixException("Cyvilix ErrorCode: TCPK1002", ex);
            }
        }             


        private static int Receive(Stream stream, [In, Out] byte[] data, int offset, int size)
        {
            int bytesRecv = 0;
            while(bytesRecv < size)
            {
                // Stream.Read may return fewer bytes than asked, so the loop continues; a return
                // of 0 means the stream ended before the frame did.
                int n = stream.Read(data, offset + bytesRecv, size - bytesRecv);
                if(n == 0)
                    throw new CyvilixException("Cyvilix ErrorCode: TCPK1201. " +
                              "Remote host has shutdown the connection");
                bytesRecv += n;
            }
            return bytesRecv;
        }
    }
}
