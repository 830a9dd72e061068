namespace com.cyvilix.reliable
{
	using com.cyvilix.common;
	/// <summary>
	/// Pairs the receive queue of a newly joined session with the caller's state object.
	/// </summary>
	public class ConnectionResult : IAsyncConnectionResult
	{
		MPQueue _queue;
		object _state;
		public ConnectionResult(MPQueue queue, object state)
		{
			_queue = queue;
			_state = state;
		}

		public MPQueue MPQueue { get { return _queue; } }

		public object State { get { return _state; } }
	}
}
