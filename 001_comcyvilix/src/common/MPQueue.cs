namespace com.cyvilix.common
{
	using System.Collections;
	using System.Threading;
	/// <summary>
	/// Blocking FIFO between threads. remove waits for an item and returns null once the queue is
	/// closed and empty: close drops what is still queued, closeWhenDone lets it drain first.
	/// </summary>
	public class MPQueue
	{
		private Queue _queue = new Queue();
		private bool _closed = false;

		public void add(object item)
		{
			lock (this)
			{
				_queue.Enqueue(item);
				Monitor.Pulse(this);
			}
		}

		public object remove()
		{
			lock (this)
			{
				while (_queue.Count == 0 && !_closed)
					Monitor.Wait(this);
				return _queue.Count == 0 ? null : _queue.Dequeue();
			}
		}

		public int size()
		{
			lock (this)
			{
				return _queue.Count;
			}
		}

		public bool isEmpty()
		{
			return size() == 0;
		}

		public void close()
		{
			lock (this)
			{
				_closed = true;
				_queue.Clear();
				Monitor.PulseAll(this);
			}
		}

		public void closeWhenDone()
		{
			lock (this)
			{
				_closed = true;
				Monitor.PulseAll(this);
			}
		}
	}
}
