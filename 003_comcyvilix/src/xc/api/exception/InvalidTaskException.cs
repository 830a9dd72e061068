/**
 * This is the exception thrown in case XConsole runs into an invalid task.
 */
using System;
using com.cyvilix.common;
namespace com.cyvilix.xc.api.exception
{
	/// <summary>
	/// Raised when a task request cannot be accepted, such as a missing task id.
	/// </summary>
	public class InvalidTaskException:CyvilixException
	{
		public InvalidTaskException():base()    
		{
		}


		public InvalidTaskException(string message):base(message)
		{
		}

		public InvalidTaskException(string message, Exception inner):base(message,inner){}

	}
}
