/*
 * Records a start time once, when the type is first initialized, and reports the milliseconds
 * elapsed since then as an unsigned 32-bit count. diff turns an earlier reading into the
 * milliseconds elapsed since it.
 */
using System;
using com.cyvilix.reliable;

namespace com.cyvilix.reliable
{
  /// <summary>
  /// Summary description for CyviLixClock.
  /// non public
  /// </summary>
  internal class CyviLixClock
  {
    public static DateTime m_startTime;

    private CyviLixClock ()
    {
      reset ();
    }

    /// <summary>
    /// The static initializer runs the private constructor, so m_startTime is set before any static
    /// method reads it.
    /// </summary>
    private static bool _initialize = CalledOnce ();

    private static bool CalledOnce ()
    {
      CyviLixClock clk = new CyviLixClock ();
      return true;
    }

    private void reset ()
    {
      m_startTime = DateTime.Now;
    }

    public static uint ticks ()
    {
      return (uint) (DateTime.Now - m_startTime).TotalMilliseconds;
    }

    public static uint time32 ()
    {
      return (uint) (DateTime.Now - m_startTime).TotalMilliseconds;
    }

    /// <summary>
    /// Unsigned subtraction: with val = 1000 and time32() = 1500 the result is 500.
    /// </summary>
    public static uint diff (uint val)
    {
      return time32 () - val;
    } //diff
  }
}
