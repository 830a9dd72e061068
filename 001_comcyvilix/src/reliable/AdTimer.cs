namespace com.cyvilix.reliable
{
	using System;
	using com.cyvilix.common;

	/// <summary>
	/// Multicasts SENDER_AD every 200 ms while the member is unbound, until the ack master's reply
	/// recalls it. After 100 sends the count goes back to zero and the timer stops.
	/// </summary>
	public class AdTimer : EventHandler
	{
		public Sender _sender;
		public System.Object _recaller;
		public EndPoint _endPoint;
		public uint _numRetries;

		public AdTimer(Sender sender, EndPoint endPoint)
		{
			_sender = sender;
			_endPoint = endPoint;
			_recaller = null;
			_numRetries = 0;
		}

		public void handleTimerEvent(System.Object data, long time)
		{
			if (EndPoint.debug4) Log.Message("Handling Ad Timer Event");
			if (!_endPoint._cyvilixEventManager.handleEvent(Sender.AD_TIMER_EVENT))
				return;

			_numRetries++;
			if (_numRetries >= 100)
			{
				_numRetries = 0;
				return;
			}
			try
			{
				CyviLixPacket packet = new CyviLixPacket(_sender._id, 0, _sender._sessionID, _endPoint._address, _endPoint._port);
				_endPoint.send(packet.createSenderAd(_endPoint._unicastEndPoint._port), _endPoint.MAX_TTL);
			}
			catch (Exception ex)
			{
				Log.Error("Cyvilix ErrorCode ADT1001", ex);
			}
			advanceAdTimer(200);
		}

		public void advanceAdTimer(uint timer)
		{
			_recaller = EventManager.shared().advanceTimer(_recaller, this, this, timer);
		}

		public void recall()
		{
			_recaller = EventManager.shared().recallTimer(_recaller);
		}
	}
}
