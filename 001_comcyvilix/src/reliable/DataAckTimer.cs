namespace com.cyvilix.reliable
{
	using com.cyvilix.common;

	/// <summary>
	/// Sends a receiver's data acks to its parent by unicast from the timer thread. Acks handed
	/// over before the timer runs collapse into the newest one; a lost ack is made good by the
	/// ack of the sender's next retransmission.
	/// </summary>
	public class DataAckTimer : EventHandler
	{
		public EndPoint _endPoint;
		public Receiver _receiver;
		public System.Object _recaller;
		public DatagramPacket _ack;

		public DataAckTimer(EndPoint endPoint, Receiver receiver)
		{
			_endPoint = endPoint;
			_receiver = receiver;
			_recaller = null;
		}

		public void sendDataAck(DatagramPacket ack)
		{
			_ack = ack;
			_recaller = EventManager.shared().checkTimer(_recaller, this, this, 0);
		}

		public void handleTimerEvent(System.Object data, long time)
		{
			try
			{
				_endPoint.unicastSend(_ack);
			}
			catch (CyviLixRMException e)
			{
				_endPoint.throwException(EndPoint.FATAL, e);
			}
		}

		public void recall()
		{
			_recaller = EventManager.shared().recallTimer(_recaller);
		}
	}
}
