namespace com.cyvilix.p2pchain {
	using System;
	using System.Collections;
	using System.Threading;
	using com.cyvilix.common;
	/// <summary>
	/// Bounded blocking FIFO; Remove takes the head off the list.
	/// </summary>
	public class MPCache {
		private ArrayList _cache = new ArrayList();
		private bool _finished = false;
        public MPCache()
        {
        }

		public ArrayList Cache {
			get {
				return _cache;
			}
		}

		public object Remove() {
			lock(this) {
				// Wait inside the loop: after each wakeup the queue is checked again, and Close
				// makes waiters throw.
				while(Size() == 0) {// Queue is empty, wait until something is added
					Monitor.Wait(this);
					if(_finished)
						throw new CyvilixException("Queue done");
				}
				Object o = returnHead(); // grab the head
				// Above ten million pending items Add blocks; producers are woken only once the
				// size drops below that.
				if (Size() < 10000000)
					Monitor.PulseAll(this); // alert anyone waiting for queue to unfill
				return o;
			}
		}

		public void Add(object item){
			lock (this){
				while(Size() > 10000000){ // wait until low water mark is hit
					Monitor.Wait(this);
					if(_finished)
						throw new CyvilixException("Queue done");
				}
				addTail(item); // Add an item
				Monitor.PulseAll(this); // alert anyone waiting for a new item
			}
		}

		private object returnHead() {
			if(_cache == null || _cache.Count == 0 || 
				Size() == 0); // queue is empty
			else {
				Object o = _cache[0];
				_cache.RemoveAt(0);
				return o;
			}
			return null;
		}

		private void addTail(object p){
			_cache.Add(p);
		}

		public bool IsEmpty() {
			lock(this){
				return Size()==0;
			}
		}

		public int Size(){
			lock(this){
				return _cache.Count;
			}
		}

		public void Close() {
			lock(this) {
				_finished = true;
				Monitor.PulseAll(this); // every waiter wakes and throws
			}
		}
	}
}
