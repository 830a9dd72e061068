/*============================================================
**
** File:    MsgType.cs
**
** Purpose: Defining the type fields in communicaation 
**          messages
**

===========================================================*/

namespace com.cyvilix.p2pchain
{
	/// <summary>
	/// Summary description for MsgType.
	/// </summary>
	public enum MsgType : int
	{
			DATA,          // application data is handled as MPMessage
			LOGON,         // logon messages 1. Enter, 2. Out of sync
			LOGON_ACK,     // acknowledgment
			REPAIR_LOGON,  // repair and logon using this message
			REPAIR_LOGON_ACK, // acknowledgement for repair logon
			LOGOFF,		   // logoff
			FLUSH,         // flush the repair queues of offline member
			FLUSH_ACK,     // acknowledgement for flush op's so that the
			               // cached lost messages can be removed
            OFFLINE,       // this messages announces presumed non-responsiveness 
							// of the member
			INVALID
	}
}
