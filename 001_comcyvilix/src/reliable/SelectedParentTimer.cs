namespace com.cyvilix.reliable
{

	/// <summary>
	/// A SelectedParentTimer is an EventHandler that raises the SELECTED_PARENT_TIMER
	/// event on the endpoint's event manager when the timer expires.
	/// </summary>
	public class SelectedParentTimer : EventHandler
	{

		public Sender _sender;
		public System.Object _recaller;
		public EndPoint _endPoint;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="endPoint"></param>
		public SelectedParentTimer(Sender sender, EndPoint endPoint)
		{
			_sender = sender;
			_endPoint = endPoint;
			_recaller = null;
		}

		/// <summary>
		/// Expiry raises SELECTED_PARENT_TIMER through the endpoint's event manager.
		/// </summary>
		public void handleTimerEvent(System.Object data, long time)
		{
			if (EndPoint.debug)com.cyvilix.common.Log.Message("SelectedParentTimer: handling timer event");
			_endPoint._cyvilixEventManager.handleEvent( Sender.SELECTED_PARENT_TIMER );	
		}

		/// <summary>
		/// The timer object is its own data. The returned handle replaces _recaller so a later
		/// recall cancels the current schedule.
		/// </summary>
		public void advanceTimer(uint timer)
		{
			_recaller = EventManager.shared().advanceTimer(_recaller, this, this, timer);
		}

		public void checkTimer(uint timer)
		{
			_recaller = EventManager.shared().checkTimer(_recaller, this, this, timer);
		}

		public void recall()
		{
			_recaller = EventManager.shared().recallTimer(_recaller);
		}
	}
}
