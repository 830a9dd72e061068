/*
 * Runs timers on one background thread. The queue holds events sorted by ascending absolute time,
 * and registerTimer inserts each new event at its sorted place with a binary search. getNextEvent
 * waits on this object's monitor until the head event is due, and run passes it to its handler.
 * peek and recallTimer find a given event by its time, then by identity among events of equal
 * time. One shared instance serves the program, and stopEventManager ends the loop.
 */
namespace com.cyvilix.reliable
{
	using com.cyvilix.common;
	using System;
	using System.Collections;
	using System.Threading;
	public class EventManager
	{
		private bool started = false;
		private System.Collections.ArrayList queue;
		private bool done = false;
		
		private static EventManager _shared; 
		private static bool CalledOnce()
		{
			_shared = new EventManager();
			return true;
		}

		public static EventManager shared()
		{
			return _shared;
		}
		
		/// <summary>
		/// Starts the run thread. started is then true, so later calls start no other thread.
		/// </summary>
		public void blast()
		{
			if (!started)
			{
				Thread thread = new Thread(new System.Threading.ThreadStart(_shared.run));
				thread.Name = "cyviLix EventManager";
				thread.IsBackground = true;

				thread.Start();
			}
			started = true;
		}
		
		
		public void recallAll()
		{
			lock(this) 
			{
				queue.Clear();
				System.Threading.Monitor.Pulse(this);
			}
		}
		
		public System.Object registerTimer(long ms, EventHandler handler, System.Object data)
		{
			lock(this) 
			{
				// The delay is turned into an absolute time, as the queue is ordered by absolute
				// time.
				long time = ms + CyviLixClock.ticks();
				Event newEvent = new Event(time, handler, data);
				return registerTimer(newEvent);
			}
		}
		
		public void stopEventManager()
		{
			lock(this) 
			{
				done = true;
				System.Threading.Monitor.PulseAll(this);
			}
		}
		
		private EventManager()
		{
			queue = new System.Collections.ArrayList();
			done = false;
			started = false;
		}
		
		/// <summary>
		/// This static initializer creates the single shared instance that shared() returns.
		/// </summary>
		private static bool _initialize = CalledOnce();
		
		/// <summary>
		/// Removes a queued event, sets its time to now plus timer and queues it again; a null
		/// event creates a new one. The same object is returned, so callers can keep it for later
		/// calls.
		/// </summary>
		public System.Object advanceTimer(System.Object oldEvent, EventHandler handler, System.Object entity, long timer)
		{
			lock(this) 
			{
				timer += CyviLixClock.ticks();
				if (oldEvent == null)
					oldEvent = new Event(timer, handler, entity);
				else
				{
					recallTimer(oldEvent);
					((Event) oldEvent).setTime(timer);
				}
				return registerTimer((Event) oldEvent);
			}
		}
		
		
		/// <summary>
		/// If the event is still queued, it is returned with its time unchanged, so repeated calls
		/// do not push the deadline back. Only an event no longer queued, or a new one, is
		/// scheduled at now plus timer.
		/// </summary>
		public System.Object checkTimer(System.Object oldEvent, EventHandler handler, System.Object entity, long timer)
		{
			lock(this) 
			{
				System.Object returnable = null;
				
				timer += CyviLixClock.ticks();
				if (oldEvent == null)
					oldEvent = new Event(timer, handler, entity);
				else
					returnable = peek(oldEvent);
				if (returnable == null)
				{
					((Event) oldEvent).setTime(timer);
					return registerTimer((Event) oldEvent);
				}
				return returnable;
			}
		}
		
		public System.Object registerTimer(Event newEvent)
		{
			lock(this) 
			{
				int lo, hi, nexthi;
				System.Object returnable = null;
				lo = 0;
				hi = queue.Count;
				long time = newEvent._time;
				// After stopEventManager, no event is queued, and null is returned.
				if (done)
					return returnable;
				if (hi == 0)
				{
					// empty
					queue.Add(newEvent);
				}
				else
				{
					// binary search
					while (hi - lo > 0)
					{
						// Example: with times [5, 7, 9] and a new time of 8, the search checks
						// index 1 (7 < 8, so lo becomes 2), then index 2 (9 > 8, so hi becomes 2),
						// and the event is inserted before 9.
						nexthi = (lo + hi) >> 1;
						Event test = (Event) queue[nexthi];
						long oTime = test._time;
						if (oTime < time)
							lo = nexthi + 1;
						else if (oTime > time)
							hi = nexthi;
						else
						{
							lo = nexthi;
							break;
						}
					}
					// fix for non-exact hits
					if (lo < hi && ((Event) queue[lo])._time > time)
						lo++;
					queue.Insert(lo, newEvent);
				}
				// Wakes the run thread so it waits again on the head event, which may now be
				// earlier.
				System.Threading.Monitor.Pulse(this);
				return newEvent;
			}
		}
		
		private System.Object peek(System.Object timer)
		{
			lock(this) 
			{
				if (timer == null)
					return null;
				int lo, hi, nexthi, hix;
				lo = 0;
				hix = hi = queue.Count;
				long time = ((Event) timer)._time;
				Event found = null;
				if (hi == 0)
					return null;
				// Binary search
				while (hi - lo > 0)
				{
					nexthi = (lo + hi) >> 1;
					found = (Event) queue[nexthi];
					long oTime = found._time;
					if (oTime < time)
						lo = nexthi + 1;
					else if (oTime > time)
						hi = nexthi;
					else
					{
						lo = nexthi;
						break;
					}
				}
				// Several events can share one time and the search may land on any of them, so the
				// scan starts at the first and checks each one for identity.
				while (lo > 0 && ((Event) queue[lo - 1])._time == time)
					lo--;
				while (lo < hix)
				{
					found = (Event) queue[lo];
					if (found._time == time)
					{
						if (found == timer)
						{
							break;
						}
						found = null;
						lo++;
					}
					else
						return null;
				}
				// The result is the queued event itself, or null when none matches it.
				return found;
			}
		}
		
		public System.Object recallTimer(System.Object timer)
		{
			lock(this) 
			{
				if (timer == null)
					return null;
				int lo, hi, nexthi, hix;
				lo = 0;
				hi = queue.Count;
				hix = hi;
				long time = ((Event) timer)._time;
				if (hi == 0)
					return null;
				// Binary search
				while (hi - lo > 0)
				{
					nexthi = (lo + hi) >> 1;
					Event test = (Event) queue[nexthi];
					long oTime = test._time;
					if (oTime < time)
						lo = nexthi + 1;
					else if (oTime > time)
						hi = nexthi;
					else
					{
						lo = nexthi;
						break;
					}
				}
				// As in peek, the scan starts at the first event of this time.
				while (lo > 0 && ((Event) queue[lo - 1])._time == time)
					lo--;
				while (lo < hix)
				{
					Event test = (Event) queue[lo];
					if (test._time == time)
					{
						if (test == timer)
						{
							queue.RemoveAt(lo);
							break;
						}
						lo++;
					}
					else
						return null;
				}
				// Removing the head can change how long the run thread must wait, so only then is
				// it woken.
				bool topChange = lo == 0;
				if (topChange)
					System.Threading.Monitor.Pulse(this);
				return timer;
			}
		}
		
		
		private Event getNextEvent()
		{
			lock(this) 
			{
				while (true)
				{
					while (queue.Count == 0)
					{
						// Waits with no time limit when the queue is empty; registerTimer,
						// recallAll and stopEventManager wake it.
						System.Threading.Monitor.Wait(this);
						if (done)
						{
							return null;
						}
					}
					Event returnvalue = (Event) queue[0];
					long curtime = CyviLixClock.ticks();
					long howlong = returnvalue._time - curtime;
					if (howlong <= 0)
					{
						queue.RemoveAt(0);
						return returnvalue;
					}
					// Waits for the time left until the head event is due. A Pulse from a new or
					// removed event ends the wait early, and the loop then checks the head again.
					System.Threading.Monitor.Wait(this, (System.Int32) howlong);
					if (done)
						return null;
				}
			}
		}
		
		private void  run()
		{
			while (true)
			{
				var next = getNextEvent();
				// getNextEvent returns null only once done is set, so this check ends the loop
				// before next is used.
				if (done) 
				{
					break;
				}
				// An exception from a handler is logged, and the thread goes on to the next event.
				try 
				{
					next.handler.handleTimerEvent(next.data, next._time);
				}
				catch (System.Exception e)
				{
					Log.Message(e.Message);
				}
			}
		}
		
		private void  handleTimerEvent(System.Object data, long time)
		{
			long howlate = CyviLixClock.ticks() - time;
		}
	}
}
