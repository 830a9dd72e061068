using System;

using com.cyvilix.common;

namespace com.cyvilix.reliable
{
	/// <summary>
	/// Summary description for IAsyncConnectionResult
	/// </summary>
	public interface IAsyncConnectionResult 
	{
		MPQueue MPQueue { get; }
		Object State {get;}
	}

	public delegate void AsyncConnectionCB(IAsyncConnectionResult ar);
}
