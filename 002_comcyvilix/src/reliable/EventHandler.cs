using System;

namespace com.cyvilix.reliable
{
    /// <summary>
    /// Interface representing Contract for CallBack for Generic TimerEvent
    /// </summary>
    public interface EventHandler
    {
        /// <summary>
        /// Receives the payload registered with the timer and the time the event fired.
        /// </summary>
        void handleTimerEvent(Object data, long time);
    }
}
