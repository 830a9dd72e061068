using System;

namespace com.cyvilix.reliable
{
	
	/// <summary>
	/// Pairs a handler with the data that Worker passes to it.
	/// </summary>
	public class WorkerEvent
	{
		public WorkerHandler _handler;
		public System.Object _data;
		
		
		/** Creates a new instance of WorkerEvent */
		public WorkerEvent(WorkerHandler handler, System.Object data)
		{
			_handler = handler;
			_data = data;
		}
	}
}
