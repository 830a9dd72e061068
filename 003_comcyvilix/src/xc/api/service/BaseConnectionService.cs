/**
 * This is the base object for every service.
 */
using System;
using com.cyvilix.xc.api.client;
using com.cyvilix.common;


namespace com.cyvilix.xc.api.service
{
	public abstract class BaseConnectionService:IDisposable
	{
		public abstract void Connect();
		public abstract void Disconnect();
		public abstract TaskReportDataInterface execute(Task task);
		protected abstract void Dispose(bool disposing);

		/// <summary>
		/// Runs the subclass cleanup with disposing set to true, then suppresses finalization so
		/// the garbage collector does not run a finalizer for this object afterwards.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		    System.GC.SuppressFinalize(this);
		}
	}
}
