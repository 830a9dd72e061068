using System;
using System.Collections;
using System.Data;
using com.cyvilix.common;

namespace com.cyvilix.admin.common
{
	/// <summary>
	/// Singleton holding one MPQueue per delivery mode. Tasks are routed by SendMode in AddTask,
	/// and senders drain them with the RemoveNext methods.
	/// </summary>
	public class TaskHandler
	{
        private static TaskHandler _instance = null;
        private static MPQueue _tcpTaskQueue;
        private static MPQueue _mcastTaskQueue;
        private static MPQueue _pgmTaskQueue;
        private static MPQueue _pingTaskQueue;
        private static MPQueue _chainTaskQueue;
        private static readonly object singletonLock = new object();

        private TaskHandler()
        {
            _tcpTaskQueue = new MPQueue();
            _mcastTaskQueue = new MPQueue();
            _pgmTaskQueue = new MPQueue();
            _pingTaskQueue = new MPQueue();
            _chainTaskQueue = new MPQueue();
        }

        /// <summary>
        /// The null check and the assignment are locked, so two threads calling at the same time
        /// share one instance and its queues.
        /// </summary>
        public static TaskHandler GetInstance()
        {
            lock(singletonLock)
            {
                if(_instance == null)
                    _instance = new TaskHandler();
                return _instance;
            }
        }

        public Task RemoveNextMcastTask()
        {
            // Any dequeued object that is not a Task is dropped, and null is returned in its
            // place. Whether remove blocks on an empty queue is decided by MPQueue.
            object qObject = _mcastTaskQueue.remove();
            if(qObject is Task)
                return qObject as Task;
            return null;
        }
        public Task RemoveNextPGMTask()
        {
            object qObject = _pgmTaskQueue.remove();
            if(qObject is Task)
                return qObject as Task;
            return null;
        }
        
        public Task RemoveNextTcpTask()
        {
            object qObject = _tcpTaskQueue.remove();
            if(qObject is Task)
                return qObject as Task;
            return null;
        }

        public Task RemoveNextPingTask()
        {
            object qObject = _pingTaskQueue.remove();
            if(qObject is Task)
                return qObject as Task;
            return null;
        }

        public Task RemoveNextChainTask()
        {
            object qObject = _chainTaskQueue.remove();
            if(qObject is Task)
                return qObject as Task;
            return null;
        }

        public void AddMcastTask(Task task)
        {
            _mcastTaskQueue.add(task);
        }

        public void AddPGMTask(Task task)
        {
            _pgmTaskQueue.add(task);
        }
        public void AddTcpTask(Task task)
        {
            _tcpTaskQueue.add(task);
        }
            
        public void AddPingTask(Task task)
        {
            _pingTaskQueue.add(task);
        }

        public void AddChainTask(Task task)
        {
            _chainTaskQueue.add(task);
        }

        public void AddTask(Task task)
        {
            // Null or empty SendMode is only logged, and the task is dropped. Routing uses exact,
            // case-sensitive matches. Any unmatched mode, "tcp" included, falls through to TCP
            // delivery unless the task is named TcpPing, which goes to its own ping queue.
            if(task == null || task.SendMode == null || task.SendMode ==string.Empty)
                Log.Error("Cyvilix ErrorCode TSKH1001: Not adding task since the task is null or sendmode is null", null);
            else if(task.SendMode.Equals("multicast"))
                AddMcastTask(task);
            else if(task.SendMode.Equals("PGM"))
                AddPGMTask(task);
            else if(task.SendMode.Equals("P2PChain"))
                AddChainTask(task);
            else
                if(task.TaskName.Equals("TcpPing"))
                    AddPingTask(task);
                else
                    AddTcpTask(task);
        }
        
        /// <summary>
        /// Only the singleton reference and three of the five queues are cleared. The ping and
        /// chain queues stay in their static fields, and the next GetInstance call replaces all
        /// five.
        /// </summary>
        public void Dispose()
        {
            _instance = null;
            _tcpTaskQueue = null;
            _mcastTaskQueue = null;
            _pgmTaskQueue = null;
        }

        public void AddClientRestartTask(string taskId, ArrayList receivers)
        {
            // Unlike the other task builders, an empty receiver list here aborts the task instead
            // of falling back to the active hosts.
            if(receivers == null ||  receivers.Count <= 0)
            {
                Log.Message("TaskHandler: AddClientRestartTask called with no recivers. quitting.");
                return;
            }
            Task task = new Task(taskId, "ClientRestart", "tcp", receivers, true);
            task.SenderPort = CyvilixConstants.HostListeningPort;
            task.SenderIP = CyvilixConstants.HostIPAddress;
            task.SenderHostname = CyvilixConstants.HostName;
            AddTask(task);
            Log.Message("Client restart task submitted");
        }

        public void AddListFilesCommandTask(string taskId, string dirName, string sendTransportMode, ArrayList receivers)
        {
            // An empty or null receiver list means every host currently on the active list.
            if(receivers == null ||  receivers.Count <= 0)
            {
                receivers = RemoteEndPointHandler.GetInstance().getActiveListCollection();
            }
            Task task = new Task(taskId, "ListFiles", sendTransportMode, receivers, true);
            task.SenderPort = CyvilixConstants.HostListeningPort;
            task.SenderIP = CyvilixConstants.HostIPAddress;
            task.SenderHostname = CyvilixConstants.HostName;
            task.ListFilesDirName = dirName;
            // The task is registered with TaskManager before it is queued, so a status record
            // exists before any reply can arrive.
            TaskManager.addTask(task);
            AddTask(task);
            GUILog.logText("Task submitted. Task ID = " + taskId + ", task type = ListFiles");
            GUILog.logText("Review status of the above task from 'Monitor -> Task status report' menu.");
        }

        public void AddDeleteFilesCommandTask(string taskId, string fileName, string sendTransportMode, ArrayList receivers)
        {
            if(receivers == null ||  receivers.Count <= 0)
            {
                receivers = RemoteEndPointHandler.GetInstance().getActiveListCollection();
            }
            Task task = new Task(taskId, "DeleteFiles", sendTransportMode, receivers, true);
            task.SenderHostname = CyvilixConstants.HostName;
            task.SenderIP = CyvilixConstants.HostIPAddress;
            task.DeleteFileName = fileName;
            TaskManager.addTask(task);
            AddTask(task);
        }

        public void AddCyvilixWMIInstallComandTask(string installerFilePath, bool install, string softwareToUninstall,
                                                  string sendTransportMode, string args, string installFileType, ArrayList receivers)

        {
            // The task id is the file name after the last separator, followed by the current tick
            // count, for example "setup.msi_638000000000000000". A path with no separator keeps
            // the whole string, because LastIndexOf returns -1.
            string taskId = installerFilePath.Substring(installerFilePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1 ) + "_" + System.DateTime.Now.Ticks;
            AddCyvilixWMIInstallComandTask (taskId, installerFilePath, install, softwareToUninstall, sendTransportMode, args, installFileType, receivers);
        }
        public void AddCyvilixWMIInstallComandTask(string taskId, string installerFilePath, bool install, string softwareToUninstall,
                                                  string sendTransportMode, string args, string installFileType, ArrayList receivers)
        {
            if(receivers == null ||  receivers.Count <= 0)
            {
                receivers = RemoteEndPointHandler.GetInstance().getActiveListCollection();
            }
            InstallFileTask task = new InstallFileTask(taskId, "CommandType", sendTransportMode, receivers, true);
            // Any type other than exactly "msi", including null, is treated as "exe".
            if(installFileType == "msi")
                task.CommandType = "msi";
            else
                task.CommandType = "exe";

            task.InstallFilePath = installerFilePath; 
            task.InstallFileName = installerFilePath.Substring(installerFilePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1 ) ; 
            task.IsInstall = install; 
            task.UnInstallSoftwareName = softwareToUninstall; 
            task.Arguments = args;
            TaskManager.addTask(task);
            AddTask(task);
            GUILog.logText("Task submitted. Task ID = " + taskId + ", task type = CommandType");
            GUILog.logText("Review status of the above task from 'Monitor -> Task status report' menu.");
        }

        public void updateStatus(TaskRecord taskRecord,string status)
        {
            taskRecord.SenderTaskStatus = status;
        }
               
        /// <summary>
        /// Receivers are used as given, with no active-list fallback. The task is registered with
        /// TaskManager before it is queued.
        /// </summary>
        public void AddCopyFileTask(string taskId, string taskName, string fileToCopy, string sourceFolder, string destinationFolder, string sendTransportMode, ArrayList receivers)
        {
            CopyFileTask task = new CopyFileTask(taskId, taskName, sendTransportMode, receivers, true);
            task.CopyFileLocalDir = sourceFolder;
            task.CopyFileName = fileToCopy;
            task.CopyFileRemoteDir = destinationFolder;
            TaskManager.addTask(task);
            Log.Message("CPCHKP1: Task Submitted " + taskId);
            AddTask(task);
            GUILog.logText("Task submitted. Task ID = " + taskId + ", task type = " + taskName);
            GUILog.logText("Review status report for the above task at 'Monitor -> Task Status Report' menu.");
        }

        public void AddAdminRegistrationTask(RemoteEndPoint hostname)
        {
            ArrayList receivers = new ArrayList();
            receivers.Add(hostname);
            // The id gets a fresh GUID prefixed with "AdminReg". The name TcpPing routes the task
            // to the ping queue.
            Task task = new Task("AdminReg"+Guid.NewGuid().ToString(), "TcpPing", "tcp", receivers, false);
            task.SenderHostname = CyvilixConstants.HostName;
            task.SenderPort = CyvilixConstants.HostListeningPort;
            task.TargetHostname = hostname.Hostname;
            task.SenderIP = CyvilixConstants.HostIPAddress;
            AddTask(task);
        }

        /// <summary>
        /// Receivers are not checked here, and the task is not registered with TaskManager, so it
        /// does not appear in task status reports.
        /// </summary>
        public void AddAdminRegistrationTask(string taskId, ArrayList receivers)
        {
            Task task = new Task(taskId, "TcpPing", "tcp", receivers, false);
            task.SenderHostname = CyvilixConstants.HostName;
            task.SenderIP = CyvilixConstants.HostIPAddress;
            task.SenderPort = CyvilixConstants.HostListeningPort;
            AddTask(task);
        }
    }
}
