using System;

namespace com.cyvilix.reliable
{
  /// <summary>
  /// Summary description for Event.
  /// non public
  /// </summary>
  public class Event
  {
    /// <summary>
    /// Absolute due time in clock milliseconds. The queue is ordered on this value.
    /// </summary>
    public long   _time;
    public object data;
    public EventHandler  handler;

    public Event (long time, EventHandler handl, object dta)
    {
      _time = time;
      handler = handl;
      data = dta;
    }

    public void setTime (long timer)
    {
      _time = timer;
    }
  } //class Event
}
