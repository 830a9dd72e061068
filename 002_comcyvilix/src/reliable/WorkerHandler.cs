using System;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// Interface representing Contract for CallBack for Generic WorkerEvent
    /// </summary>
    public interface WorkerHandler
    {
        /// <summary>
        /// Receives the payload queued with the worker event.
        /// </summary>
        void handleWorkerEvent(Object data);
    }
}
