using Microsoft.Win32;
using System.ComponentModel;
using System.Configuration.Install;

namespace LorleNex
{
    /// <summary>
    /// InstallUtil finds this class through RunInstaller(true) and runs both installers added in
    /// InitializeComponent, in that order.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        /// <summary>
        /// The ServiceName set on this installer must match the ServiceName the service class sets
        /// ("LorleNex"), or the registered service cannot be started.
        /// </summary>
        private System.ServiceProcess.ServiceInstaller LorleNex;
    
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.LorleNex = new System.ServiceProcess.ServiceInstaller();

            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;

            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.LorleNex.DisplayName = "LorleNex";
            this.LorleNex.ServiceName = "LorleNex";

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                                                                                      this.serviceProcessInstaller1,                                                                                      
                                                                                      this.LorleNex});

        }
        #endregion
    }
}
