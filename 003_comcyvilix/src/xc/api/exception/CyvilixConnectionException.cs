/**
 * This is the exception thrown in case XConsole runs into a connection problem.
 */
using System;
using com.cyvilix.common;
namespace com.cyvilix.xc.api.exception
{
	/// <summary>
	/// Connection failure error; carries a message and optionally the underlying cause.
	/// </summary>
	public class CyvilixConnectionException:CyvilixException
	{
		public CyvilixConnectionException():base()    
		{
		}


		public CyvilixConnectionException(string message):base(message)
		{
		}

		public CyvilixConnectionException(string message, Exception inner):base(message,inner){}

	}
}
