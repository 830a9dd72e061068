using System;
using System.Net.Sockets;
using System.Threading;
using com.cyvilix.common;
using Microsoft.Win32;

namespace com.cyvilix.agent
{
    public class ActivityTimer
    {
        public static long activeTicks;
        private static System.Threading.Timer timer;
        public static long timeoutTicks;
       
       /// <summary>
       /// The static constructor runs the first time the class is touched. It marks "now" as the
       /// last activity and registers once straight away. Because the due time is 0, the timer also
       /// fires immediately and then every ActivityTimeout seconds.
       /// </summary>
       static ActivityTimer()
       {
           activeTicks = System.DateTime.Now.Ticks ;
           // The period is in milliseconds, so a timeout of 60 gives 60000 ms.
           timer = new System.Threading.Timer(activityCallback, null, 0L, 1000L * XmlAgentConfig.ActivityTimeout);

           timeoutTicks = XmlAgentConfig.ActivityTimeout * TimeSpan.TicksPerSecond;
           tcpPing();
           
       }


        private ActivityTimer()
        {
        }

       public static void updateTicks()
       {
           com.cyvilix.common.Log.Message("Updating Ticks");
           activeTicks = System.DateTime.Now.Ticks;
       }

        /**
        * Reregisters with the admin.
        */
        public static void tcpPing()
        {
            TaskHandler.getInstance().AddAdminRegisterTask(Guid.NewGuid().ToString(), "Success");
        }

        private static void activityCallback(Object obj)
        {
            long now = System.DateTime.Now.Ticks;
            com.cyvilix.common.Log.Message(String.Concat(new object[] {  "checking timeout ping now " , now , " activeticks: " ,activeTicks  , " diff " , now - activeTicks  , " nano " , timeoutTicks } ));
            // The agent re-registers only if updateTicks was not called within the timeout. A
            // timeout of 60 s is 600,000,000 ticks.
            if ((now - activeTicks) > timeoutTicks)
                tcpPing();
        }
    }
    
}
