using System;

namespace com.cyvilix.reliable
{
	/// <summary>
	/// Error raised by the reliable multicast layer.
	/// </summary>
	public class CyviLixRMException : Exception
	{
		public CyviLixRMException(string message) : base(message)
		{
		}
	}
}
