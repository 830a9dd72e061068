namespace com.cyvilix.reliable
{
	/// <summary>
	/// Pairs the number of progress steps reached with the caller's state object.
	/// </summary>
	public class ProgressResult : IAsyncProgressResult
	{
		int _count;
		object _state;
		public ProgressResult(int count, object state)
		{
			_count = count;
			_state = state;
		}

		public int Count { get { return _count; } }

		public object State { get { return _state; } }
	}
}
