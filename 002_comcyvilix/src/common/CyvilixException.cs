/*
 * Application exception type; Packet throws it for socket and framing errors, optionally wrapping
 * the underlying exception.
 */
using System;

namespace com.cyvilix.common
{
    public class CyvilixException : Exception
    {
        public CyvilixException()
        { }
        public CyvilixException(string message)
            : base(message)
        { }
        public CyvilixException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
