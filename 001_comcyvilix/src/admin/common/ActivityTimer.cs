using System;
using System.Threading;
using System.Collections;
using System.Net.NetworkInformation;
using com.cyvilix.common;

/**
* ActivityTimer tracks (through activeTicks) when the admin last had activity with
* a given host. A timer fires at the activity timeout set in the admin configuration.
* When it fires, every host that has been idle for longer than the timeout gets an
* admin registration task queued. Activity with a host is recorded through
* updateTicks(hostname).
*/


namespace com.cyvilix.admin.common
{
	/// <summary>
	/// All state is static, so every caller shares one host map and one timer.
	/// </summary>
	public class ActivityTimer
	{
		public static bool calledOnce = false;

		/// <summary>
		/// Timeout in DateTime ticks (100 ns units), not nanoseconds; compared directly with
		/// DateTime.Now.Ticks differences.
		/// </summary>
		private static long timeoutTicks;

		private static Hashtable hostMap;

		private static System.Threading.Timer timer;

		/*
		 * @params
		 *  no parameters - static constructor 
		 */
		private ActivityTimer()
		{
		}

		/// <summary>
		/// Runs on first use of the class, which starts the timer; ActivityTimeout is read as
		/// seconds.
		/// </summary>
		static ActivityTimer()
		{
   
			hostMap = new Hashtable();
			try
			{
				Log.Message("In static constructor");
				Log.Message("Mpusle Packet size is " + CyvilixConstants.BufferLength);
				// Due time and period are both the timeout in milliseconds; a 30 s timeout fires
				// first after 30000 ms and then every 30000 ms.
				timer = new System.Threading.Timer(new System.Threading.TimerCallback(activityCallback), null,1000L*XmlAdminConfig.ActivityTimeout,1000L*XmlAdminConfig.ActivityTimeout);
				// Seconds to ticks: 30 s gives 30 * 10,000,000 = 300,000,000 ticks. If this line
				// is not reached it stays 0 and every timed check queues a registration.
				timeoutTicks=XmlAdminConfig.ActivityTimeout * TimeSpan.TicksPerSecond;
			}
			catch(Exception ex)
			{
				Log.Error("Cyvilix ErrorCode: ACTT1001. Activity Timer Static constructor: ",ex);
			}
		}
		
        /*
         * @params
         *	hostname - the remote host whose activeTicks needs to be updated when an activity
		 *			   is sent or received
         */
		public static void updateTicks(RemoteEndPoint hostname)
		{            			
			// First contact creates the entry; Agent already stamps the current time, so the
			// assignment below only matters for known hosts. The timer's pingAll adds hosts too,
			// so the check and the add hold the map's lock.
			lock(hostMap)
			{
				if(!hostMap.ContainsKey(hostname))
				{
					hostMap.Add(hostname, new Agent(hostname));
				}
			}
			Agent agent=(Agent)hostMap[hostname];
			agent.activeTicks = System.DateTime.Now.Ticks;
		}
				
		/*
		 * This method is called when we have not heard from a host in some time
		 * We then queue an admin registration task for it.
		 * @params
		 *  hostname - the host to send the admin registration task to
		 */
		private static void tcpPing(RemoteEndPoint hostname)
		{
			TaskHandler taskHandler=TaskHandler.GetInstance();
			taskHandler.AddAdminRegistrationTask(hostname);
		}

		/*
		 * @params
		 *  no parameters
		 * Get called on at every timer's interval and
		 * check for every host
		 */
		private static void activityCallback(object obj)
		{				
			ActivityTimer.pingAll(true);
                    
		}        
		
		/// <summary>
		/// checkTime true is the timer path and only re-registers idle hosts; false queues a
		/// registration for every known host.
		/// </summary>
		public static void pingAll(bool checkTime)
		{			
			
			//Determine the amount of time the connection has been idle and compare it with
			//timout. If the host has been idle for more than the timeout try pinging it 
			//to determine it's status.
			ICollection hosts;			
			hosts=RemoteEndPointHandler.GetInstance().GetMachineNames();
			// A null collection is treated as having no hosts at all.
			if(hosts == null)
			{
				Log.Message("This admin has no hosts in all/active/offline tabs");
				return;
			}
			IEnumerator e = hosts.GetEnumerator();
			while (e.MoveNext()) 
			{				
				RemoteEndPoint hostname=e.Current as RemoteEndPoint;				
				lock(hostMap)
				{
					if(!hostMap.ContainsKey(hostname))
					{
						hostMap.Add(hostname, new Agent(hostname));
						// On the timed path a newly seen host just got a fresh timestamp, so it gets
						// a full timeout before its first registration.
						if(checkTime)
							continue;
					}
				}				
				Agent agent=(Agent)hostMap[hostname];
								
				long ticks=System.DateTime.Now.Ticks;
				Log.Message("checking timeout ping now "+ticks + " activeticks: "+ agent.activeTicks + " diff " + (ticks-agent.activeTicks) + " nano "+timeoutTicks);
				//if callack and expired time continue, 
				if(checkTime && (ticks - agent.activeTicks) < timeoutTicks && checkTime!=false)
				{
					continue;
				}               
				tcpPing(hostname);		
			}
		}
		public class Agent
		{
			//store information about an agent
			public long activeTicks = System.DateTime.Now.Ticks;
			public RemoteEndPoint hostname = null;

			public Agent(RemoteEndPoint host) 
			{
				hostname = host;
			}
		}
	}
}
