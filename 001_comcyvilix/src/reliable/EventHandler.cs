using System;

namespace com.cyvilix.reliable
{
	// A simple period timer like interface that Global Event Service uses.

	public interface EventHandler
	{
		/// <summary>
		/// Gets back the data object given at registration together with the event time.
		/// </summary>
		void handleTimerEvent(object data, long time);
	}	
}
