/*
 * Periodically sends a session announcement for a sender, carrying the unicast port,
 * EndPoint.MAX_LEVEL and the endpoint's hostnames, through the endpoint's send with MAX_TTL. Each
 * timer event is gated by the endpoint's event manager. When the event is accepted, the
 * announcement goes out and the timer is rescheduled for 100. The cycle continues until the gate
 * refuses an event or recall() cancels the timer.
 */
namespace com.cyvilix.reliable
{
	using System;
	using com.cyvilix.common;
	
	public class SessionAnnounce : com.cyvilix.reliable.EventHandler
	{
		public com.cyvilix.reliable.Sender _sender;
		public System.Object _recaller;
		public com.cyvilix.reliable.EndPoint _endPoint;
		
		// Constructor
		public SessionAnnounce(com.cyvilix.reliable.Sender sender, com.cyvilix.reliable.EndPoint endPoint)
		{
			this._sender = sender;
			this._endPoint = endPoint;
			
			this._recaller = null;
		}
		
		public void  handleTimerEvent(System.Object data, long time)
		{
			if (com.cyvilix.reliable.EndPoint.debug)
				com.cyvilix.common.Log.Message("Session Announce : handling timer event");
			
			if (!this._endPoint._cyvilixEventManager.handleEvent(com.cyvilix.reliable.Sender.SESSION_ANNOUNCE_TIMER_EVENT))
				return ;
			
			// Send the announcement
			try
			{
				// The packet is addressed to the endpoint's own _address and _port rather than to
				// a particular receiver.
				com.cyvilix.reliable.CyviLixPacket packet = new com.cyvilix.reliable.CyviLixPacket(this._sender._id, 0, this._sender._sessionID, this._endPoint._address, this._endPoint._port);
				com.cyvilix.reliable.DatagramPacket datagram = packet.createSessionAnnouncement(this._endPoint._unicastEndPoint._port, com.cyvilix.reliable.EndPoint.MAX_LEVEL, this._endPoint._hostnames);
				this._endPoint.send(datagram, this._endPoint.MAX_TTL);
				datagram._data = null;
				datagram = null;
			}
			catch (System.Exception ex)
            {
                // Send errors are logged and not rethrown, so the reschedule below still happens
                // after a failed announcement.
                Log.Error("Cyvilix ErrorCode RESA1001", ex);
            }
			 
			this.scheduleTimer(100);
		}
		
		public void  advanceTimer(uint timer)
		{
			this._recaller = com.cyvilix.reliable.EventManager.shared().advanceTimer(this._recaller, this, this, timer);
		}
		
		/// <summary>
		/// Makes the same EventManager call as advanceTimer.
		/// </summary>
		public void  scheduleTimer(uint timer)
		{
			this._recaller = com.cyvilix.reliable.EventManager.shared().advanceTimer(this._recaller, this, this, timer);
		}
		
		public void  recall()
		{
			this._recaller = com.cyvilix.reliable.EventManager.shared().recallTimer(this._recaller);
		}
	}
}
