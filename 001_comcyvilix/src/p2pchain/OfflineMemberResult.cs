/*
 * Holds an ArrayList and a caller-supplied state object, both set once in the constructor and
 * returned by read-only properties.
 */
namespace com.cyvilix.p2pchain {
	using System.Collections;
	public class OfflineMemberResult:IAsyncOfflineMemberResult {
		ArrayList _list;
		object _state;
		public OfflineMemberResult(ArrayList list,object state) {
			_list = list;
			_state = state;
		}

		public ArrayList OfflineList {
			get { return _list; }
		}

		public object State {
			get {
				return _state;
			}
		}
	}
}
