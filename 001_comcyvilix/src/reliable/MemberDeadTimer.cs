/*
 * Sends a member-dead packet for _id to the endpoint, then schedules itself on the shared
 * EventManager to send again. _timer doubles on each send, and any delay under 256 is raised to
 * 200. Sending stops after the tenth send. Trace: after sends 1 to 7 the delays are 200 each, then
 * 256, then 512.
 */
namespace com.cyvilix.reliable
{
	using com.cyvilix.common;
	using System;
	
	public class MemberDeadTimer:EventHandler
	{
		public System.Object _recaller;
		public EndPoint _endPoint;
		public Sender _sender;
		public uint _numRetries;
		public ushort _id;
		public uint _timer;
		
		
		public MemberDeadTimer(Sender sender, EndPoint endPoint, ushort id)
		{
			_sender = sender;
			_endPoint = endPoint;
			_numRetries = 0;
			_id = id;
			_recaller = null;
			_timer = 1;
		}
		
		public void  handleTimerEvent(System.Object data, long time)
		{
			if (com.cyvilix.reliable.EndPoint.debug) Log.Message("memberDeadTimer: handling timer event");
			var memberDead = new CyviLixPacket(_sender.getID(), 0, _sender._sessionID, _endPoint._address, _endPoint._port);
			
			try
			{
				DatagramPacket pack = memberDead.createMemberDead(_id);
				senderSend(pack);
			}
			catch (CyviLixRMException e)
			{
				// A send failure is reported as fatal, and no further send is scheduled.
				_endPoint.throwException(EndPoint.FATAL, e);
				return ;
			}
			_numRetries ++;
			if (_numRetries < 10)
			{
				_timer *= 2;
				uint newTimer = _timer;
				if (_timer < 0x0100)
					newTimer = 200;
				scheduleMemberDead(newTimer);
			}
		}
		
		public void  scheduleMemberDead(uint timer)
		{
			// checkTimer keeps a timer that is still pending, so calling this again does not delay
			// the next send.
			_recaller  = EventManager.shared().checkTimer(_recaller, this, this, timer);
		}
		
		public void  recall()
		{
			_recaller = EventManager.shared().recallTimer(_recaller);
		}
		
		public void  senderSend(DatagramPacket pack)
		{
			_endPoint.send(pack, _endPoint.MAX_TTL);
		}
	}
}
