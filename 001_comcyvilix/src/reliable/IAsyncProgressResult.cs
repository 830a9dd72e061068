using System;

namespace com.cyvilix.reliable
{
	/// <summary>
	/// Summary description for IAsyncProgressResult
	/// </summary>
	public interface IAsyncProgressResult
	{
		int Count { get; }
		Object State {get;}
	}

	public delegate void AsyncProgressCB(IAsyncProgressResult ar);
}
