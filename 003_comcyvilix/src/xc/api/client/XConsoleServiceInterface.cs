/*
 * The client entry point: choose the admin host and port, start, stop or probe the admin service,
 * and get the task service.
 */
using System;
 
using System.Runtime.InteropServices;
 
using com.cyvilix.common;
 
namespace com.cyvilix.xc.api.client
{
    [GuidAttribute("0F6BA950-8C80-4e84-8249-5BF107FFDF3E")]
    public interface XConsoleServiceInterface
    {
		void SetAdminHost (String hostname);

		void SetAdminPort (int port);

		void StartService();

		void StopService();

		bool IsServiceRunning();

	    TaskServiceInterface GetTaskService();
	}
}
