/**
 * This class implements the TaskServiceInterface. It will provide a set of services to the user of the API.
 *
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;

using com.cyvilix.xc.api.client;
using com.cyvilix.common;
using com.cyvilix.xc.api.exception;


namespace com.cyvilix.xc.api.service
{
	/// <summary>
	/// Builds Task objects from caller input, sends each one through a remote connection service
	/// and hands back the generated task id; GetTaskStatus later takes such an id to fetch the
	/// task's record.
	/// </summary>
	public class TaskServiceImpl:TaskServiceInterface
	{
      /// <summary>
      /// Only CreateBulkFileCopyTask reads this. It is set in the constructor and cleared to null
      /// by Dispose, so bulk copy needs an instance that has not been disposed.
      /// </summary>
      private CopyFileParser parser = null;
	  public TaskServiceImpl() {
           parser = new CopyFileParser();
      }

      public TaskReportDataInterface GetTaskStatus(string taskId)
      {
        
        // Whitespace-only ids count as empty, so "  " is rejected with code TSIM1202 before any
        // task is sent.
        if(taskId == null|| ( taskId.Trim().Equals("")))
			        throw new InvalidTaskException("Cyvilix ErrorCode: TSIM1202, Task Id cannot be NULL or Empty string.");

        // The command string given to the constructor is overwritten with Query right after, and
        // the receiver list is null.
        Task tsk = new Task(taskId, "CommandType", "tcp", null, false);
        tsk.CommandType = "Query";
        tsk.Originator = "ServiceClient";
        
        
        // The report returned by execute is not used. The status is read afterwards from
        // TaskManager, and a null record becomes a CyvilixException with code TSIM1201.
        BaseConnectionService service = ConnectionServiceFactory.GetConnectionService(ServiceConnectionType.Remote);
	    service.execute(tsk);
		
		//get the task report from the task manager
	    TaskRecord record = TaskManager.getStatus(taskId);
        if(record == null)
          throw new CyvilixException("Cyvilix ErrorCode: TSIM1201, Server didn't return a task report");
          
        return record;
      }
	
     public string FileListTask(string dirName, string[] receivers)
     {
       // The id is the last path segment plus a new GUID, e.g. C:\data\logs on Windows gives
       // logs_<guid>. With no separator, LastIndexOf yields -1, so the whole name is kept. The id
       // is built before the receiver check, so a null dirName throws first.
       string taskId = dirName.Substring(dirName.LastIndexOf(Path.DirectorySeparatorChar)+ 1) + "_" + System.Guid.NewGuid().ToString();
       if(receivers == null || receivers.Length == 0)
         throw new CyvilixException("Cyvilix ErrorCode TSIM1001: Receiver list is empty");
       else
       {
	     ArrayList receiverList = new ArrayList();
	     for(int i = 0; i < receivers.Length; i++)
	     receiverList.Add(receivers[i]);
       Task tsk = new Task(taskId, "ListFiles","tcp", receiverList, false);
        tsk.ListFilesDirName = dirName;
        tsk.Originator = "ServiceClient";
        
        BaseConnectionService service = ConnectionServiceFactory.GetConnectionService(ServiceConnectionType.Remote);
	    service.execute(tsk);
       }
       
       return taskId;
     }

     public string FileDeleteTask(string fileName, string[] receivers)
     {
       // Uses the same id scheme as FileListTask, taken from the file name; the empty-receiver
       // error code here is TSIM1321.
       string taskId = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1) + "_" + System.Guid.NewGuid().ToString();
       if(receivers == null || receivers.Length == 0)
         throw new CyvilixException("Cyvilix ErrorCode TSIM1321: Receiver list is empty");
       else
       {
	  	ArrayList receiverList = new ArrayList();
		for(int i = 0; i < receivers.Length; i++)
			receiverList.Add(receivers[i]);
          Task tsk = new Task(taskId, "DeleteFiles", "tcp", receiverList, false);
          tsk.DeleteFileName = fileName;
          tsk.Originator = "ServiceClient";
        
          BaseConnectionService service = ConnectionServiceFactory.GetConnectionService(ServiceConnectionType.Remote);
	      service.execute(tsk);
       }
       return taskId;
      
      }

     public string CreateFileCopyTask(string fileToCopy, string sourceFolder, string destinationFolder, string transportMode, string[] receivers)
     {
	   
        if(receivers == null || receivers.Length == 0)
            throw new CyvilixException("Cyvilix ErrorCode TSIM1001: Receiver list is empty");

		ArrayList receiverList = new ArrayList();
	    for(int i =0; i < receivers.Length; i++)
		   receiverList.Add(receivers[i]);

		// Unlike the other task methods, the id uses fileToCopy as given, without stripping a
		// directory part.
		string taskId = fileToCopy + "_" + System.Guid.NewGuid().ToString();
		Task tsk = new Task(taskId,"FileCopy", GetTransportMode(transportMode) , receiverList, false);
        tsk.CopyFileLocalDir = sourceFolder;
		tsk.CopyFileName = fileToCopy;
		tsk.CopyFileRemoteDir = destinationFolder;
        tsk.Originator = "ServiceClient";
        
        BaseConnectionService service = ConnectionServiceFactory.GetConnectionService(ServiceConnectionType.Remote);
	    service.execute(tsk);
		return taskId;
       
     }

     public string[] CreateBulkFileCopyTask(string csvFilePath, string sourceFolder, string destinationFolder, string transportMode)
     {
	       // The parser returns a Hashtable keyed by file name, each value an ArrayList of
	       // receiver names. Ids come back in the table's key enumeration order.
	       Hashtable tasks =  parser.ParseCSV(sourceFolder,csvFilePath);
		   IEnumerator fileNames = tasks.Keys.GetEnumerator();
		   string[] ret = new string[tasks.Count];
		   int i = 0;
		   while(fileNames.MoveNext())
		   {
		       string fileName = fileNames.Current as string;
               //get the list of clients
               ArrayList receivers =(ArrayList)tasks[fileName];
               // Files with no receivers are skipped without an id, so the matching trailing slots
               // of ret stay null; e.g. three files with one empty list return two ids and one
               // null.
               if(receivers != null && receivers.Count > 0)
               {
                    string[] recArray = new string[receivers.Count];
                    for(int j = 0; j < receivers.Count; j++)
                    recArray[j] =(string) receivers[j];

                   // The mode is mapped here and again inside CreateFileCopyTask. Mapping its own
                   // output gives the same result, e.g. P2PChain upper-cases to P2PCHAIN, which
                   // still matches CHAIN.
                   ret[i++] = CreateFileCopyTask(fileName,sourceFolder,destinationFolder,GetTransportMode(transportMode), recArray);
				}

			}
			return ret;
      }

      public string InstallSoftwareTask(string installerFilePath, string installType, string installArgs, string transportMode, string[] receivers)
      {
      string taskId = installerFilePath.Substring(installerFilePath.LastIndexOf(Path.DirectorySeparatorChar)+ 1) + "_" + System.Guid.NewGuid().ToString();
        if(receivers == null || receivers.Length == 0)
            throw new CyvilixException("Cyvilix ErrorCode TSIM1001: Receiver list is empty");

		ArrayList receiverList = new ArrayList();
	    for(int i =0; i < receivers.Length; i++)
		   receiverList.Add(receivers[i]);
        Task tsk = new Task(taskId,"CommandType", GetTransportMode(transportMode) , receiverList, false);
		// An installType containing EXE in any case, such as setup.exe, gives an exe command;
		// anything else, including an empty string, gives msi.
		if(GetInstallType(installType) == "msi")
	    tsk.CommandType = "msi";
		else
	    tsk.CommandType = "exe";
       	
		tsk.InstallFilePath = installerFilePath;
		// Only the file name is kept here, while InstallFilePath keeps the full path.
		tsk.InstallFileName = installerFilePath.Substring(installerFilePath.LastIndexOf(Path.DirectorySeparatorChar)+ 1);
        tsk.IsInstall = true;
		tsk.Arguments = installArgs;
        tsk.Originator = "ServiceClient";

        BaseConnectionService service = ConnectionServiceFactory.GetConnectionService(ServiceConnectionType.Remote);
	    service.execute(tsk);
		return taskId;
      }

       public void Dispose()
	   {
		 Dispose(true);
		 System.GC.SuppressFinalize(this);
	   }
	
		protected void Dispose(bool disposing)
		 {
		   // The disposing branch is empty, and the parser reference is dropped in either case.
		   if(disposing)
		   {
		   }
           parser = null;
		   System.GC.SuppressFinalize(this);
		 }

      public void startService()
        {
	    ServiceController[] services = ServiceController.GetServices();
	    foreach (ServiceController service in services)
	    {
	      // Matches the service by display name. If it is already running, the loop stops;
	      // otherwise Start is called and the search continues through the remaining services.
	      if (service.DisplayName == "cyviLix XConsole Service")
		  {
	        if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
	           break;
	        service.Start();
		  }
	    }
      }

      public void stopService()
      {
	    ServiceController[] services = ServiceController.GetServices();
	    foreach (ServiceController service in services)
	    {
	      if (service.DisplayName == "cyviLix XConsole Service")
		  {
	        // A running match is stopped and the loop goes on, while a match that is not running
	        // ends the loop.
	        if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
	           service.Stop(); 
	        else
	           break;
	      }
	    }
      }
     /// <summary>
     /// Upper-cases the mode and checks substrings in the order CHAIN, PGM, then MULTICAST or
     /// MCAST, falling back to tcp; e.g. pgm_chain gives P2PChain because CHAIN is tested first. A
     /// null mode throws NullReferenceException.
     /// </summary>
     private string GetTransportMode(string mode)
	 {
			mode = mode.ToUpper();
			string transport = "tcp";
			if(mode.IndexOf("CHAIN") != -1)
                transport = "P2PChain";
			else if(mode.IndexOf("PGM") != -1)
				transport = "PGM";
			else if(mode.IndexOf("MULTICAST") != -1 || mode.IndexOf("MCAST") != -1)
				transport = "multicast";
			return transport;
	}
    private string GetInstallType(string type)
	{
		type = type.ToUpper(); 
		string installType = "msi";
		if(type.IndexOf("EXE") != -1)
			installType = "exe";
	return installType;
	}

	}


}
