namespace com.cyvilix.reliable
{
	using com.cyvilix.common;
	using System;
	
	/// <summary>
	/// A timer entry. _time is an absolute time in CyviLixClock ticks, not a delay.
	/// </summary>
	public class Event
	{
		public long _time;
		public System.Object data;
		public EventHandler handler;
		
		
		public Event(long time, EventHandler handl, System.Object dta)
		{
			_time = time;
			handler = handl;
			data = dta;
		}
		
		
		public void  setTime(long timer)
		{
			_time = timer;
		}
	}
}
