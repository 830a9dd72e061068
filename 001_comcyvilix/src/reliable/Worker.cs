/*
 * Runs a thread that takes WorkerEvent items from an MPQueue and passes each item's data to its
 * handler. A CyviLixRMException is reported to the endpoint as FATAL, and the loop continues. stop
 * sets _finished and closes the queue so the loop can end.
 */
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
	public class Worker
	{
		public EndPoint _endPoint;
		
		public MPQueue _queue;
		public bool _started;
		public bool _finished;
		
		public Worker(EndPoint endPoint, MPQueue queue)
		{
			_queue = queue;
			_endPoint = endPoint;
			_started = false;
			_finished = false;
			
		}

		public void start()
		{
			if (!_started)
			{
				System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(run));
				t.Start();
			}
			
			_started = true;
		}

		public void stop()
		{
			_finished = true;
			_queue.close();
		}

		public void run()
		{
			while (!_finished)
			{
				WorkerEvent w = null;

				try
				{
					w = (WorkerEvent) _queue.remove();
					
					if (w == null)
					{
						// A null item is skipped and _finished is tested again.
						continue;
					}
					
					w._handler.handleWorkerEvent(w._data);
				}
				catch (CyviLixRMException e)
				{
					_endPoint.throwException(EndPoint.FATAL, e);
				}
			}
			
			if (EndPoint.debug2)
				Log.Message("Sender MPQueue done. quitting");
		}
	}
}
