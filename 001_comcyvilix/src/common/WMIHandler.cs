using System.Net.Sockets;
using System.Management;

namespace com.cyvilix.common{
	/** Class to handle asynchronous methods of retrieving system WMI information in different
	 * class handling to maximize the throughput of collecting this data */

	public class WMIHandler
	{
		/// <summary>
		/// Public constructor so one handler instance can be wired to a ManagementOperationObserver
		/// and polled afterwards.
		/// </summary>
		public 

		WMIHandler()
		{
		}


		//Flag to tell us if things are complete or not
		private bool isComplete = false; 

		// WMI return value from getting query results
		private ManagementBaseObject returnObject;  

		// This function handles the return value gets stored
		// and also sets a boolean received upon Async complete
		// e is the net result of the asynchronous call from the
		// server with the results in it, which is stored in returnObject.
		public void Done(object sender, ObjectReadyEventArgs e)
		{
			// The flag stays true once any object has arrived; later ObjectReady events only
			// replace ReturnObject.
			isComplete = true;
			returnObject = e.NewObject;
		}

		//Exposes completion state as a property
		public bool IsComplete
		{
			get { return isComplete; }
		}
		
		//Exposes our retrieved object as a property
		public ManagementBaseObject ReturnObject
		{
			get { return returnObject; }
		}
	}
}
