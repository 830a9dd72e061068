namespace com.cyvilix.admin.commongui
{
    public partial class QuabeRel : System.Windows.Forms.Form, com.cyvilix.common.WMIGetID, com.cyvilix.common.GUILogInterface
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Icons and images are read from here by key name. The casts expect each key to hold an
        /// Icon or an Image of that exact type.
        /// </summary>
        public System.Resources.ResourceManager resources;
        private com.cyvilix.admin.common.ListWithChangedEvent _activeListEventSensor;
        /// <summary>
        /// Each top-level menu's Index must match its position in the MenuItems AddRange call.
        /// </summary>
        private System.Windows.Forms.MainMenu quabeRelMainMenu;
        private System.Windows.Forms.MenuItem FileMenu;
        private System.Windows.Forms.MenuItem ExitMenu;
        private System.Windows.Forms.MenuItem ServerAdminMenu;
        private System.Windows.Forms.MenuItem ViewMenu;
        private System.Windows.Forms.MenuItem StartAgentMenu;
        private System.Windows.Forms.MenuItem StopAgentMenu;
        private System.Windows.Forms.MenuItem StatusBarViewMenu;
        private System.Windows.Forms.MenuItem ServerConsoleViewMenu;
        private System.Windows.Forms.MenuItem AgentPanelViewMenu;
        private System.Windows.Forms.MenuItem HideOnMinimizedViewMenu;
        private System.Windows.Forms.MenuItem WMIFunctionsMenu;
        private System.Windows.Forms.MenuItem AgentFunctionsMenu;
        private System.Windows.Forms.MenuItem RemoteCopyMenu;
        private System.Windows.Forms.MenuItem RemoteControlMenu;
        private System.Windows.Forms.MenuItem ClientAdminMenu;
        private System.Windows.Forms.MenuItem InstallSoftwareWMIMenuItem;
        private System.Windows.Forms.MenuItem PingConfigMenuItem;
        private System.Windows.Forms.MenuItem ClearTaskReportMenuItem;
        private System.Windows.Forms.MenuItem ClearSubnetsMenuItem;
        private System.Windows.Forms.MenuItem TcpPingMenuItem;
        /// <summary>
        /// AutoDiscoverHostItem starts checked exactly when XmlAdminConfig.DisablePing is false, so
        /// the config must be loaded before this form is built.
        /// </summary>
        private System.Windows.Forms.MenuItem AutoDiscoverHostItem;
        private System.Windows.Forms.MenuItem UnInstallSoftwareWMIMenuItem;
        private System.Windows.Forms.MenuItem InstallSoftwareCyvilixMenuItem;
        private System.Windows.Forms.MenuItem UnInstallSoftwareCyvilixMenuItem;
        private System.Windows.Forms.MenuItem ListFilesCyvilixMenuItem;
        private System.Windows.Forms.MenuItem InstallAgentWMIMenuItem;
        private System.Windows.Forms.MenuItem UnInstallAgentWMIMenuItem;
        private System.Windows.Forms.MenuItem InstallAgentManualMenuItem;
        private System.Windows.Forms.MenuItem UnInstallAgentManualMenuItem;
        private System.Windows.Forms.MenuItem MonitorMenu;
        private System.Windows.Forms.MenuItem MonitorTaskMenu;
        private System.Windows.Forms.MenuItem MonitorLogMenu;
        private System.Windows.Forms.MenuItem SpaceMenu;
        private System.Windows.Forms.MenuItem HelpMenu;
        private System.Windows.Forms.MenuItem HelpTopicsMenu;
        private System.Windows.Forms.MenuItem HelpAboutMenu;
        private System.Windows.Forms.ToolBarButton homeButton;
        private System.Windows.Forms.ToolBarButton uploadFileCopyButton;
        private System.Windows.Forms.ToolBarButton monitorButton;
        private System.Windows.Forms.ToolBarButton separatorButton;
        private System.Windows.Forms.ToolBarButton agentStartButton;
        private System.Windows.Forms.ToolBarButton agentStopButton;
        private System.Windows.Forms.ToolBarButton pingNetworkButton;
        private System.Windows.Forms.ToolBarButton softwareInstallByAgentButton;
        private System.Windows.Forms.ToolBarButton softwareInstallByWMIButton;
        private System.Windows.Forms.ToolBar toolBar;
        /// <summary>
        /// The order of Images.Add in InitializeComponent fixes each icon's position, and the
        /// toolbar ImageIndex values depend on it: 0 home, 1 ping, 2 manage agents, 3 copy, 4 agent
        /// install, 5 WMI install, 6 monitor. Inserting an icon shifts every later index.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Panel MainPanel;
        private System.Windows.Forms.Panel RightPanel;
        private System.Windows.Forms.Panel AgentPanel;
        private System.Windows.Forms.Panel AgentFloatingPanel;
        private System.Windows.Forms.Button AgentFloatingBar;
        private System.Windows.Forms.Button AgentCollapseButton;
        private System.Windows.Forms.Panel BottomPanel;
        private System.Windows.Forms.Splitter vsplitter;
        private System.Windows.Forms.Splitter hsplitter;
        private System.Windows.Forms.Panel LogPanel;
        private System.Windows.Forms.Button LogFloatingBar;
        private System.Windows.Forms.Button LogCollapseButton;
        private System.Windows.Forms.Panel LogFloatingPanel;
        private System.Windows.Forms.MenuItem HostAddMenu;
        private System.Windows.Forms.MenuItem HostDeleteMenu;
        private System.Windows.Forms.MenuItem AdminPingNetworkMenu;
        private System.Windows.Forms.MenuItem ConfigureMulticastMenuItem;
        private System.Windows.Forms.MenuItem RemoteQueryExecuteMenu;
        private System.Windows.Forms.MenuItem DiskQueryItem;
        private System.Windows.Forms.MenuItem QueryServiceItem;
        private System.Windows.Forms.MenuItem QueryInstalledSoftwareItem;
        private System.Windows.Forms.MenuItem QueryInstalledHotFixesItem;
        private System.Windows.Forms.MenuItem QueryProcessItem;
        private System.Windows.Forms.MenuItem RemoteControlServiceItem;
        private System.Windows.Forms.MenuItem RemoteControlProcessItem;
        private System.Windows.Forms.TabControl AgentViewTabControl;
        private System.Windows.Forms.TabPage ActiveAgentTab;
        private System.Windows.Forms.TabPage OfflineAgentTab;
        private System.Windows.Forms.TabPage AllAgentTab;
        private System.Windows.Forms.LinkLabel ViewReportLink;
        ///
        /// This local and remote variables for folder level opeartions
        ///
        /// <summary>
        /// The first browse button opens localFolderBrowserDialog and the second opens
        /// remoteFolderBrowserDialog.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog localFolderBrowserDialog;
        private System.Windows.Forms.FolderBrowserDialog remoteFolderBrowserDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Panel StatusPanel;
        private System.Windows.Forms.Label StatusPictureLabel;
        private System.Windows.Forms.Label StatusMessageLabel;
        private System.Windows.Forms.RichTextBox LogTextBox;
        private System.Windows.Forms.Label OutputLabel;
        private System.Windows.Forms.Label AgentPanelOutputLabel;
        private System.Windows.Forms.TextBox ServerNameTextBox;
        private System.Windows.Forms.TextBox ServerIPTextBox;
        private System.Windows.Forms.Label ServerNameLabel;
        private System.Windows.Forms.Label ServerIPLabel;
        private System.Windows.Forms.ListBox AllAgentListBox;
        private System.Windows.Forms.ListBox ActiveAgentListBox;
        private System.Windows.Forms.ListBox OfflineAgentListBox;
        private System.Windows.Forms.GroupBox selectionGroupBox;
        private System.Windows.Forms.RadioButton firstRadioButtonOnSelectionGroupBox;
        private System.Windows.Forms.RadioButton secondRadioButtonOnSelectionGroupBox;
        ///
        /// Text fields for displaying outputs on the both group boxes
        ///
        private System.Windows.Forms.Label firstLabelOnSelectionGroupBox;
        /// <summary>
        /// inputGroupBox and infoGroupBox share location (20,15) and size 450x250 inside
        /// RightPanel. Only one of them should be visible at a time. Startup shows infoGroupBox and
        /// hides the others.
        /// </summary>
        private System.Windows.Forms.GroupBox inputGroupBox;
        private System.Windows.Forms.GroupBox infoGroupBox;
        private System.Windows.Forms.Label firstLabelOnInfoGroupBox;
        private System.Windows.Forms.Label secondLabelOnInfoGroupBox;
        private System.Windows.Forms.Label thirdLabelOnInfoGroupBox;
        private System.Windows.Forms.LinkLabel firstLinkOnInfoGroupBox;
        private System.Windows.Forms.Label firstLabelOnGroupBox;
        private System.Windows.Forms.Label secondLabelOnGroupBox;
        private System.Windows.Forms.Label thirdLabelOnGroupBox;
        private System.Windows.Forms.Button firstBrowseButton;
        private System.Windows.Forms.Button secondBrowseButton;
        private System.Windows.Forms.Button thirdBrowseButton;
        private System.Windows.Forms.Button submitButtonOnGroupBox;
        private System.Windows.Forms.Button clearButtonOnGroupBox;
        private System.Windows.Forms.TextBox firstTextBoxOnGroupBox;
        private System.Windows.Forms.TextBox secondTextBoxOnGroupBox;
        private System.Windows.Forms.TextBox thirdTextBoxOnGroupBox; 
        ///
        /// Two Radio Buttons on the Group Boxes to assist in creation of WMI query criteria
        ///
        private System.Windows.Forms.RadioButton firstRadioButtonOnGroupBox;
        private System.Windows.Forms.RadioButton secondRadioButtonOnGroupBox;
        private System.Windows.Forms.ContextMenu AllAgentListBoxContextMenu;
        private System.Windows.Forms.MenuItem AllAgentListBoxContextMenuItemAddHost;
        private System.Windows.Forms.MenuItem AllAgentListBoxContextMenuItemDeleteHost;
        private System.Windows.Forms.ContextMenu MainContextMenu;
        private System.Windows.Forms.MenuItem MainContextMenuItemCopyFile;
        private System.Windows.Forms.MenuItem MainContextMenuItemStartAgent;
        private System.Windows.Forms.MenuItem MainContextMenuItemPingNetwork;
        private System.Windows.Forms.StatusBarPanel imageStatusBarPanel;
        private System.Windows.Forms.StatusBarPanel messageStatusBarPanel;
        private string helpFileDir;
        private System.Windows.Forms.Form helpAboutForm;
        private System.Windows.Forms.TreeView taskReportTree;
        //This is the combo box for selecting the transport protocol to be used during file copy and software install.
        //
        /// <summary>
        /// The protocolBox list order is TCP/IP, P2P-CHAIN, MULTICAST, PGM MULTICAST. The box is a
        /// DropDownList, so only these entries can be chosen.
        /// </summary>
        private System.Windows.Forms.ComboBox protocolBox;
        private System.Windows.Forms.Label protocolLabel;
        private System.Windows.Forms.ComboBox installFileTypeBox;
        private System.Windows.Forms.Label installFileTypeLabel;
        private System.Windows.Forms.Label taskTypeLabel;
        private System.Windows.Forms.Label taskStatus;
        private System.Windows.Forms.Label taskProtocol;
        private System.Windows.Forms.Label taskTotal;
        private System.Windows.Forms.Label taskSuccessCount;
        private System.Windows.Forms.Label taskFailureCount;
        private System.Windows.Forms.ProgressBar taskProgressBar;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.GroupBox reportGroupBox;
        private System.Windows.Forms.TreeNode selectedTaskNode;
        public bool IsServerRunning
        {
            get { return _serverRunning; }
        }

        private bool _serverRunning = false;

        private int xfactor;
        private int yfactor;   

        public QuabeRel()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //for Agent ip:port to be searched by WMI.
            com.cyvilix.common.WMI.setIDFunction(this);

            com.cyvilix.common.GUILog.GUILogImpl = this;

            if(!com.cyvilix.admin.common.XmlAdminConfig.DisablePing)
                PingMonitor.ping();
            logText("Starting ping server...");
            this.OnAdminStart(null, null);

            if (com.cyvilix.admin.common.XmlAdminConfig.Hosts != null)
            {
                for (int i = 0; i < com.cyvilix.admin.common.XmlAdminConfig.Hosts.Length; i++)
                    this.AllAgentListBoxAdd(com.cyvilix.admin.common.XmlAdminConfig.Hosts[i].ip, true);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public static QuabeRel Instance
        {
            get
            {
                lock (_instanceLock)
                {

                    if (_instance == null)
                        _instance = new QuabeRel();

                    return _instance;
                }
            }
        }

        public static bool IsActive
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                        return false;

                    return true;
                }
            }
        }
    }
}
