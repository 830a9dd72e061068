/*
 * Forwards each timer event for a sender's session to the endpoint's event manager as
 * SESSION_TIMER_EVENT and does nothing else with it. handleTimerEvent makes no timer call of its
 * own. Scheduling is left to advanceTimer and scheduleTimer, which make the same EventManager call
 * and keep the returned handle in _recaller.
 */
namespace com.cyvilix.reliable
{
	using System;
	using com.cyvilix.common;
	public class SessionTimer : com.cyvilix.reliable.EventHandler
	{
	    public com.cyvilix.reliable.Sender _sender;
		public System.Object _recaller;
		public com.cyvilix.reliable.EndPoint _endPoint;
		
		// Constructor
		public SessionTimer(com.cyvilix.reliable.Sender sender, com.cyvilix.reliable.EndPoint endPoint)
		{
			this._sender = sender;
			this._endPoint = endPoint;
			
			this._recaller = null;
		}
		
		public void  handleTimerEvent(System.Object data, long time)
		{
			if (com.cyvilix.reliable.EndPoint.debug)
				com.cyvilix.common.Log.Message("SessionTmer: handling timer event");
			
			// The result of handleEvent changes nothing here, since the method ends either way.
			if (!this._endPoint._cyvilixEventManager.handleEvent(com.cyvilix.reliable.Sender.SESSION_TIMER_EVENT))
				return ;
		}
		
		public void  advanceTimer(uint timer)
		{
			this._recaller = com.cyvilix.reliable.EventManager.shared().advanceTimer(this._recaller, this, this, timer);
		}
		
		public void  scheduleTimer(uint timer)
		{
			this._recaller = com.cyvilix.reliable.EventManager.shared().advanceTimer(this._recaller, this, this, timer);
		}
		
		public void  recall()
		{
			this._recaller = com.cyvilix.reliable.EventManager.shared().recallTimer(this._recaller);
		}
	}
}
