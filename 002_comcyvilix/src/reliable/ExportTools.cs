using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// An interface representing encapsulation for Asynchronous scenario for fetching MPQueue object
    /// </summary>
    public interface IAsyncConnectionResult
    {
        /// <summary>
        /// The queue produced by the asynchronous connection, read once the operation has finished.
        /// </summary>
        MPQueue MPQueue { get; }
        /// <summary>
        /// Caller-supplied object passed through unchanged so the callback can match the result to
        /// its request.
        /// </summary>
        object State { get; }
    }

    /// <summary>
    /// An interface representing encapsulation for Asynchronous scenario for fetching Number of Completed requests
    /// </summary>
    public interface IAsyncProgressResult
    {
        /// <summary>
        /// Number of completed requests counted when the progress query ended.
        /// </summary>
        int Count { get; }
        object State { get; }
    }

    /// <summary>
    /// An interface representing encapsulation for Asynchronous scenario for Offline List
    /// </summary>
    public interface IAsyncOfflineMemberResult
    {
        /// <summary>
        /// Untyped list, so callers must cast each offline member entry themselves.
        /// </summary>
        ArrayList OfflineList { get; }
        object State { get; }
    }

}
