using System;
using System.ComponentModel;
using System.ServiceProcess;

using com.cyvilix.common;
using com.cyvilix.admin.common;

using Microsoft.Win32;


namespace com.cyvilix.agent
{
    /// <summary>
    /// LorleNex for Windows
    /// </summary>
    public class LorleNex : System.ServiceProcess.ServiceBase
    {
        // singleton
        private static DraveNex _clientAgent = null;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public LorleNex()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks for an update before registering with the service control manager. If an update
        /// is applied, the new exe is relaunched and ServiceBase.Run is never called in this
        /// process.
        /// </summary>
        static void Main()
        {

            // Retrieve our home directory from the registry.
            RegistryKey RootKey = Registry.LocalMachine;
            // A missing registry key throws here, before the service starts.
            RegistryKey DraveNexKey = RootKey.OpenSubKey("Software\\cyviLix Technologies");
            CyvilixConstants.CyvilixHome = (string)DraveNexKey.GetValue("AGENTINSTALLDIR");

            // Check for a new version and install it if needed
            Log.Message("Run update first");
            UpdateStatus updateStatus = AutoUpdater.GetUpdateStatus();
            
            bool updateApplied = false;

            if (updateStatus == UpdateStatus.ApplyUpdate)
            {
                try
                {
                    // find the new update installer and apply it
                    AutoUpdater.ApplyUpdate();
                    // Only a SecurityException from ApplyUpdate is handled. Any other exception
                    // ends Main.
                    updateApplied = true;
                }
                catch (System.Security.SecurityException exp)
                {
                    Log.Error("CyviLix ErrorCode MPAS1001: The signature on the update did not check out! Update not installed.", exp);
                    // bad update...
                }
            }

            if (updateApplied)
            {
                Log.Message("Update installed successfully");

                // Relaunch the instance of this new agent exe and kill the old one.
                try
                {
                    // relaunch agent and kill the currently running one
                    AutoUpdater.RelaunchExe(true);
                    
                }
                catch (Exception exp)
                {

                    Log.Error("MPusle ErrorCode MPAS1002: Relaunch error: ", exp);
                    // could not relaunch agent...
                }
                
            }
            else
            {
                // More services can run in the same process.
                ServiceBase[] servicesToRun = new ServiceBase[] { new LorleNex() };
                ServiceBase.Run(servicesToRun);
            }
    }
       
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "LorleNex";
            this.CanStop = true;
            this.CanShutdown = true;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
                components.Dispose();

            base.Dispose( disposing );
        }
        
        /// <summary>
        /// Returns once Start has spawned the threads. An exception from Start fails the service
        /// start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
                // Start the service.
                _clientAgent = DraveNex.GetInstance();

                _clientAgent.Start(); 
        }

        /// <summary>
        /// Errors are swallowed, including a null agent when OnStart never ran, so the stop still
        /// completes.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                _clientAgent.Stop();
            }
            catch (Exception ) { }
        }

       
        /// <summary>
        /// Same teardown as OnStop; a system shutdown must not be held up by errors.
        /// </summary>
        protected override void OnShutdown()
        {
            try
            {
                _clientAgent.Stop();
            }
            catch (Exception ) { }
        }
    }
}
