/*
 * One shared instance keeps timer events in a list sorted by due time, counted in CyviLixClock
 * milliseconds. A background thread started by blast takes the earliest due event and calls its
 * handler. registerTimer inserts by binary search and recallTimer removes one given instance.
 * checkTimer leaves an event that is still queued as it is and queues it otherwise, while
 * advanceTimer removes an event and queues it again with a new time. Every queue access holds the
 * instance lock, and pulses wake the worker so it recomputes its wait. After stopEventManager sets
 * done, registration returns null and the worker exits.
 */
using System;
using System.Collections;
using System.Threading;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
  /// <summary>
  /// Summary description for EventManager.
  /// non public
  /// </summary>
  public class EventManager
  {
    private static EventManager _shared;
    private ArrayList queue;
    private bool started = false;
    private bool done = false;

    private EventManager ()
    {
      queue = new ArrayList ();
      done = false;
      started = false;
    }

    /// <summary>
    /// The static field initializer creates the shared instance when the type is initialized, so
    /// shared() returns it without a null check.
    /// </summary>
    private static bool _initialize = CalledOnce ();  //make public to call explicitly
    private static bool CalledOnce ()  //only called once
    {
      _shared = new EventManager ();
      return true;
    }

    public static EventManager shared ()
    {
      return _shared;
    }

    /// <summary>
    /// The worker thread is started on the first call; once started is true, later calls start
    /// nothing.
    /// </summary>
    public void blast ()
    {
      if (! started)
      {
        Thread init = new Thread (new ThreadStart (_shared.run));
        init.Name = "cyviLix EventManager";
        init.IsBackground = true;
        init.Start ();
      }
      started = true;
    }
    public void recallAll ()
    {
      lock (this)
      {
        queue.Clear ();
        Monitor.Pulse (this);
      }
    }

    public object registerTimer (long ms, EventHandler handler, object data)
    {
      lock (this)
      {
        // The stored time is an absolute due tick, so ms = 200 at tick 5000 gives 5200.
        long time = ms + CyviLixClock.ticks ();
        Event newEvent = new Event (time, handler, data);
        return registerTimer (newEvent);
      }
    }

    public void stopEventManager ()
    {
      lock (this)
      {
        done = true;
        Monitor.PulseAll (this);
      }
    }

    /// <summary>
    /// The event moves to the new due time whether or not it was still queued.
    /// </summary>
    public object advanceTimer (object oldEvent, EventHandler handler,
                              object entity, long timer)
    {
      lock (this)
      {
        timer += CyviLixClock.ticks ();
        if (oldEvent == null)
          oldEvent = new Event (timer, handler, entity);
        else
        {
          // The event is recalled before setTime because recallTimer finds it by its current
          // _time; changing the time first would leave the old entry in the queue.
          recallTimer(oldEvent);
          ((Event)oldEvent).setTime (timer);
        }
        return registerTimer ((Event) oldEvent);
      }
    } //advanceTimer

    /// <summary>
    /// If peek still finds oldEvent queued, it is returned unchanged and keeps its earlier due
    /// time. A null, fired or recalled event gets the new time and is queued.
    /// </summary>
    public object checkTimer (object oldEvent, EventHandler handler,
                              object entity, long timer)
    {
      lock (this)
      {
        object newEvent = null;
        timer += CyviLixClock.ticks ();
        if (oldEvent == null)
          oldEvent = new Event (timer, handler, entity);
        else
          newEvent = peek (oldEvent);
        if (newEvent == null)
        {
          ((Event) oldEvent).setTime (timer);
          return registerTimer ((Event)oldEvent);
        }
        else
          return newEvent;
      }
    } //checkTimer

    /// <summary>
    /// Returns null without queuing once done is set; otherwise it returns the event itself, which
    /// callers keep as the handle for recall.
    /// </summary>
    public object registerTimer (Event newEvent)
    {
      lock (this)
      {
        object ret = null;
        int i = 0;
        int j = queue.Count;
        long newEventTime = newEvent._time;
        if (done)
          return ret;
        if (j == 0)
          queue.Add (newEvent);
        else
        {
          while (j - i > 0)
          {
            // Binary search keeps the list ordered: with times [100, 300] and a new 200, the
            // search ends at i = 1 and the event goes between them. An equal time is inserted at
            // the index of the matching entry found.
            int m = (i + j) >> 1;
            Event mEvent = (Event) queue [m];
            long t = mEvent._time;
            if (t < newEventTime)
              i = m + 1;
            else if (t > newEventTime)
              j = m;
            else
            {
              i = m;
              break;
            }
          }
          if ((i < j) && (((Event)queue [i])._time > newEventTime))
            i++;
          queue.Insert (i, newEvent);
        }
        // This wakes the worker, which may be in a timed wait for a later head, so it re-reads
        // queue[0].
        Monitor.Pulse (this);
        return newEvent;
      }
    } //registerTimer (Event)

    /// <summary>
    /// Looks the instance up by its _time and reference equality, and returns it only while it is
    /// still queued.
    /// </summary>
    private object peek (object timer)
    {
      lock (this)
      {
        if (timer == null)
          return null;
        int i = 0;
        int j = queue.Count;
        int l = j;
        long eTime = ((Event)timer)._time;
        Event e = null;
        if (j == 0)
          return null;
        while (j - i > 0)
        {
          int m = (i + j) >> 1;
          e = (Event) queue[m];
          long t = e._time;
          if (t < eTime)
            i = m + 1;
          else if (t > eTime)
            j = m;
          else
          {
            i = m;
            break;
          }
        }
        // Several events can share a time and the search may land on any of them, so entries
        // with equal times are scanned for the same instance from the first one.
        while ((i > 0) && (((Event)queue [i - 1])._time == eTime))
          i--;
        while (i < l)
        {
          e = (Event)queue [i];
          if (e._time == eTime)
          {
            if (e == timer)
            {
              break;
            }
            else
            {
              e = null;
              i++;
              continue;
            }
          }
          return null;
        }
        return e;
      }
    } //peek

    /// <summary>
    /// The event is located by the _time it had when queued, so that time must not change before
    /// this call.
    /// </summary>
    public object recallTimer (object timer)
    {
      lock (this)
      {
        if (timer == null)
          return null;
        int i = 0;
        int j = queue.Count;
        int l = j;
        long eTime = ((Event)timer)._time;
        if (j == 0)
          return null;
        while (j - i > 0)
        {
          int m = (i + j) >> 1;
          Event e = (Event) queue [m];
          long t = e._time;
          if (t < eTime)
            i = m + 1;
          else if (t > eTime)
            j = m;
          else
          {
            i = m;
            break;
          }
        }
        // As in peek, the scan starts at the first event of this time.
        while ((i > 0) && (((Event)queue [i - 1])._time == eTime))
          i--;
        while (i < l)
        {
          Event e = (Event) queue [i];
          if (e._time == eTime)
          {
            if (e == timer)
            {
              queue.RemoveAt(i);
              break;
            }
            i++;
            continue;
          }
          return null;
        }
        // Removing the head invalidates the worker's timed wait, so it is woken to pick the new
        // head.
        if (i == 0)
          Monitor.Pulse (this);
        return timer;
      }
    } //recallTimer

    /// <summary>
    /// Blocks until the head is due, then removes it and returns it. After each wait it loops,
    /// because a pulse may mean an earlier event, a removed head or shutdown, in which case null is
    /// returned.
    /// </summary>
    private Event getNextEvent()
    {
      lock (this)
      {
        while (true)
        {
          while (queue.Count == 0)
          {
            Monitor.Wait (this); //wait
            if (done)
              return null;
          } //wait until an item is in the list or time to bail
          Event ret = (Event) queue [0];
          long curTime = CyviLixClock.ticks ();
          long millisToWait = (ret._time - curTime);
          if (millisToWait <= 0)
          {
            queue.RemoveAt (0);
            return ret;
          }
          else
          {
            // The wait times out when the head falls due, unless a pulse ends it sooner.
            Monitor.Wait (this, (int) millisToWait);
            if (done)
              return null;
          }
        }
      }
    } //getNextEvent

    //non public
    private void run ()
    {
      while (true)
      {
        Event e = getNextEvent ();
        if (done)
        {
          break;
        }
        // A handler exception is logged and the loop goes on, so one failing handler does not stop
        // later timers.
        try
        {
          e.handler.handleTimerEvent (e.data, e._time);
        }
        catch (Exception exe)
        {
          Log.Message (exe.Message);
        }
      } //while not done
    }//run long period timer

    private void handleTimerEvent (object data, long time)
    {
      //This one is never called direct.
      long delay = CyviLixClock.ticks () - time;
    } //handleTimerEvent
  } //class EventManager
}
