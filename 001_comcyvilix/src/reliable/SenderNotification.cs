/*
 * Repeatedly unicasts a sender's init-complete notification to the receiver registered under the
 * sender's _ackMasterID, driven by the shared EventManager timer. Each timer event is first passed
 * to the endpoint's event manager, and only if it accepts the event does the handler count a retry
 * and call send(). send() rearms the timer for 200 after a successful send. The handle kept in
 * _recaller links successive advanceTimer calls and lets recall() cancel the pending timer.
 */
namespace com.cyvilix.reliable
{
	using System;
	using com.cyvilix.common;
	
	public class SenderNotification : com.cyvilix.reliable.EventHandler
	{
		public com.cyvilix.reliable.Sender _sender;
		public System.Object _recaller;
		public System.Net.IPAddress _address;
		public uint _port;
		public uint _ackPort;
		public com.cyvilix.reliable.EndPoint _endPoint;
		public uint _numRetries;
		
		// Constructor
		public SenderNotification(com.cyvilix.reliable.Sender sender, com.cyvilix.reliable.EndPoint endPoint)
		{
			this._sender = sender;
			this._endPoint = endPoint;
			
			this._recaller = null;
			
			this._numRetries = 0;
		}
		
		public void  handleTimerEvent(System.Object data, long time)
		{
			if (com.cyvilix.reliable.EndPoint.debug4)
				com.cyvilix.common.Log.Message("Handling SenderNotification Timer Event");
			if (com.cyvilix.reliable.EndPoint.debug2)
				com.cyvilix.common.Log.Message("RMCHKP8: Handling SenderNotificationTimerEvent: " + this._sender.dumpState());
			
			if (!this._endPoint._cyvilixEventManager.handleEvent(com.cyvilix.reliable.Sender.SENDER_NOTIFICATION_OF_INIT_COMPLETE_TIMER_EVENT))
				return ;
			
			this._numRetries++;
			// On the 100th accepted event the counter wraps to 0 and nothing is sent, so this pass
			// does not rearm the timer; events 1 to 99 each call send().
			if (this._numRetries >= 100)
				this._numRetries = 0;
			else
				this.send();
		}
		
		public void  send()
		{
			com.cyvilix.reliable.Receiver r = this._endPoint.lookupReceiver(this._sender._ackMasterID);
			// With no receiver known for _ackMasterID, or below with a null address or zero port,
			// send returns without rearming the timer.
			if (r == null)
			{
				if (com.cyvilix.reliable.EndPoint.debug4)
					com.cyvilix.common.Log.Message(" session announce ackm is null");
				return ;
			}
			this._address = r._unicastAddress;
			this._port = r._unicastPort;
			// The notification carries this endpoint's own unicast port, not the receiver's port.
			this._ackPort = this._endPoint._unicastEndPoint._port;
			if (this._address == null || this._port == 0)
			{
				if (this._address == null)
				{
					if (com.cyvilix.reliable.EndPoint.debug4)
						com.cyvilix.common.Log.Message(" session announce address is null");
				}
				else
				{
					if (com.cyvilix.reliable.EndPoint.debug4)
						com.cyvilix.common.Log.Message(" session announce address or port  is null");
				}
				return ;
			}
			if (com.cyvilix.reliable.EndPoint.debug4)
				com.cyvilix.common.Log.Message("sending session ann to :  " + this._address.ToString() + " port : " + this._port);
			com.cyvilix.reliable.CyviLixPacket packet = new com.cyvilix.reliable.CyviLixPacket(this._sender.getID(), 0, this._sender._sessionID, this._address, this._port);
			com.cyvilix.reliable.DatagramPacket datagram;
			try
			{
				
				if (EndPoint.debug2)
				    Log.Message("RMCHKP9: Sending SENDER_NOTIFICATION_OF_INIT_COMPLETE: " + _sender.dumpState());
				datagram = packet.createSenderNotification(com.cyvilix.reliable.CyviLixPacket.SENDER_NOTIFICATION_OF_INIT_COMPLETE, this._ackPort);
				this._endPoint.unicastSend(datagram);
				datagram._data = null;
				datagram = null;
			}
			catch (com.cyvilix.reliable.CyviLixRMException e)
			{
				// A failure building or sending the packet is reported as FATAL, and the timer is
				// not rearmed.
				this._endPoint.throwException(com.cyvilix.reliable.EndPoint.FATAL, e);
				return ;
			}
			this.advanceTimer(200);
		}
		
		public void  advanceTimer(uint timer)
		{
			// The previous handle goes in and the returned one replaces it, so only the latest
			// handle is kept for recall().
			this._recaller = com.cyvilix.reliable.EventManager.shared().advanceTimer(this._recaller, this, this, timer);
		}
		
		public void  recall()
		{
			com.cyvilix.reliable.EventManager.shared().recallTimer(this._recaller);
		}
	}
}
