namespace com.cyvilix.reliable
{
	using System.Collections;
	/// <summary>
	/// Pairs the members that went offline with the caller's state object.
	/// </summary>
	public class OfflineMemberResult : IAsyncOfflineMemberResult
	{
		ArrayList _list;
		object _state;
		public OfflineMemberResult(ArrayList list, object state)
		{
			_list = list;
			_state = state;
		}

		public ArrayList OfflineList { get { return _list; } }

		public object State { get { return _state; } }
	}
}
