/*
 * Sends a member-dead packet naming _id through the endpoint and reschedules itself on the shared
 * EventManager with a growing delay, for up to ten sends. A send failure is reported as FATAL on
 * the endpoint and ends the retries. recall cancels a pending send.
 */
using System;

namespace com.cyvilix.reliable
{
  /// <summary>
  /// Summary description for Member Dead Timer.
  /// non public
  /// </summary>
  public class MemberDeadTimer : EventHandler
  {
    public object    _recaller;
    public EndPoint  _endPoint;
    public Sender    _sender;
    public uint      _numRetries;
    public ushort    _id;
    public uint      _timer;

    public MemberDeadTimer (Sender sender, EndPoint endPoint, ushort id)
    {
      _sender = sender;
      _endPoint = endPoint;
      _numRetries = 0;
      _id = id;
      _recaller = null;
      _timer = 1;
    }

    public void handleTimerEvent (object data, long time)
    {
      if (EndPoint.debug)
        com.cyvilix.common.Log.Message ("memberDeadTimer: handling timer event");
      CyviLixPacket mp = new CyviLixPacket (_sender.getID (), 0,
                      _sender._sessionID,
                      _endPoint._address, _endPoint._port);
      try
      {
        DatagramPacket leavePack = mp.createMemberDead (_id);

        senderSend (leavePack);
      }
      catch (CyviLixRMException mse)
      {
        _endPoint.throwException (EndPoint.FATAL, mse);
        return;
      }
      _numRetries ++;
      // _timer doubles from 1: sends one to seven use 200 ms because the value is below 256, then
      // 256 and 512 ms follow. After the tenth send nothing is scheduled.
      if (_numRetries < 10)
      {
        _timer *= 2;
        uint val = _timer;
        if (_timer < 256)
          val = 200;
        scheduleMemberDead (val);
      }
    } //handleTimerEvent

    public void scheduleMemberDead (uint timer)
    {
      // checkTimer leaves a still-queued _recaller at its old time, so a repeated call does not
      // postpone a pending send.
      _recaller = EventManager.shared ().checkTimer (_recaller, this,
                                            this,  timer);
    } //scheduleMemberDead

    public void recall ()
    {
      _recaller = EventManager.shared ().recallTimer (_recaller);
    } //recall

    public void senderSend (DatagramPacket pack)
    {
      _endPoint.send (pack, _endPoint.MAX_TTL);
    }
  } //class MemberDeadTimer
}
