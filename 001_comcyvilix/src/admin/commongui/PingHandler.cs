using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Management;
using System.Windows.Forms;
using com.cyvilix.common;
using com.cyvilix.admin.common;

namespace com.cyvilix.admin.commongui
{
	/// <summary>
	/// PingHandler
	/// This class implements the Singleton pattern   
	/// This class is used to get the status of the client machines by a thread.
	/// This class has one proccessing thread
	/// </summary>
	public class PingHandler
	{
		// class privates
		private static PingHandler _instance = null;
		private static MPQueue      _ipAddressMPQueue = null;

		/// <summary>
		/// Constructor
		/// </summary>
		private PingHandler()
		{
			_ipAddressMPQueue = new MPQueue();
			// Create and start a new thread that executes the Run method
			Thread worker = new Thread( new ThreadStart( Run ) );

			worker.Name = "cyviLix Ping Handler";
			worker.IsBackground = true;
			worker.Start();
		}

		/// <summary>
		/// Get the instance, if this is the first time then init it.
		/// </summary>
		/// <returns></returns>
		public static PingHandler GetInstance()
		{
			// This check is not locked, so two threads calling it for the first time together can
			// each create an instance, and each instance starts its own thread.
			if ( _instance == null )
			{
				_instance = new PingHandler();
			}
			return _instance;
		}

		/// <summary>
		/// Get the information for one of the machines and return it
		/// </summary>
		/// <returns></returns>
		public IPAddress RemoveNextIPAddress()
		{
			IPAddress ipaddress = (IPAddress) _ipAddressMPQueue.remove();
			return ipaddress;
		}

		/// <summary>
		/// Add a new IPAddress
		/// </summary>
		/// <param name="ipaddress"></param>
		public void AddIPAddress( IPAddress ipaddress )
		{
			_ipAddressMPQueue.add(ipaddress);
		}

		/// <summary>
		/// When the server program is shutting down, this function is called.
		/// It closes the queues which releases the threads waiting in the queue
		/// then sets the singleton to null
		/// </summary>
		public void Dispose()
		{
			// Closing the queue releases the worker blocked in remove, which then ends.
			_ipAddressMPQueue.close();
			_instance = null;
			_ipAddressMPQueue = null;
		}

		/// <summary>
		/// This function is executed by the worker thread.
		/// When it is able to remove an IP address,
		/// it adds the address to the agent list;
		/// when done, it will start waiting for another IP Address,
		/// until Dispose closes the queue
		/// </summary>
		private void Run()
		{
			while (_ipAddressMPQueue != null)
			{
				try
				{
					// Call the remove function which will wait until something appears
					// in the queue to remove.  When something appears in the
					// queue, this thread then resumes, waits until the main window
					// is active and then puts the address in the UI
					IPAddress ipaddress = null;
					ipaddress=RemoveNextIPAddress();
					if (ipaddress == null)
						break;
					while(!(QuabeRel.IsActive))Thread.Sleep(40);
					QuabeRel.Instance.AllAgentListBoxAdd(ipaddress.ToString(),false);
				}
				catch ( Exception err )
				{
					// All errors are logged and the loop keeps going, so one bad address never
					// stops the worker.
					Log.Error( "Cyvilix ErrorCode PNGH 1201", err );
				}
			}
		}
	}
}
