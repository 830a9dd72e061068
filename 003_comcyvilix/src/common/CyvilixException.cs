/*
 * Application exception type whose three constructors pass their arguments unchanged to
 * System.Exception.
 */
using System;

namespace com.cyvilix.common
{
	public class CyvilixException : Exception
	{
		public CyvilixException(): base ()
		{

		}

		public CyvilixException (String message): base (message)
		{
		}

		public CyvilixException (String message, Exception inner): base (message, inner)
			
		{
		}

	}
}
