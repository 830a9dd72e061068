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
        public static long nanoTimeout;
       
       static ActivityTimer()
       {
           activeTicks = System.DateTime.Now.Ticks ;
           timer = new System.Threading.Timer(activityCallback, null, 0L, 1000L * XmlAgentConfig.ActivityTimeout);

           nanoTimeout = XmlAgentConfig.ActivityTimeout * 10000000L;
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
            object[] anArray = new object[] {  "checking timeout ping now " , now , " activeticks: " ,activeTicks  , " diff " , now - activeTicks  , " nano " , nanoTimeout } ;


            com.cyvilix.common.Log.Message(String.Concat(anArray));
            if ((now - activeTicks) > nanoTimeout)
                tcpPing();
        }
    }
    
}
