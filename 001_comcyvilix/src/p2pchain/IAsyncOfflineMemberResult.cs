/*
 * Result passed to AsyncOfflineMemberCB callbacks: an OfflineList ArrayList plus a State object
 * for the caller.
 */
using System;
using System.Collections;

namespace com.cyvilix.p2pchain
{
	/// <summary>
	/// Summary description for IAsyncOfflineMemberResult
	/// </summary>
	public interface IAsyncOfflineMemberResult 
	{
		ArrayList OfflineList { get; }
		Object State { get; }
	}

	public delegate void AsyncOfflineMemberCB(IAsyncOfflineMemberResult ar);
}
