using System;
using System.Collections;
using System.Management ;
using System.Runtime.InteropServices ;
using System.ServiceProcess;
using com.cyvilix.common;

namespace com.cyvilix.admin.common
{
	/// <summary>
	/// Static helpers that fan a remote operation out to the thread pool, one work item per host.
	/// Each call returns as soon as its work is queued; results and failures appear only through
	/// GUILog and Log. The WaitCallback state string is passed to execute, but none of the shown
	/// execute methods read it.
	/// </summary>
	public class RemoteServiceController
    {
        public static string _userID;
        public static string _password;

        public static ServiceController [] GetRemoteServices(string machineName)
        {
            return ServiceController.GetServices(machineName);
        }

        public static void installRemoteSoftware(ICollection remotemachinesnames, string softwarePath, string installFileType, string arguments)
        {
            if(remotemachinesnames != null)
            {
                IEnumerator enumerator = remotemachinesnames.GetEnumerator();
                // The "." default is overwritten on the first MoveNext and is never used for an
                // empty collection. Entries that are not strings become null machine names.
                string machineName = ".";
                InstallRemoteSoftware process = null;
                while(enumerator.MoveNext())
                {
                    machineName = enumerator.Current as string;
                    process = new InstallRemoteSoftware(softwarePath, machineName, installFileType, arguments);
                    System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback(process.execute), "install remote software");
                }
            }
        }

        public static void createRemoteProcess(ICollection remotemachinesnames, string processPath, string arguments)
        {
            if(remotemachinesnames != null)
            {
                IEnumerator enumerator = remotemachinesnames.GetEnumerator();
                string machineName = ".";
                CreateNewProcess process = null;
                while(enumerator.MoveNext())
                {
                    machineName = enumerator.Current as string;
                    process = new CreateNewProcess(processPath, machineName, arguments);
                    System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback(process.execute), "create remote process");
                }
            }
        }

        public static void endRemoteProcess(ICollection remotemachinesnames, string processName, string pid)
        {
            if(remotemachinesnames != null)
            {
                IEnumerator enumerator = remotemachinesnames.GetEnumerator();
                string machineName = ".";
                TerminateProcess process = null;
                while(enumerator.MoveNext())
                {
                    machineName = enumerator.Current as string;
                    process = new TerminateProcess(processName, machineName, pid);
                    System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback(process.execute), "terminate remote process");
                }
            }
        }

        public static void installAgent(ICollection remotemachinesnames)
        {
            if(remotemachinesnames != null)
            {
                IEnumerator enumerator = remotemachinesnames.GetEnumerator();
                string machineName = ".";
                InstallAgent installAgentComponent = null;
                while(enumerator.MoveNext())
                {
                    machineName = enumerator.Current as string;
                    installAgentComponent = new InstallAgent(machineName);
                    System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback(installAgentComponent.execute), "install agent");
                }
            }
        }

        public static void uninstallRemoteSoftware(ICollection remotemachinesnames, string name)
        {
            if(remotemachinesnames != null)
            {
                IEnumerator enumerator = remotemachinesnames.GetEnumerator();
                string machineName = ".";
                UninstallRemoteSoftware uninstall = null;
                while(enumerator.MoveNext())
                {
                    machineName = enumerator.Current as string;
                    uninstall = new UninstallRemoteSoftware(name, machineName);
                    System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( uninstall.execute ), "uninstall software" );
                }
            }
        }


        public static void manageRemoteServiceAll(string serviceName, bool start)
        {
            // Targets every machine the RemoteEndPointHandler singleton knows, not only the active
            // ones.
            ICollection machineNames = RemoteEndPointHandler.GetInstance().GetMachineNames();
            manageRemoteServiceAll(machineNames, serviceName, start);
        }

        /// <summary>
        /// A null collection queues nothing. Each host gets its own ManageRemoteService, so a
        /// failure on one host does not stop the others.
        /// </summary>
        public static void manageRemoteServiceAll(ICollection collection, string serviceName, bool start)
        {
            if(collection != null)
            {
                IEnumerator enumerator = collection.GetEnumerator();
                string machineName = "";
                ManageRemoteService manRemServ = null;
                while(enumerator.MoveNext())
                {
                    machineName = enumerator.Current.ToString();
                    if(start)
                    {
                        manRemServ = new ManageRemoteService(serviceName, machineName, true);
                        System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( manRemServ.execute ), "Start remote service" );
                    }
                    else
                    {
                        manRemServ = new ManageRemoteService(serviceName, machineName, false);
                        System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( manRemServ.execute ), "Stop remote service" );
                    }
                }
            }
        }

        public static void startRemoteService(string serviceName, string machineName)
        {
            // Only hosts other than this console's own are started; a call naming the local host
            // does nothing. A null machine name throws here, before any work is queued.
            if(!machineName.Equals(CyvilixConstants.HostName))
            {
                ManageRemoteService manRemServ = new ManageRemoteService(serviceName, machineName, true);
                System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( manRemServ.execute ), "Start remote service" );
            }
        }

        public static void stopRemoteService(string serviceName, string machineName)
        {
            // The local host is skipped the same way as in startRemoteService, so this console
            // never stops the service on its own machine.
            if(!machineName.Equals(CyvilixConstants.HostName))
            {
                ManageRemoteService manRemServ = new ManageRemoteService(serviceName, machineName, false);
                System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( manRemServ.execute ), "Stop remote service" );
            }
        }

        /// <summary>
        /// The whole array is queried in one work item, one host after another, and the results
        /// come back as a single combined report. A slow host delays the report for every host.
        /// </summary>
        public static void queryDisk(string[] machines)
        {
            QueryRemoteDisk query = new QueryRemoteDisk(machines);
            System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( query.execute ),"Query Disk" );

        }

        public static void queryService(string[] machines)
        {
            QueryRemoteService query =new QueryRemoteService(machines);
            System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( query.execute ), "Query Service" );

        }

        public static void queryInstalledSoftware(string[] machines)
        {
            QueryRemoteInstalledSoftware query = new QueryRemoteInstalledSoftware(machines);
            System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( query.execute ), "Query Installed Software" );
        }

        public static void queryInstalledHotFixes(string[] machines)
        {
            QueryRemoteHotFixes query = new QueryRemoteHotFixes(machines);
            // Hotfix results are queued under the same state label as the software query; execute
            // does not read the label.
            System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( query.execute ), "Query Installed Software" );
        }

        public static void queryProcess(string[] machines)
        {
            QueryRemoteProcess query = new QueryRemoteProcess(machines);
            System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( query.execute ), "Query Process" );
        }

        /// <summary>
        /// class to query disk space on remote machines in a separate thread.
        /// </summary>
        
        public class QueryRemoteDisk
        {
            private string[] _hosts;

            public QueryRemoteDisk(string[] m)
            {
                _hosts = m;
            }

            [STAThread]
            public void execute(object stateInfo)
            {
                string s = "Select Hosts from the AllTab to view Disk Space Information\n\n"; 
                string str = "";
                // An empty or null selection returns silently, so no popup appears. The other
                // query classes below have no such check and throw on a null array.
                if(_hosts == null || _hosts.Length == 0)
                    return;
                int total = _hosts.Length;
                for(int i=0; i < total; ++i)
                {
                    string machine = _hosts[i];
                    try
                    {
                        // Results are built by repeated string concatenation, so the cost grows
                        // with the square of the output size across many hosts.
                        str += WMI.queryDisk(machine);
                    }
                    catch(Exception exc)
                    {
                        str += "\nOn Host: " + machine + "\n";
                        str += exc.Message;
                        str += "\n";
                    }
                }
                GUILog.logText(str);
                // The same text goes to the log without the hint prefix and to a popup with it.
                GUILog.popText("Query Results", s + str);
            }
        }

	/// <summary>
	/// class to query services on remote machines in a separate thread.
	/// </summary>

        public class QueryRemoteService
        {
            private string[] _hosts;

            public QueryRemoteService(string[] m)
            {
                _hosts = m;
            }

            [STAThread]
            public void execute(object stateInfo)
            {
                 string s = "Select Hosts from the AllTab to view Service Information on those hosts\n\n"; 
                 string str = "";
                 // A null host array throws a NullReferenceException on this pool thread, because
                 // it is outside the try.
                 int total = _hosts.Length;
                 for(int i=0; i < total; ++i)
                 {
                     string machine = _hosts[i];
                     try
                     {
                         str += WMI.queryService(machine);
                     }
                     catch(Exception exc)
                     {
                         str += "\nOn Host: " + machine + "\n";
                         str += exc.Message;
                         str += "\n";
                     }
                 }
                 GUILog.logText(str);
                 GUILog.popText("Query Results", s + str);
            }                 
        
        }
        public class QueryRemoteInstalledSoftware
        {
            private string[] _hosts;

            public QueryRemoteInstalledSoftware(string[] m)
            {
                _hosts = m;
            }

            [STAThread]
            public void execute(object stateInfo)
            {
                string s = "Select Hosts from the AllTab to view Installed Software on those hosts\n\n"; 
                string str = "";
                int total = _hosts.Length;
                for(int i=0; i < total; ++i)
                {
                    string machine = _hosts[i];
                    try
                    {
                        str += WMI.queryInstalledSoftware(machine);
                    }
                    catch(Exception exc)
                    {
                        str += "\nOn Host: " + machine + "\n";
                        str += exc.Message;
                        str += "\n";
                    }
                }
                GUILog.logText(str);
                GUILog.popText("Query Results", s + str);
            }                 
        
        }

        public class QueryRemoteHotFixes
        {
            private string[] _hosts;

            public QueryRemoteHotFixes(string[] m)
            {
                _hosts = m;
            }

            [STAThread]
            public void execute(object stateInfo)
            {
                string s = "Select Hosts from the AllTab to view Windows HotFixes or Patches installed on those hosts\n\n"; 
                string str = "";
                int total = _hosts.Length;
                for(int i=0; i < total; ++i)
                {
                    string machine = _hosts[i];
                    try
                    {
                        str += WMI.queryQFE(machine);
                    }
                    catch(Exception exc)
                    {
                        str += "\nOn Host: " + machine + "\n";
                        str += exc.Message;
                        str += "\n";
                    }
                }
                GUILog.logText(str);
                GUILog.popText("Query Results", s + str);
            }                 
        
        }

        public class QueryRemoteProcess
        {
            private string[] _hosts;

            public QueryRemoteProcess(string[] m)
            {
                _hosts = m;
            }

            [STAThread]
            public void execute(object stateInfo)
            {
                string s = "Select Hosts from the AllTab to view Processes on those hosts\n\n"; 
                string str = "";
                int total = _hosts.Length;
                for(int i=0; i < total; ++i)
                {
                    string machine = _hosts[i];
                    try
                    {
                        str += WMI.queryProcess(machine);
                    }
                    catch(Exception exc)
                    {
                        str += "\nOn Host: " + machine + "\n";
                        str += exc.Message;
                        str += "\n";
                    }
                }
                GUILog.logText(str);
                GUILog.popText("Query Results", s + str);
            }                 
        
        }

        /// <summary>
        /// class to start or stop remote service in a separate thread.
        /// </summary>
        public class ManageRemoteService
        {
            private string _remoteServiceName;
            private string _remoteMachineName;
            private bool _startCommand;

            public ManageRemoteService (string name, string host, bool start)
            {
                _remoteServiceName = name;
                _remoteMachineName = host;
                _startCommand = start;
            }
            [STAThread]
            public void execute(object stateInfo)
            {
                try
                {
                    if(this._startCommand)
                    {
                        WMI.startStopService(_remoteServiceName, _remoteMachineName, true);
                        // The name is upper-cased before being added to the active list, but the
                        // stop path and the failure path below use it as given. A lookup that
                        // compares case-sensitively may therefore not find the entry added here.
                        RemoteEndPointHandler.GetInstance().addToActiveList((RemoteEndPoint)_remoteMachineName.ToUpper());
                        System.Collections.ArrayList taskReceivers = new System.Collections.ArrayList();
                        taskReceivers.Add(_remoteMachineName);
                        // A start is followed by a TcpPing registration task for the same host, so
                        // the agent learns the address of this console. The task is only queued
                        // after startStopService returns without throwing.
                        TaskHandler.GetInstance().AddAdminRegistrationTask(Guid.NewGuid().ToString(), taskReceivers);
                        GUILog.logText(_remoteServiceName + " started successfully on : " + _remoteMachineName);
                    }
                    else
                    {
                        WMI.startStopService(_remoteServiceName, _remoteMachineName, false);
                        RemoteEndPointHandler.GetInstance().removeFromActiveList((RemoteEndPoint)_remoteMachineName);
                        GUILog.logText(_remoteServiceName + " stopped successfully on : " + _remoteMachineName);
                    }

                }
                catch(Exception e)
                {
                    // A failed start moves the host from the active list to the offline list. A
                    // failed stop leaves both lists as they were.
                    if(this._startCommand)
                    {
                        RemoteEndPointHandler.GetInstance().removeFromActiveList((RemoteEndPoint)_remoteMachineName);
                        RemoteEndPointHandler.GetInstance().addToOfflineList((RemoteEndPoint)_remoteMachineName);
                    }
                    GUILog.logText("Remote start/stop operation failed for service: " + _remoteServiceName + " on remote machine: " + _remoteMachineName);
                    Log.Error("Cyvilix ErrorCode RSCL1001: Exception starting/stopping remote service. Service = " + _remoteServiceName+ " and remote machine = "+ _remoteMachineName, e);
                }
            }
        }
        
	/// <summary>
	/// class to install software in a separate thread on remote machine.
	/// </summary>
        public class InstallRemoteSoftware
        {
            private string _installFilepath;
            private string _remoteMachineName;
            private string _installFileType;
            private string _arguments;

            public InstallRemoteSoftware(string software, string machine, string installFileType, string arguments)
            {
                _installFilepath = software;
                _remoteMachineName = machine;
                _installFileType = installFileType;
                _arguments = arguments;
            }
            [STAThread]
            public void execute(object stateinfo)
            {
                try
                {
                    WMI.installSoftware(_installFilepath, _remoteMachineName, _installFileType, _arguments);
                    GUILog.logText("Software Installed successfully on : " + _remoteMachineName);
                }
                catch(CyvilixException ex)
                {
                    GUILog.logText("Remote install operation failed for:  "+_installFilepath + " on remote machine: "+_remoteMachineName + " " + ex.Message);
                    Log.Error("Cyvilix ErrorCode RSCL1002: Remote install operation failed for:  "+_installFilepath + " on remote machine: "+_remoteMachineName, ex);
                }
                catch(Exception e)
                {
                    GUILog.logText("Remote install operation failed for software at: "+_installFilepath + " on remote machine: "+_remoteMachineName);
                    Log.Error("Cyvilix ErrorCode RSCL1003: Exception installing remote service. Software Path = " + _installFilepath+ " and remote machine = "+ _remoteMachineName, e);
                }            
            }
        }
        /// <summary>
        /// class to uninstall software in a separate thread on remote machine.
        /// </summary>
        public class UninstallRemoteSoftware
        {
            private string _software;
            private string _remoteMachineName;
            
            public UninstallRemoteSoftware(string software, string machine)
            {
                _software = software;
                _remoteMachineName = machine;
            }

            [STAThread]
            public void execute(object stateinfo)
            {
                try
                {
                    // Checks first so that a missing package is reported as a skip rather than as
                    // a failure. The check and the uninstall are two separate WMI round trips, so
                    // the state can change between them.
                    if(!WMI.isSoftwareInstalled(_software, _remoteMachineName))
                    {
                        GUILog.logText("Software " + _software + " is not installed on "+_remoteMachineName + ". Quitting uninstall operation!");
                        return;
                    }
                    WMI.unInstallSoftware(_software, _remoteMachineName);
                    GUILog.logText("Software " + _software + " UnInstalled successfully on : " + _remoteMachineName);
                }
                catch(CyvilixException ex)
                {
                    GUILog.logText("Remote uninstall operation failed for: "+_software + " on remote machine: "+_remoteMachineName + " " + ex.Message);
                    Log.Error("Cyvilix ErrorCode 1202: Remote uniinstall operation failed for:  "+_software + " on remote machine: "+_remoteMachineName, ex);
                }
                catch(Exception e)
                {
                    GUILog.logText("Remote uninstall operation failed for software " + _software + " on remote machine: "+_remoteMachineName);
                    Log.Error("Cyvilix ErrorCode 1203: Exception uninstalling remote service. Software = " + _software + " and remote machine = "+ _remoteMachineName, e);
                }
            }
        }

	/// <summary>
	/// class to start new process in a separate thread on remote machine.
	/// </summary>
        public class CreateNewProcess
        {
            private string _processFilePath;
            private string _remoteMachineName;
            private string _arguments;

            public CreateNewProcess(string processFilePath, string machine, string arguments)
            {
                _processFilePath = processFilePath;
                _remoteMachineName = machine;
                _arguments = arguments;
            }
            [STAThread]
            public void execute(object stateinfo)
            {
                try
                {
                    WMI.createProcessRemote(_processFilePath, _remoteMachineName, _arguments);
                    GUILog.logText("Process created successfully on : " + _remoteMachineName );
                }
                catch(CyvilixException ex)
                {
                    GUILog.logText("Process create operation failed for:  "+_processFilePath + " on remote machine: "+_remoteMachineName + " " + ex.Message);
                    Log.Error("Cyvilix ErrorCode 1204: Process creation operation failed for:  "+_processFilePath + " on remote machine: "+_remoteMachineName, ex);
                }
                catch(Exception e)
                {
                    GUILog.logText("Process create operation failed for:  "+_processFilePath + " on remote machine: "+_remoteMachineName);
                    Log.Error("Cyvilix ErrorCode 1204: Process creation operation failed for:  "+_processFilePath + " on remote machine: "+_remoteMachineName, e);
                }
            }
        }

        public class TerminateProcess
        {
            private string _processName;
            private string _remoteMachineName;
            private string _pid;

            public TerminateProcess(string processName, string machine, string pid)
            {
                _processName = processName;
                _remoteMachineName = machine;
                _pid = pid;
            }
            [STAThread]
            public void execute(object stateinfo)
            {
                try
                {
                    WMI.endProcessRemote(_processName, _remoteMachineName, _pid);
                    GUILog.logText("WMI call to terminate process completed successfully on : " + _remoteMachineName );
                }
                catch(CyvilixException ex)
                {
                    GUILog.logText("Process terminate operation failed for:  "+_processName + " on remote machine: "+_remoteMachineName + " " + ex.Message);
                    Log.Error("Cyvilix ErrorCode 1205: Process creation operation failed for:  "+_processName + " on remote machine: "+_remoteMachineName, ex);
                }
                catch(Exception e)
                {
                    // The whole exception, including its stack trace, is written to the GUI here,
                    // unlike the other handlers, which show only the message.
                    GUILog.logText("Process create operation failed for:  "+_processName + " on remote machine: "+_remoteMachineName + " " +e);
                    Log.Error("Cyvilix ErrorCode 1206: Process creation operation failed for:  "+_processName + " on remote machine: "+_remoteMachineName, e);
                }
            }
        }

        /// <summary>
        /// Pushes the agent MSI to one host. If the named .NET package is not reported as
        /// installed, it is installed first from the cab and MSI paths, because the agent needs it.
        /// </summary>
        public class InstallAgent
        {
            private string _remoteMachineName;
            private string _dotNet = "Microsoft .NET Framework 1.1";
            /// <summary>
            /// The paths are built from CyvilixHome when the object is created, so they must exist
            /// on the console machine under its CA folder.
            /// </summary>
            private string _dotNetExePath = CyvilixConstants.CyvilixHome + "\\CA\\dotnetfx.exe";
            private string _dotNetPath = CyvilixConstants.CyvilixHome + "\\CA\\netfx.msi";
            private string _dotNetCabPath = CyvilixConstants.CyvilixHome + "\\CA\\netfx1.cab";
            private string _msiCleanUpPath = CyvilixConstants.CyvilixHome + "\\CA\\msicuu2.exe";
            private string _caPath = CyvilixConstants.CyvilixHome + "\\CA\\draveNex.msi";
  
            public InstallAgent(string machine)
            {
                _remoteMachineName = machine;
            }
            [STAThread]
            public void execute(object stateinfo)
            {
                try
                {
                    GUILog.logText("Trying to Install agent on : " + _remoteMachineName + " This may take a few minutes...");
                    if(!WMI.isSoftwareInstalled(_dotNet, _remoteMachineName)) 
                    {
                        GUILog.logText(".NET is not installed on " + _remoteMachineName + " Trying to install .Net...");
                        string [] paths = {_dotNetCabPath,_dotNetPath};
                        // The cab is listed before the MSI so both files reach the host. The
                        // properties hide the runtime from Add/Remove Programs and block its
                        // removal there.
                        WMI.installSoftware(paths, _remoteMachineName, "msi", "ARPSYSTEMCOMPONENT=1 ARPNOREMOVE=1");
                        GUILog.logText(".NET successfully installed on remote host " + _remoteMachineName);
                    }
                    // The agent is only installed after the runtime step succeeds; a runtime
                    // failure jumps to the catch and skips the agent.
                    WMI.installSoftware(_caPath, _remoteMachineName, "msi", "");
                    // A ping to all hosts follows so that the new agent is picked up without
                    // waiting for the next timer cycle.
                    ActivityTimer.pingAll(false);
                    GUILog.logText("Agent Installed successfully on : " + _remoteMachineName);
                }
                catch(CyvilixException ex)
                {
                    GUILog.logText("Remote install operation failed for:  "+_caPath + " on remote machine: "+_remoteMachineName + " " + ex.Message);
                    Log.Error("Cyvilix ErrorCode 1207: Remote install operation failed for:  "+_caPath + " on remote machine: "+_remoteMachineName, ex);
                }
                catch(Exception e)
                {
                    GUILog.logText("Remote install operation failed for software at: "+_caPath + " on remote machine: "+_remoteMachineName);
                    Log.Error("Cyvilix ErrorCode 1208: Exception installing remote service. Software Path = " + _caPath+ " and remote machine = "+ _remoteMachineName, e);
                }
            }
        }
	}

}
