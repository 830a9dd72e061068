/*
 * Builds the main admin window's menus, toolbar, docked panels, agent tabs, command box and task
 * report controls, and wires their events to the form's handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.cyvilix.admin.commongui
{
    public partial class QuabeRel:System.Windows.Forms.Form, com.cyvilix.common.WMIGetID,com.cyvilix.common.GUILogInterface
    {
        ///
        /// Main Menu and Related
        ///
        private int currentPosition = 1;  //this is to remember the focus on the primary window. This is used in position the label, input box and button for the secondary window to show.
        ///
        /// Labels used in both group boxes
        ///
        private System.Windows.Forms.Label fourthLabelOnGroupBox;
        ///
        /// Text fields for both group boxes
        ///
        private System.Windows.Forms.TextBox fourthTextBoxOnGroupBox;
        ///
        /// Browse buttons and the associated OpenFile dialog.
        ///
        private System.Windows.Forms.Button fourthBrowseButton;
        
        private string styleSheetPath,schemaDirectory,tempFolderPath;

        #region "GUI Events"

        /// <summary>
        /// Resources load first because the icons and images come from them. Images are added in
        /// the order of the toolbar ImageIndex values 0 to 6. The form starts showing only the info
        /// box.
        /// </summary>
        private void InitializeComponent()
        {
            resources = new System.Resources.ResourceManager(typeof(QuabeRel));
            currentPosition = 1;
            ///
            /// Menu Items
            ///
            quabeRelMainMenu = new MainMenu();
            /////////////////
            // File
            /////////////////
            this.FileMenu = new System.Windows.Forms.MenuItem();
            this.ExitMenu = new System.Windows.Forms.MenuItem();
            // 
            // ServerAdminMenu
            // 
            this.ServerAdminMenu = new System.Windows.Forms.MenuItem();
            this.ViewMenu = new System.Windows.Forms.MenuItem();
            this.AdminPingNetworkMenu = new System.Windows.Forms.MenuItem();
            this.ConfigureMulticastMenuItem = new System.Windows.Forms.MenuItem();
            this.StartAgentMenu = new System.Windows.Forms.MenuItem();
            this.StopAgentMenu = new System.Windows.Forms.MenuItem();
            this.HostAddMenu = new System.Windows.Forms.MenuItem();
            this.HostDeleteMenu = new System.Windows.Forms.MenuItem();
            this.SpaceMenu = new System.Windows.Forms.MenuItem();
            this.StatusBarViewMenu = new System.Windows.Forms.MenuItem();
            this.ServerConsoleViewMenu = new System.Windows.Forms.MenuItem();
            this.AgentPanelViewMenu = new System.Windows.Forms.MenuItem();
            this.HideOnMinimizedViewMenu = new System.Windows.Forms.MenuItem();
            this.WMIFunctionsMenu = new System.Windows.Forms.MenuItem();
            this.AgentFunctionsMenu = new System.Windows.Forms.MenuItem();
            this.RemoteCopyMenu = new System.Windows.Forms.MenuItem();
            this.RemoteControlMenu = new System.Windows.Forms.MenuItem();
            this.RemoteQueryExecuteMenu = new System.Windows.Forms.MenuItem();
            this.DiskQueryItem = new System.Windows.Forms.MenuItem();
            this.QueryServiceItem = new System.Windows.Forms.MenuItem();
            this.QueryInstalledSoftwareItem = new System.Windows.Forms.MenuItem();
            this.QueryInstalledHotFixesItem = new System.Windows.Forms.MenuItem();

            this.QueryProcessItem = new System.Windows.Forms.MenuItem();
            this.RemoteControlServiceItem = new System.Windows.Forms.MenuItem();
            this.RemoteControlProcessItem = new System.Windows.Forms.MenuItem();
            this.ClientAdminMenu = new System.Windows.Forms.MenuItem();
            this.InstallSoftwareWMIMenuItem = new System.Windows.Forms.MenuItem();
            this.PingConfigMenuItem = new System.Windows.Forms.MenuItem();
            this.ClearTaskReportMenuItem = new System.Windows.Forms.MenuItem();
            this.TcpPingMenuItem = new System.Windows.Forms.MenuItem();
            this.AutoDiscoverHostItem = new System.Windows.Forms.MenuItem();
            this.ClearSubnetsMenuItem = new System.Windows.Forms.MenuItem();
            this.UnInstallSoftwareWMIMenuItem = new System.Windows.Forms.MenuItem();
            this.InstallSoftwareCyvilixMenuItem = new System.Windows.Forms.MenuItem();
            this.UnInstallSoftwareCyvilixMenuItem = new System.Windows.Forms.MenuItem();
            this.ListFilesCyvilixMenuItem = new System.Windows.Forms.MenuItem();
            
            this.InstallAgentWMIMenuItem = new System.Windows.Forms.MenuItem();

            this.UnInstallAgentManualMenuItem = new System.Windows.Forms.MenuItem();
            this.UnInstallAgentWMIMenuItem = new System.Windows.Forms.MenuItem();
            this.InstallAgentManualMenuItem = new System.Windows.Forms.MenuItem();
            this.MonitorMenu = new System.Windows.Forms.MenuItem();
            this.MonitorTaskMenu = new System.Windows.Forms.MenuItem();
            this.MonitorLogMenu = new System.Windows.Forms.MenuItem();

            this.HelpMenu = new System.Windows.Forms.MenuItem();
            this.HelpTopicsMenu = new System.Windows.Forms.MenuItem();
            this.HelpAboutMenu = new System.Windows.Forms.MenuItem();

            //Create Tool Bar Items
            uploadFileCopyButton = new ToolBarButton();
            monitorButton = new ToolBarButton();
            separatorButton = new ToolBarButton();
            agentStartButton = new ToolBarButton();
            homeButton = new ToolBarButton();
            agentStopButton = new ToolBarButton();
            pingNetworkButton = new ToolBarButton();
            softwareInstallByAgentButton = new ToolBarButton();
            softwareInstallByWMIButton = new ToolBarButton();

            //  Create Tool Bar
            toolBar = new ToolBar();
            // Create the ImageList
            imageList = new ImageList();

            this.protocolLabel = new System.Windows.Forms.Label();
            this.protocolBox = new System.Windows.Forms.ComboBox();
            this.installFileTypeBox = new System.Windows.Forms.ComboBox();
            this.installFileTypeLabel = new System.Windows.Forms.Label();

            //
            // Panels and floating bars
            //
            this.MainPanel = new System.Windows.Forms.Panel();
            this.AgentPanel = new System.Windows.Forms.Panel();
            this.AgentFloatingPanel = new System.Windows.Forms.Panel();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.RightPanel = new System.Windows.Forms.Panel();
            this.LogPanel = new System.Windows.Forms.Panel();
            LogFloatingPanel = new System.Windows.Forms.Panel();
            this.AgentFloatingBar = new System.Windows.Forms.Button();
            this.AgentCollapseButton = new System.Windows.Forms.Button();
            this.LogFloatingBar = new System.Windows.Forms.Button();
            this.LogCollapseButton = new System.Windows.Forms.Button();

            //
            // Agent View
            //
            this.AgentViewTabControl = new System.Windows.Forms.TabControl();
            this.ActiveAgentTab = new System.Windows.Forms.TabPage();
            this.AllAgentTab = new System.Windows.Forms.TabPage();
            this.OfflineAgentTab = new System.Windows.Forms.TabPage();

            this.ViewReportLink = new System.Windows.Forms.LinkLabel();
            this.firstLinkOnInfoGroupBox = new System.Windows.Forms.LinkLabel();

            // 
            // All Agent List Context Menu
            //
            this.AllAgentListBoxContextMenu = new System.Windows.Forms.ContextMenu();
            this.AllAgentListBoxContextMenu.Popup+=new System.EventHandler(this.AllAgentListBoxContextMenuPopupEventHandler);
            this.AllAgentListBoxContextMenuItemAddHost = new MenuItem("&Add Host");
            this.AllAgentListBoxContextMenuItemAddHost.Click+=new System.EventHandler(this.OnAllAgentListBoxContextAdd);
            this.AllAgentListBoxContextMenuItemDeleteHost = new MenuItem("&Delete Host(s)");
            this.AllAgentListBoxContextMenuItemDeleteHost.Click+=new System.EventHandler(this.OnAllAgentListBoxContextDelete);

            //
            // Main Context Menu
            //
            this.MainContextMenu = new System.Windows.Forms.ContextMenu();
            this.MainContextMenu.Popup+=new System.EventHandler(this.MainContextMenuPopupEventHandler);
            this.MainContextMenuItemCopyFile = new MenuItem("Copy File");
            this.MainContextMenuItemCopyFile.Click+=new System.EventHandler(this.OnRemoteCopyExecute);
            this.MainContextMenuItemStartAgent = new MenuItem("Start Agent");
            this.MainContextMenuItemStartAgent.Click+=new System.EventHandler(this.OnAgentManage);
            this.MainContextMenuItemPingNetwork = new MenuItem("Ping Network");
            this.MainContextMenuItemPingNetwork.Click+=new System.EventHandler(this.OnAdminPingNetwork);

            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.localFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.remoteFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.hsplitter = new System.Windows.Forms.Splitter();
            this.vsplitter = new System.Windows.Forms.Splitter();
            this.StatusPanel = new System.Windows.Forms.Panel();
            this.LogTextBox = new System.Windows.Forms.RichTextBox();
            this.LogTextBox.HideSelection=true;
            this.OutputLabel = new System.Windows.Forms.Label();
            this.AgentPanelOutputLabel = new System.Windows.Forms.Label();
            this.StatusPictureLabel = new System.Windows.Forms.Label();
            this.StatusMessageLabel = new System.Windows.Forms.Label();
            this.ServerNameTextBox = new System.Windows.Forms.TextBox();
            this.ServerIPTextBox = new System.Windows.Forms.TextBox();
            this.ServerNameLabel = new System.Windows.Forms.Label();
            this.ServerIPLabel = new System.Windows.Forms.Label();

            this.selectionGroupBox = new System.Windows.Forms.GroupBox();
            this.firstLabelOnSelectionGroupBox = new System.Windows.Forms.Label();
            this.firstRadioButtonOnSelectionGroupBox=  new System.Windows.Forms.RadioButton();
            this.secondRadioButtonOnSelectionGroupBox=  new System.Windows.Forms.RadioButton();
            this.firstLabelOnGroupBox = new System.Windows.Forms.Label();
            this.firstLabelOnInfoGroupBox = new System.Windows.Forms.Label();
            this.secondLabelOnInfoGroupBox = new System.Windows.Forms.Label();            
            this.thirdLabelOnInfoGroupBox = new System.Windows.Forms.Label();
            this.inputGroupBox = new System.Windows.Forms.GroupBox();
            this.infoGroupBox = new System.Windows.Forms.GroupBox();
            this.secondLabelOnGroupBox = new System.Windows.Forms.Label();
            this.secondTextBoxOnGroupBox = new System.Windows.Forms.TextBox();
            this.thirdLabelOnGroupBox = new System.Windows.Forms.Label();
            this.thirdTextBoxOnGroupBox = new System.Windows.Forms.TextBox();
            this.firstTextBoxOnGroupBox = new System.Windows.Forms.TextBox();

            // 
            // Browse Action Buttons
            // 
            this.firstBrowseButton = new System.Windows.Forms.Button();
            this.secondBrowseButton = new System.Windows.Forms.Button();
            this.thirdBrowseButton = new System.Windows.Forms.Button();
            this.submitButtonOnGroupBox = new System.Windows.Forms.Button();
            this.clearButtonOnGroupBox = new System.Windows.Forms.Button();
            this.firstRadioButtonOnGroupBox = new System.Windows.Forms.RadioButton();
            this.secondRadioButtonOnGroupBox = new System.Windows.Forms.RadioButton();

            this.statusBar = new System.Windows.Forms.StatusBar();
            this.imageStatusBarPanel = new System.Windows.Forms.StatusBarPanel();
            this.messageStatusBarPanel = new System.Windows.Forms.StatusBarPanel();

            // 
            // selectionGroupBox
            // 
            this.firstRadioButtonOnSelectionGroupBox.Name="firstRadioButtonOnSelectionGroupBox";
      		this.firstRadioButtonOnSelectionGroupBox.Text="all active";
      		this.firstRadioButtonOnSelectionGroupBox.CheckedChanged+=new EventHandler(this.SelectionBoxRadioButtonCheckedChanged);
     		this.firstRadioButtonOnSelectionGroupBox.Size=new System.Drawing.Size(100,15);
      		this.firstRadioButtonOnSelectionGroupBox.Location=new System.Drawing.Point(30,20);
      		this.firstRadioButtonOnSelectionGroupBox.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			this.secondRadioButtonOnSelectionGroupBox.Name="secondRadioButtonOnSelectionGroupBox";
      		this.secondRadioButtonOnSelectionGroupBox.Text="selected**";
      		this.secondRadioButtonOnSelectionGroupBox.CheckedChanged+=new EventHandler(this.SelectionBoxRadioButtonCheckedChanged);
			this.secondRadioButtonOnSelectionGroupBox.Select();
      		this.secondRadioButtonOnSelectionGroupBox.Size=new System.Drawing.Size(100,15);
      		this.secondRadioButtonOnSelectionGroupBox.Location=new System.Drawing.Point(150,20);
			this.secondRadioButtonOnSelectionGroupBox.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
      		this.firstLabelOnSelectionGroupBox.Name="firstLabelOnSelectionGroupBox";
      		this.firstLabelOnSelectionGroupBox.Text="** selection from \"Active\" tab.";
      		firstLabelOnSelectionGroupBox.Font=new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      		this.firstLabelOnSelectionGroupBox.Size=new System.Drawing.Size(200,10);
      		this.firstLabelOnSelectionGroupBox.Location=new System.Drawing.Point(30,40);
      		this.firstLabelOnSelectionGroupBox.TextAlign=System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Radio buttons on the input group box
            // 
            this.firstRadioButtonOnGroupBox.Name="firstRadioButtonOnGroupBox";
      		this.firstRadioButtonOnGroupBox.Text="1st radio button";
      		this.firstRadioButtonOnGroupBox.CheckedChanged+=new EventHandler(this.GroupBoxRadioButtonCheckedChanged);
      		this.firstRadioButtonOnGroupBox.Location=new System.Drawing.Point(32,15);
      		this.firstRadioButtonOnGroupBox.Size=new System.Drawing.Size(75,20);
      		this.secondRadioButtonOnGroupBox.Name="secondRadioButtonOnGroupBox";
      		this.secondRadioButtonOnGroupBox.Text="2nd radio button";
      		this.secondRadioButtonOnGroupBox.CheckedChanged+=new EventHandler(this.GroupBoxRadioButtonCheckedChanged);
            this.secondRadioButtonOnGroupBox.Location=new System.Drawing.Point(110,15);
            this.secondRadioButtonOnGroupBox.Size=new System.Drawing.Size(110,20);
            this.protocolLabel.Name="protocolLabel";
            this.protocolLabel.Text="Transfer Mode";
            this.protocolLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight ;
            this.protocolLabel.Location=new System.Drawing.Point(220, 13);
            this.protocolBox.BackColor = System.Drawing.Color.LightSteelBlue;
            this.protocolBox.DropDownStyle=ComboBoxStyle.DropDownList;
            this.protocolBox.DropDownWidth=50;
            this.protocolBox.Items.AddRange(new object[] {"TCP/IP","P2P-CHAIN","MULTICAST","PGM MULTICAST"});
            this.protocolBox.MaxDropDownItems=4;
            this.protocolBox.Name="protocolBox";
            this.protocolBox.Size=new System.Drawing.Size(110,20);
            this.protocolBox.TabIndex=2;
            this.protocolBox.Text="Transport Protocol";
 			this.protocolBox.Location=new System.Drawing.Point(330, 15);
            this.installFileTypeLabel.Name="installFileType";
            this.installFileTypeLabel.Text="File Type";
            this.installFileTypeLabel.Location=new System.Drawing.Point(220, 40);
            this.installFileTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight ;
            this.installFileTypeBox.BackColor = System.Drawing.Color.LightSteelBlue;
            this.installFileTypeBox.DropDownStyle=ComboBoxStyle.DropDownList;
            this.installFileTypeBox.DropDownWidth=50;
            this.installFileTypeBox.Items.AddRange(new object[] {"EXECUTABLE","MSI PACKAGE"});
            this.installFileTypeBox.MaxDropDownItems=2;
            this.installFileTypeBox.Name="installFileTypeBox";
            this.installFileTypeBox.Size=new System.Drawing.Size(100,20);
            this.installFileTypeBox.TabIndex=1;
            this.installFileTypeBox.Location=new System.Drawing.Point(330, 40);
            this.installFileTypeBox.Text="Install File Type";
            this.selectionGroupBox.Location = new System.Drawing.Point(20, 160);
            this.selectionGroupBox.Controls.Add(this.firstLabelOnSelectionGroupBox);
            this.selectionGroupBox.Controls.Add(this.firstRadioButtonOnSelectionGroupBox);
            this.selectionGroupBox.Controls.Add(this.secondRadioButtonOnSelectionGroupBox);
            this.selectionGroupBox.Name = "inputGroupBox";
            this.selectionGroupBox.TabStop = false;
            this.selectionGroupBox.Text = "receivers";
            this.selectionGroupBox.ContextMenu = MainContextMenu;
            this.selectionGroupBox.Size = new System.Drawing.Size(275, 60);
            this.selectionGroupBox.FlatStyle = FlatStyle.Popup;
            // 
            // firstLabelOnGroupBox
            // 
            this.firstLabelOnGroupBox.Name="firstLabelOnGroupBox";
            this.firstLabelOnGroupBox.Location = new System.Drawing.Point(10, 70);
            this.firstLabelOnGroupBox.Size=new System.Drawing.Size(120,20);
            this.firstLabelOnGroupBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight ;
            // 
            // infoGroupBox
            // 
            this.firstLabelOnInfoGroupBox.Name="firstLabelOnInfoGroupBox";
            this.firstLabelOnInfoGroupBox.Location =new System.Drawing.Point(10, 20);
            this.firstLabelOnInfoGroupBox.Size=new System.Drawing.Size(420,80);
            this.firstLabelOnInfoGroupBox.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.firstLabelOnInfoGroupBox.Text="Thank you for choosing cyviLix Technologies XConsole.  You can bulk copy files and install software in minutes as opposed to hours on hundreds of machines!!\n\nFollow the getting started link below for quick instructions.  Detailed instructions can be found by clicking on Help\n";
            this.secondLabelOnInfoGroupBox.Name="secondLabelOnInfoGroupBox";
            this.secondLabelOnInfoGroupBox.Location =new System.Drawing.Point(10, 180);
            this.secondLabelOnInfoGroupBox.Size=new System.Drawing.Size(420,20);
            this.secondLabelOnInfoGroupBox.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.secondLabelOnInfoGroupBox.Text="For support please email us at support@vendor.example";
            this.thirdLabelOnInfoGroupBox.Name="firstLabelOnInfoGroupBox";
            this.thirdLabelOnInfoGroupBox.Location =new System.Drawing.Point(10, 20);
            this.thirdLabelOnInfoGroupBox.Size=new System.Drawing.Size(420,200);
            this.thirdLabelOnInfoGroupBox.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.thirdLabelOnInfoGroupBox.Text="";
            //
            //GettingStarted URL
            //
            this.firstLinkOnInfoGroupBox.LinkColor=System.Drawing.Color.Blue;
            this.firstLinkOnInfoGroupBox.ActiveLinkColor=System.Drawing.Color.Red;
            this.firstLinkOnInfoGroupBox.Location = new System.Drawing.Point(10,120);
			this.firstLinkOnInfoGroupBox.Name = "firstLinkOnInfoGroupBox";
			this.firstLinkOnInfoGroupBox.Size = new System.Drawing.Size(420, 23);
			this.firstLinkOnInfoGroupBox.TabIndex = 0;
			this.firstLinkOnInfoGroupBox.TabStop = true;
			this.firstLinkOnInfoGroupBox.Text = "Getting Started";
			this.firstLinkOnInfoGroupBox.TextAlign=System.Drawing.ContentAlignment.TopCenter;
			this.firstLinkOnInfoGroupBox.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.firstLinkOnInfoGroupBoxLinkClicked);
			
			//
			// Second Label on singed group box
			//
			this.secondLabelOnGroupBox.Name="secondLabelOnGroupBox";
            this.secondLabelOnGroupBox.Location=new System.Drawing.Point(10, 100);
            this.secondLabelOnGroupBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight ;
			this.secondLabelOnGroupBox.Size=new System.Drawing.Size(120,20);
			// third label on signed group box
			//
			this.thirdLabelOnGroupBox.Name="thirdLabelOnGroupBox";
			this.thirdLabelOnGroupBox.Location=new System.Drawing.Point(10, 130);
			this.thirdLabelOnGroupBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight ;
			this.thirdLabelOnGroupBox.Size=new System.Drawing.Size(120,20);
            // 
            // firstTextBoxOnGroupBox
            //
            this.firstTextBoxOnGroupBox.Name="firstTextBoxOnGroupBox";
            this.firstTextBoxOnGroupBox.Size=new System.Drawing.Size(150,20);
            this.firstTextBoxOnGroupBox.Location=new System.Drawing.Point(140,70);
			this.firstTextBoxOnGroupBox.TabIndex=100;
			// 
            // secondTextBoxOnGroupBox
            //
			this.secondTextBoxOnGroupBox.Name="secondTextBoxOnGroupBox";
            this.secondTextBoxOnGroupBox.Size=new System.Drawing.Size(150,20);
            this.secondTextBoxOnGroupBox.Location=new System.Drawing.Point(140,100);
			this.secondTextBoxOnGroupBox.TabIndex=101;
			//
            // thirdTextBoxOnGroupBox
            //
			this.thirdTextBoxOnGroupBox.Name="thirdTextBoxOnGroupBox";
            this.thirdTextBoxOnGroupBox.Size=new System.Drawing.Size(150,20);
            this.thirdTextBoxOnGroupBox.Location=new System.Drawing.Point(140,130);
			this.thirdTextBoxOnGroupBox.TabIndex=102;

            // 
            // Browse Action Buttons
            // 
            this.firstBrowseButton.Name="firstBrowseButton";
            this.firstBrowseButton.Location=new System.Drawing.Point(300,67);
            this.firstBrowseButton.Text="browse";
            this.firstBrowseButton.Size=new System.Drawing.Size(50,20);
            this.firstBrowseButton.Click+=new System.EventHandler(this.OnLocalDirBrowseDialogOpenClick);
            this.firstBrowseButton.DoubleClick+=new System.EventHandler(this.OnLocalDirBrowseDialogOpenClick);

                this.secondBrowseButton.Name="secondBrowseButton";
            this.secondBrowseButton.Location=new System.Drawing.Point(300,97);
            this.secondBrowseButton.Text="browse";
            this.secondBrowseButton.Size=new System.Drawing.Size(50,20);

            this.secondBrowseButton.Click+=new System.EventHandler(this.OnRemoteDirBrowseDialogOpenClick);
            this.secondBrowseButton.DoubleClick+=new System.EventHandler(this.OnRemoteDirBrowseDialogOpenClick);

                this.thirdBrowseButton.Name="thirdBrowseButton";
            this.thirdBrowseButton.Location=new System.Drawing.Point(300,127);
            this.thirdBrowseButton.Text="browse";
            this.thirdBrowseButton.Size=new System.Drawing.Size(50,20);
            this.thirdBrowseButton.Click+=new System.EventHandler(this.OnCsvBrowseDialogOpenClick);
            this.thirdBrowseButton.DoubleClick+=new System.EventHandler(this.OnCsvBrowseDialogOpenClick);
            
            //
            // Clear and Submit Buttons
            //
            // 
            this.clearButtonOnGroupBox.Name="clearButtonOnGroupBox";
            this.clearButtonOnGroupBox.Location=new System.Drawing.Point(300,225);
            this.clearButtonOnGroupBox.Text="Clear";
            this.clearButtonOnGroupBox.Size=new System.Drawing.Size(50,20);
            this.clearButtonOnGroupBox.Click+=new System.EventHandler(this.groupBoxCancelClick);
            // 
            // submitButtonOnGroupBox
            //
            this.submitButtonOnGroupBox.Name="submitButtonOnGroupBox";
            this.submitButtonOnGroupBox.Location=new System.Drawing.Point(100,225);
            this.submitButtonOnGroupBox.Text="Submit";
            this.submitButtonOnGroupBox.Size=new System.Drawing.Size(50,20);
            this.submitButtonOnGroupBox.Click+=new System.EventHandler(this.groupBoxSubmitClick);
            this.submitButtonOnGroupBox.DoubleClick+=new System.EventHandler(this.groupBoxSubmitClick);
            //
            // Last entry and hit return trigger the button click
            // its a user interface feature.
            // Set the KeyUp event handler to all the inputGroupBox Buttons TextBoxes etc
            //
            this.submitButtonOnGroupBox.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.inputGroupBoxKeyPress);
            this.firstTextBoxOnGroupBox.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.inputGroupBoxKeyPress);
            this.secondTextBoxOnGroupBox.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.inputGroupBoxKeyPress);
            this.thirdTextBoxOnGroupBox.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.inputGroupBoxKeyPress);

            // 
            // All Input Controls are placed in the InputGroupBox
            // 
            this.inputGroupBox.Location = new System.Drawing.Point(20, 15);
            this.inputGroupBox.Name = "inputGroupBox";
            this.inputGroupBox.Size = new System.Drawing.Size(450, 250);
            this.inputGroupBox.TabIndex = 2;
            this.inputGroupBox.TabStop = false;
            this.inputGroupBox.Text = "cyviLix command box";
            this.infoGroupBox.Location = new System.Drawing.Point(20, 15);
            this.infoGroupBox.Name = "infoGroupBox";
            this.infoGroupBox.Size = new System.Drawing.Size(450, 250);
            this.infoGroupBox.TabIndex = 2;
            this.infoGroupBox.TabStop = false;
            this.infoGroupBox.Text = "cyviLix Technologies";
            this.infoGroupBox.Controls.Add(this.firstLabelOnInfoGroupBox);
            this.infoGroupBox.Controls.Add(this.secondLabelOnInfoGroupBox);
            this.infoGroupBox.Controls.Add(this.thirdLabelOnInfoGroupBox);
            this.infoGroupBox.Controls.Add(this.firstLinkOnInfoGroupBox);
            this.inputGroupBox.Controls.Add(this.firstBrowseButton);
            this.inputGroupBox.Controls.Add(this.secondBrowseButton);
            this.inputGroupBox.Controls.Add(this.thirdBrowseButton);
            this.inputGroupBox.Controls.Add(this.submitButtonOnGroupBox);
            this.inputGroupBox.Controls.Add(this.clearButtonOnGroupBox);
            this.inputGroupBox.Controls.Add(this.secondTextBoxOnGroupBox);
            this.inputGroupBox.Controls.Add(this.secondLabelOnGroupBox);
            this.inputGroupBox.Controls.Add(this.thirdTextBoxOnGroupBox);
            this.inputGroupBox.Controls.Add(this.thirdLabelOnGroupBox);
            this.inputGroupBox.Controls.Add(this.firstLabelOnGroupBox);
            this.inputGroupBox.Controls.Add(this.firstTextBoxOnGroupBox);
            this.inputGroupBox.Controls.Add(this.firstRadioButtonOnGroupBox);
            this.inputGroupBox.Controls.Add(this.secondRadioButtonOnGroupBox);
            this.inputGroupBox.Controls.Add(this.selectionGroupBox);
            this.inputGroupBox.Controls.Add(this.protocolBox);
            this.inputGroupBox.Controls.Add(this.protocolLabel);
            this.inputGroupBox.Controls.Add(this.installFileTypeBox);
            this.inputGroupBox.Controls.Add(this.installFileTypeLabel);

            this.inputGroupBox.Location = new System.Drawing.Point(20, 15);
            this.inputGroupBox.Name = "inputGroupBox";
            this.inputGroupBox.Size = new System.Drawing.Size(450, 250);
            this.inputGroupBox.TabIndex = 2;
            this.inputGroupBox.TabStop = false;
            this.inputGroupBox.Text = "cyviLix command box";
            this.inputGroupBox.ContextMenu = MainContextMenu;

            //
            // task report controls
            //
            taskReportTree = new System.Windows.Forms.TreeView();
            this.reportGroupBox = new System.Windows.Forms.GroupBox();
            taskProtocol = new System.Windows.Forms.Label();
            taskTotal = new System.Windows.Forms.Label();
            taskTypeLabel = new System.Windows.Forms.Label();
            taskFailureCount = new System.Windows.Forms.Label();
            taskSuccessCount = new System.Windows.Forms.Label();
            taskStatus = new System.Windows.Forms.Label();
            taskProgressBar = new System.Windows.Forms.ProgressBar();
            this.reportGroupBox.SuspendLayout();
            this.inputGroupBox.SuspendLayout();
            this.AgentViewTabControl.SuspendLayout();
            this.SuspendLayout();

            //
            // ReportGroupBox
            //
           this.reportGroupBox.Anchor = AnchorStyles.Right;
           this.reportGroupBox.BackColor = System.Drawing.Color.LightSteelBlue;
           this.reportGroupBox.FlatStyle = FlatStyle.Standard;
           this.reportGroupBox.Controls.AddRange(new Control[] {this.taskProgressBar,
                                                                 this.taskFailureCount,
                                                                 this.taskSuccessCount,
                                                                 this.taskTotal,
                                                                 this.taskProtocol,
                                                                 this.taskStatus,
                                                                 this.taskTypeLabel,
            												     this.ViewReportLink});
            this.reportGroupBox.Location = new System.Drawing.Point(40, -70);
            this.reportGroupBox.Name = "reportGroupBox";
            this.reportGroupBox.Size=new System.Drawing.Size(148,240);
            this.reportGroupBox.TabIndex=1;
            this.reportGroupBox.TabStop = false;
            this.reportGroupBox.Text="task report";
            //
            // View Report link
            //
            this.ViewReportLink.BackColor=System.Drawing.Color.LightSteelBlue;
            this.ViewReportLink.LinkColor=System.Drawing.Color.Black;
            this.ViewReportLink.ActiveLinkColor=System.Drawing.Color.Red;
            this.ViewReportLink.Location = new System.Drawing.Point(44, 200);
			this.ViewReportLink.Name = "ViewReportLink";
			this.ViewReportLink.Size = new System.Drawing.Size(80, 23);
			this.ViewReportLink.TabIndex = 0;
			this.ViewReportLink.TabStop = true;
			this.ViewReportLink.Text = "View Report";
			this.ViewReportLink.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
			this.ViewReportLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ViewReportLinkClicked);
           taskProtocol.ImageAlign=System.Drawing.ContentAlignment.MiddleLeft;
			taskProtocol.Location=new System.Drawing.Point(16,75);
			taskProtocol.Name="taskProtocol";
			taskProtocol.Size=new System.Drawing.Size(120,16);
			taskProtocol.TabIndex=2;
			taskProtocol.Text="Protocol";
			taskProtocol.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
           taskTotal.ImageAlign=System.Drawing.ContentAlignment.MiddleLeft;
			taskTotal.Location=new System.Drawing.Point(16,90);
			taskTotal.Name="taskTotal";
			taskTotal.Size=new System.Drawing.Size(120,16);
			taskTotal.TabIndex=3;
			taskTotal.Text="Total   : 100";
			taskTotal.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			taskTypeLabel.Anchor=AnchorStyles.None;
			taskTypeLabel.ImageAlign=System.Drawing.ContentAlignment.MiddleLeft;
			taskTypeLabel.Location=new System.Drawing.Point(16,14);
			taskTypeLabel.Name="taskTypeLabel";
			taskTypeLabel.Size=new System.Drawing.Size(120,40);
			taskTypeLabel.TabIndex=0;
			taskTypeLabel.Text="Type";
			taskTypeLabel.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			
            taskProgressBar.Location=new System.Drawing.Point(8,180);
			taskProgressBar.Maximum=10;
			taskProgressBar.Name="progressBar1";
			taskProgressBar.Size=new System.Drawing.Size(130,10);
			taskProgressBar.Step=1;
			taskProgressBar.TabIndex=0;
			taskFailureCount.Location=new System.Drawing.Point(16,120);
			taskFailureCount.Name="taskFailureCount";
			taskFailureCount.Size=new System.Drawing.Size(120,16);
			taskFailureCount.TabIndex=5;
			taskFailureCount.Text="Failed   : 20";
			taskFailureCount.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
            taskSuccessCount.Location=new System.Drawing.Point(16,105);
			taskSuccessCount.Name="taskSuccessCount";
			taskSuccessCount.Size=new System.Drawing.Size(120,16);
			taskSuccessCount.TabIndex=4;
			taskSuccessCount.Text="Succes : 80";
			taskSuccessCount.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
		    taskStatus.Anchor=AnchorStyles.None;
            taskStatus.FlatStyle=FlatStyle.Flat;
            taskStatus.ImageAlign=System.Drawing.ContentAlignment.MiddleLeft;
			taskStatus.Location=new System.Drawing.Point(16,60);
			taskStatus.Name="taskStatus";
			taskStatus.Size=new System.Drawing.Size(120,16);
			taskStatus.TabIndex=1;
			taskStatus.Text="Status";
			taskStatus.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;

            /////////////////////////////////////////////
            //FILE
            /////////////////////////////////////////////
            this.quabeRelMainMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {  this.FileMenu,
                                                       this.ServerAdminMenu,
                                                       this.ClientAdminMenu, 
                                                       this.ViewMenu,
                                                       this.WMIFunctionsMenu,
                                                       this.AgentFunctionsMenu, 
                                                       this.MonitorMenu,
                                                       this.HelpMenu});
            // 
            // FileMenu
            // 
            this.FileMenu.Index = 0;
            this.FileMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {this.ExitMenu});
            this.FileMenu.Text = "File";
            // 
            // ExitMenu
            // 
            this.ExitMenu.Index = 0;
            this.ExitMenu.Text = "Exit";
            this.ExitMenu.Click += new System.EventHandler(this.OnExit);


            /////////////////////////////////////////////
            // ServerAdminMenu
            /////////////////////////////////////////////
            this.ServerAdminMenu.Index = 1;
            this.ServerAdminMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {this.AdminPingNetworkMenu,
                                                     this.HostAddMenu,
                                                     this.HostDeleteMenu,
                                                     this.PingConfigMenuItem,
                                                     this.ClearTaskReportMenuItem,
                                                     this.ClearSubnetsMenuItem,
                                                     this.TcpPingMenuItem,
                                                     this.ConfigureMulticastMenuItem,
                                                     this.AutoDiscoverHostItem});
            this.ServerAdminMenu.Text = "Server-Admin";
            // 
            // AdminPingNetworkMenu
            // 
            this.AdminPingNetworkMenu.Index = 0;
            this.AdminPingNetworkMenu.Text = "Ping Network";
            this.AdminPingNetworkMenu.Click += new System.EventHandler(this.OnAdminPingNetwork);


            // 
            // StartAgentMenu
            // 
            this.StartAgentMenu.Index = 4;
            this.StartAgentMenu.Text = "Start Remote Agent";
            this.StartAgentMenu.Click +=new System.EventHandler(this.OnAgentManage);
          
            // 
            // StopAgentMenu
            // 
            this.StopAgentMenu.Index = 5;
            this.StopAgentMenu.Text = "Stop Remote Agent";
            this.StopAgentMenu.Click += new System.EventHandler(this.OnAgentManage);

            this.HostAddMenu.Index = 1;
            this.HostAddMenu.Text = "Add Host";
            this.HostAddMenu.Click += new System.EventHandler(this.OnAllAgentListBoxContextAdd);
            this.HostDeleteMenu.Index = 2;
            this.HostDeleteMenu.Text = "Delete Host(s)";
            this.HostDeleteMenu.Click += new System.EventHandler(this.OnAllAgentListBoxContextDelete);

            this.PingConfigMenuItem.Index = 3;
            this.PingConfigMenuItem.Text = "Add Subnet to Ping List";
            this.PingConfigMenuItem.Click += new System.EventHandler(this.OnPingConfig);
            this.ClearSubnetsMenuItem.Index = 4;
            this.ClearSubnetsMenuItem.Text="Clear All Subnets";
            this.ClearSubnetsMenuItem.Click +=new System.EventHandler(this.OnClearSubnets);
            this.ClearTaskReportMenuItem.Index = 5;
            this.ClearTaskReportMenuItem.Text = "Clear All Task Reports";
            this.ClearTaskReportMenuItem.Click +=new System.EventHandler(this.OnClearTaskReport);

            /////////////////////////////////////////////
            // Configure MulticastMenu
            /////////////////////////////////////////////
            this.ConfigureMulticastMenuItem.Index = 6;
            this.ConfigureMulticastMenuItem.Text = "Configure Transports";
            this.ConfigureMulticastMenuItem.Click +=new System.EventHandler(this.OnMulticastConfig);
            this.TcpPingMenuItem.Index=7;
            this.TcpPingMenuItem.Text="Refresh Active List";
            this.TcpPingMenuItem.Click += new System.EventHandler(this.OnTcpPing);
            this.AutoDiscoverHostItem.Index=8;
            if(com.cyvilix.admin.common.XmlAdminConfig.DisablePing == true)
            	this.AutoDiscoverHostItem.Checked = false;
            else
                this.AutoDiscoverHostItem.Checked = true;
            this.AutoDiscoverHostItem.Text="Auto Discover Hosts";
			this.AutoDiscoverHostItem.Click +=new System.EventHandler(this.OnAutoDiscoverClicked);

            /////////////////////////////////////////////
            // ViewMenu
            /////////////////////////////////////////////
            this.ViewMenu.Index = 6;
            this.ViewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.StatusBarViewMenu,this.ServerConsoleViewMenu,this.AgentPanelViewMenu,this.HideOnMinimizedViewMenu});
            this.ViewMenu.Text = "View";

            this.StatusBarViewMenu.Index = 0;
            this.StatusBarViewMenu.Text = "Status Bar";
            this.StatusBarViewMenu.Checked = true;
            this.StatusBarViewMenu.Click +=new System.EventHandler(this.OnStatusBarViewMenuClick);

            this.ServerConsoleViewMenu.Index = 1;
            this.ServerConsoleViewMenu.Text = "Server Console";
            this.ServerConsoleViewMenu.Checked = true;
            this.ServerConsoleViewMenu.Click +=new System.EventHandler(this.OnServerConsoleViewMenuClick);

            this.AgentPanelViewMenu.Index = 2;
            this.AgentPanelViewMenu.Text = "Agent Panel";
            this.AgentPanelViewMenu.Checked = true;
            this.AgentPanelViewMenu.Click +=new System.EventHandler(this.OnAgentPanelViewMenuClick);

            this.HideOnMinimizedViewMenu.Index = 3;
            this.HideOnMinimizedViewMenu.Text = "Hide When Minimized";
            this.HideOnMinimizedViewMenu.Checked = com.cyvilix.admin.common.XmlAdminConfig.HideOnMinimized;
            this.HideOnMinimizedViewMenu.Click +=new System.EventHandler(this.OnHideOnMinimizedViewMenuClick);


            /////////////////////////////////////////////
            // WMI ACTIONS MENU
            /////////////////////////////////////////////

            this.WMIFunctionsMenu.Index = 3;
            this.WMIFunctionsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.RemoteQueryExecuteMenu,
                                                                                          this.RemoteControlServiceItem,                                                                                  this.RemoteControlProcessItem,
                                                                                          this.InstallSoftwareWMIMenuItem,
                                                                                          this.UnInstallSoftwareWMIMenuItem});
            this.WMIFunctionsMenu.Text = "WMI-Actions";
 
 
            /////////////////////////////////////////////
            // Agent Actions Menu
            /////////////////////////////////////////////
            this.AgentFunctionsMenu.Index = 4;
            this.AgentFunctionsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.RemoteCopyMenu,
                                                                                          this.InstallSoftwareCyvilixMenuItem,
                                                                                          this.UnInstallSoftwareCyvilixMenuItem,
                                                                                          this.ListFilesCyvilixMenuItem});
            this.AgentFunctionsMenu.Text = "Agent-Actions";
            this.RemoteCopyMenu.Index = 0;
            this.RemoteCopyMenu.Text = "Remote Copy";
            this.RemoteCopyMenu.Click += new System.EventHandler(this.OnRemoteCopyExecute);


            /////////////////////////////////////////////
            // WMI ACTIONS MENU / RemoteQueryExecuteMenu
            /////////////////////////////////////////////
            this.RemoteQueryExecuteMenu.Index = 0;
            this.RemoteQueryExecuteMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {this.DiskQueryItem,
                                                     this.QueryServiceItem, 
                                                     this.QueryInstalledSoftwareItem, 
                                                     this.QueryInstalledHotFixesItem, 
                                                     this.QueryProcessItem});

            this.RemoteQueryExecuteMenu.Text = "Remote Query";
            this.DiskQueryItem.Index = 0;
            this.DiskQueryItem.Text = "Disk Information";
            this.DiskQueryItem.Click +=new System.EventHandler(this.OnDiskQueryExecute);
            this.QueryServiceItem.Index = 1;
            this.QueryServiceItem.Text = "Windows Service";
            this.QueryServiceItem.Click +=new System.EventHandler(this.OnServiceQueryExecute);
            this.QueryInstalledSoftwareItem.Index = 2;
            this.QueryInstalledSoftwareItem.Text = "Installed Software";
            this.QueryInstalledSoftwareItem.Click +=new System.EventHandler(this.OnInstalledSoftwareQueryExecute);
            this.QueryInstalledHotFixesItem.Index=3;
            this.QueryInstalledHotFixesItem.Text="Installed MS HotFixes";
            this.QueryInstalledHotFixesItem.Click += new System.EventHandler(this.OnInstalledHotFixesQueryExecute);
            this.QueryProcessItem.Index = 4;
            this.QueryProcessItem.Text = "Processes";
            this.QueryProcessItem.Click +=new System.EventHandler(this.OnProcessQueryExecute);
            
            this.RemoteControlServiceItem.Index = 1;
            this.RemoteControlServiceItem.Text = "Start/Stop Service";
            this.RemoteControlServiceItem.Click +=new System.EventHandler(this.OnRemoteControlServiceExecute);

            this.RemoteControlProcessItem.Index = 2;
            this.RemoteControlProcessItem.Text = "Start/Stop Process";
            this.RemoteControlProcessItem.Click +=new System.EventHandler(this.OnRemoteControlProcessExecute);
            
            /////////////////////////////////////////////
            // Client-Admin Menu / Submenus
            /////////////////////////////////////////////
            this.ClientAdminMenu.Index = 2;
            this.ClientAdminMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {this.InstallAgentWMIMenuItem,
                                                     this.InstallAgentManualMenuItem,
                                                     this.UnInstallAgentWMIMenuItem,
                                                     this.UnInstallAgentManualMenuItem,
                                                     this.StartAgentMenu,
                                                     this.StopAgentMenu});
            this.ClientAdminMenu.Text = "Client-Admin";

            this.InstallSoftwareWMIMenuItem.Index = 3;
            this.InstallSoftwareWMIMenuItem.Text = "Install Software";
            this.InstallSoftwareWMIMenuItem.Click +=new System.EventHandler(this.OnRemoteInstallExecute);
            this.UnInstallSoftwareWMIMenuItem.Index = 4;
            this.UnInstallSoftwareWMIMenuItem.Text = "UnInstall Software";
            this.UnInstallSoftwareWMIMenuItem.Click +=new System.EventHandler(this.OnRemoteInstallExecute);
            this.InstallSoftwareCyvilixMenuItem.Index = 1;
            this.InstallSoftwareCyvilixMenuItem.Text = "Install Software";
            this.InstallSoftwareCyvilixMenuItem.Click +=new System.EventHandler(this.OnRemoteInstallExecute);
            this.UnInstallSoftwareCyvilixMenuItem.Index = 2;
            this.UnInstallSoftwareCyvilixMenuItem.Text = "UnInstall Software";
            this.UnInstallSoftwareCyvilixMenuItem.Click +=new System.EventHandler(this.OnRemoteInstallExecute);
            this.ListFilesCyvilixMenuItem.Index = 3;
            this.ListFilesCyvilixMenuItem.Text = "List Remote Files";
            this.ListFilesCyvilixMenuItem.Click +=new System.EventHandler(this.OnListFilesExecute);

            this.InstallAgentWMIMenuItem.Index = 0;
            this.InstallAgentWMIMenuItem.Text = "Install Agent By WMI";
            this.InstallAgentWMIMenuItem.Click +=new System.EventHandler(this.OnAgentManage);
            this.InstallAgentManualMenuItem.Index = 1;
            this.InstallAgentManualMenuItem.Text = "Install Agent Manually";
            this.InstallAgentManualMenuItem.Click +=new System.EventHandler(this.OnInstallAgentManual);

            this.UnInstallAgentWMIMenuItem.Index = 2;
            this.UnInstallAgentWMIMenuItem.Text = "UnInstall Agent By WMI";
            this.UnInstallAgentWMIMenuItem.Click +=new System.EventHandler(this.OnAgentManage);
            this.UnInstallAgentManualMenuItem.Index = 3;
            this.UnInstallAgentManualMenuItem.Text = "UnInstall Agent Manually";
            this.UnInstallAgentManualMenuItem.Click +=new System.EventHandler(this.OnUnInstallAgentManual);

            /////////////////////////////////////////////
            // MonitorMenu
            /////////////////////////////////////////////
            this.MonitorMenu.Index = 5;
            this.MonitorMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                    this.MonitorTaskMenu,
                                                    });
            this.MonitorMenu.Text = "Monitor";

            this.MonitorTaskMenu.Index = 0;
            this.MonitorTaskMenu.Text = "Task Status Report";
            this.MonitorTaskMenu.Click +=new System.EventHandler(this.OnMonitorTaskMenuClick);

            this.MonitorLogMenu.Index = 1;
            this.MonitorLogMenu.Text = "Admin Log";
            
            
            /////////////////////////////////////////////
            // SpaceMenu
            /////////////////////////////////////////////
            this.SpaceMenu.Index = 7;
            this.SpaceMenu.Text = "                         ";

            /////////////////////////////////////////////
            // Help
            /////////////////////////////////////////////
            this.HelpMenu.Index = 7;
            this.HelpMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {this.HelpTopicsMenu,
                                                     this.HelpAboutMenu});
            this.HelpMenu.Text = "Help";
            // 
            // HelpTopicsMenu
            // 
            this.HelpTopicsMenu.Index = 0;
            this.HelpTopicsMenu.Text = "Help Topics";
            this.HelpTopicsMenu.Click += new System.EventHandler(this.OnHelpTopicsClick);
            // 
            // HelpAboutMenu
            // 
            this.HelpAboutMenu.Index = 1;
            this.HelpAboutMenu.Text = "About";
            this.HelpAboutMenu.Click +=new System.EventHandler(this.OnHelpAboutMenuClick);

            /////////////////////////////////////////////
            // tool bar definition and control
            /////////////////////////////////////////////

            agentStartButton.ToolTipText = "Manage agents.";
            agentStartButton.ImageIndex = 2; 
            homeButton.ToolTipText = "Home";
            homeButton.ImageIndex = 0;
            pingNetworkButton.ToolTipText = "Ping Network";
            pingNetworkButton.ImageIndex = 1;
            softwareInstallByAgentButton.ToolTipText = "Install software using Remote Agents.";
            softwareInstallByAgentButton.ImageIndex = 4; 
            softwareInstallByWMIButton.ToolTipText = "Install software using WMI";
            softwareInstallByWMIButton.ImageIndex = 5; 
            separatorButton.Style = ToolBarButtonStyle.Separator;
            uploadFileCopyButton.Text = "Copy";
            uploadFileCopyButton.ToolTipText = "Remote copy file(s).";
            uploadFileCopyButton.Enabled = true;
            uploadFileCopyButton.Visible = true;
            uploadFileCopyButton.Style = ToolBarButtonStyle.PushButton;
            uploadFileCopyButton.ImageIndex = 3;
            monitorButton.Text = "Monitor";
            monitorButton.ToolTipText = "View Task Report(s).";
            monitorButton.Enabled = true;
            monitorButton.Visible = true;
            monitorButton.Style = ToolBarButtonStyle.PushButton;
            monitorButton.ImageIndex = 6;

            toolBar.BackColor = System.Drawing.Color.White;
            toolBar.AutoSize = false;
            this.Icon = (System.Drawing.Icon) resources.GetObject("cyviLixIcon");
            toolBar.Divider = true;
            toolBar.Buttons.AddRange(new ToolBarButton[] {   homeButton,
                                                             separatorButton,
                                                             pingNetworkButton,
                                                             separatorButton,
                                                             agentStartButton,
                                                             separatorButton,
                                                             uploadFileCopyButton,
                                                             separatorButton,
                                                             softwareInstallByAgentButton,
                                                             softwareInstallByWMIButton,separatorButton,monitorButton
                                                         });        
            toolBar.ButtonSize = new System.Drawing.Size(32,32);
            toolBar.DropDownArrows = true;
            toolBar.Location = new System.Drawing.Point(0, 0);
            toolBar.Name = "toolBar";
            toolBar.ShowToolTips = true;
            toolBar.Size = new System.Drawing.Size(664, 42);
            toolBar.ImageList = imageList;
            // Add event handler for ButtonClick event
            toolBar.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            toolBar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ToolBarMouseMove);
            toolBar.MouseLeave +=new System.EventHandler(this.ToolBarMouseExit);
            toolBar.ContextMenu = MainContextMenu;

            imageList.ImageSize = new System.Drawing.Size(32,32);
            imageList.TransparentColor= Color.SteelBlue;
            imageList.Images.Add((System.Drawing.Icon) resources.GetObject("HomeIcon"));           
            imageList.Images.Add((System.Drawing.Icon) resources.GetObject("PingAgents"));           
            imageList.Images.Add((System.Drawing.Icon) resources.GetObject("ManageAgents"));           
            imageList.Images.Add((System.Drawing.Icon) resources.GetObject("RemoteCopy"));           
            imageList.Images.Add((System.Drawing.Icon) resources.GetObject("installagent"));           
            imageList.Images.Add((System.Drawing.Icon) resources.GetObject("msi"));           
            imageList.Images.Add((System.Drawing.Icon) resources.GetObject("monitorIcon"));           

            // 
            // vsplitter
            // 
            this.vsplitter.Location = new System.Drawing.Point(175, 0);
            this.vsplitter.Name = "vsplitter";
            this.vsplitter.Size = new System.Drawing.Size(2, 2);
            this.vsplitter.Dock = DockStyle.Left;
            this.vsplitter.ForeColor = System.Drawing.Color.Black;
            this.vsplitter.TabStop = false;
   
            // 
            // RightPanel
            // 
            //This panel displays all the group boxes.
            this.RightPanel.Dock = DockStyle.Fill;
            this.RightPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.RightPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																			          this.inputGroupBox,
																			          this.inputGroupBox,
																			          this.taskReportTree,
																			          this.reportGroupBox,
																			          this.infoGroupBox});
            this.RightPanel.SizeChanged+=new EventHandler(OnRightPanelSizeChange);
            //
            // AgentCollapseButton
            //
            this.AgentCollapseButton.Dock = DockStyle.Right;
            this.AgentCollapseButton.Location = new System.Drawing.Point(30, 0);
            this.AgentCollapseButton.Size = new System.Drawing.Size(17, 15);
            this.AgentCollapseButton.Image =(System.Drawing.Image) resources.GetObject("CloseButton");
            this.AgentCollapseButton.Click +=new System.EventHandler(this.OnAgentPanelViewMenuClick);
            
            //
            // AgentFloatingBar
            //
            this.AgentFloatingBar.Location = new System.Drawing.Point(10, 5);
            this.AgentFloatingBar.Dock = DockStyle.Fill;
            this.AgentFloatingBar.Size = new System.Drawing.Size(20,5);
            this.AgentFloatingBar.Enabled =true;
            this.AgentFloatingBar.MouseMove+=new System.Windows.Forms.MouseEventHandler(this.AgentPanelBarMouseEnter);
            this.AgentFloatingBar.MouseDown+=new System.Windows.Forms.MouseEventHandler(this.AgentPanelBarMouseDown);
            this.AgentFloatingBar.MouseUp+=new System.Windows.Forms.MouseEventHandler(this.AgentPanelBarMouseUp);
            this.AgentFloatingBar.MouseLeave+=new System.EventHandler(this.AgentPanelBarMouseExit);
            //
            // AgentFloatingPanel
            //
            this.AgentFloatingPanel.Dock = DockStyle.Top;
            this.AgentFloatingPanel.Controls.AddRange(
                new System.Windows.Forms.Control[] {this.AgentFloatingBar,
                                                    this.AgentCollapseButton});
            this.LogPanel.Location = new System.Drawing.Point(0, 50);
            this.AgentFloatingPanel.Size = new System.Drawing.Size(282, 16);
            this.AgentFloatingPanel.BackColor = SystemColors.Control;

            //
            // AgentPanel
            //
            this.AgentPanel.Dock = DockStyle.Left;
            this.AgentPanel.BorderStyle = BorderStyle.FixedSingle;
            this.AgentPanel.Controls.AddRange(
                new System.Windows.Forms.Control[] {this.AgentViewTabControl,this.AgentFloatingPanel});
            this.AgentPanel.SizeChanged+=new EventHandler(OnAgentPanelSizeChange);

            // 
            // BottomPanel
            //
            this.BottomPanel.Dock = DockStyle.Bottom;
            this.BottomPanel.BorderStyle = BorderStyle.FixedSingle;
            this.BottomPanel.Controls.AddRange(new System.Windows.Forms.Control[] {this.LogPanel});
            this.BottomPanel.Size = new System.Drawing.Size(584, 98);
            // 
            // MainPanel
            //
            this.MainPanel.Dock = DockStyle.Fill;
            this.MainPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.MainPanel.BorderStyle = BorderStyle.FixedSingle;
            this.MainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                    this.RightPanel, 
                                                    this.vsplitter, 
                                                    this.AgentPanel
                                                   });
            this.MainPanel.Size = new System.Drawing.Size(584, 223);
            //
            // hsplitter
            //
            this.hsplitter.Location = new System.Drawing.Point(0, 235);
            this.hsplitter.Name = "hsplitter";
            this.hsplitter.Size = new System.Drawing.Size(1, 2);
            this.hsplitter.ForeColor = System.Drawing.Color.Brown;
            this.hsplitter.TabStop = false;
            this.hsplitter.Cursor = Cursors.HSplit;
            this.hsplitter.Dock = DockStyle.Bottom;
            // 
            // LogFloatingBar
            // 
            this.LogFloatingBar.Location = new System.Drawing.Point(70, 5);
            this.LogFloatingBar.Size = new System.Drawing.Size(20,5);
            this.LogFloatingBar.Enabled =true;
            this.LogFloatingBar.MouseDown+=new System.Windows.Forms.MouseEventHandler(this.LogPanelBarMouseDown);
            this.LogFloatingBar.MouseUp+=new System.Windows.Forms.MouseEventHandler(this.LogPanelBarMouseUp);
            this.LogFloatingBar.MouseMove+=new System.Windows.Forms.MouseEventHandler(this.AgentPanelBarMouseEnter);
            this.LogFloatingBar.MouseLeave+=new System.EventHandler(this.AgentPanelBarMouseExit);
            //
            //LogCollapseButton
            //
            this.LogCollapseButton.Dock = DockStyle.Right;
            this.LogCollapseButton.Location = new System.Drawing.Point(30, 0);
            this.LogCollapseButton.Size = new System.Drawing.Size(17, 15);
            this.LogCollapseButton.Image =(System.Drawing.Image) resources.GetObject("CloseButton");
            this.LogCollapseButton.Click +=new System.EventHandler(this.OnServerConsoleViewMenuClick);
            // LogFloatingPanel to hold the floating bar and label
            //
            LogFloatingPanel.Dock = DockStyle.Top;
            LogFloatingPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                               this.OutputLabel,
                                               this.LogFloatingBar,
                                               this.LogCollapseButton});
            this.LogFloatingPanel.Size = new System.Drawing.Size(582, 16);
            this.LogFloatingPanel.BackColor = SystemColors.Control;
            // 
            // LogPanel
            // Contains the output label and the log text
            //
            this.LogPanel.Dock = DockStyle.Fill;
            this.LogPanel.AutoScroll = true;
            this.LogPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                this.LogTextBox,
                                                this.LogFloatingPanel});
            this.LogPanel.BackColor = System.Drawing.Color.AliceBlue;
            this.LogPanel.BorderStyle = BorderStyle.FixedSingle;
            this.LogPanel.Location = new System.Drawing.Point(0, 244);
            this.LogPanel.Name = "LogPanel";
            this.LogPanel.TabIndex = 0;
            this.LogPanel.SizeChanged+=new EventHandler(this.OnLogPanelSizeChange);

            // 
            // LogTextBox
            // 
            this.LogTextBox.Dock = DockStyle.Fill;
            this.LogTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.LogTextBox.Location = new System.Drawing.Point(0, 16);
            this.LogTextBox.Multiline = true;
            this.LogTextBox.Name = "LogTextBox";
            this.LogTextBox.Size = new System.Drawing.Size(584, 54);
            this.LogTextBox.TabIndex = 2;
            this.LogTextBox.Text = "";
            this.LogTextBox.WordWrap = false;
            this.LogTextBox.ContextMenu = MainContextMenu;
            
            // 
            // OutputLabel
            // 
            this.OutputLabel.Dock = DockStyle.Left;
            this.OutputLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.OutputLabel.Location = new System.Drawing.Point(0, 0);
            this.OutputLabel.BackColor = SystemColors.Control;
            this.OutputLabel.Name = "OutputLabel";
            this.OutputLabel.Size = new System.Drawing.Size(120, 16);
            this.OutputLabel.TabStop = false;
            this.OutputLabel.Text="Server Console ";
            this.OutputLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.OutputLabel.ContextMenu = MainContextMenu;

            // 
            // AgentPanelOutputLabel
            // 
            this.AgentPanelOutputLabel.Dock = DockStyle.Left;
            this.AgentPanelOutputLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.AgentPanelOutputLabel.Location = new System.Drawing.Point(0, 0);
            this.AgentPanelOutputLabel.BackColor = SystemColors.Control;
            this.AgentPanelOutputLabel.Name = "AgentPanelOutputLabel";
            this.AgentPanelOutputLabel.Size = new System.Drawing.Size(10, 16);
            this.AgentPanelOutputLabel.TabStop = false;
            this.AgentPanelOutputLabel.Text=" ";
            this.AgentPanelOutputLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.AgentPanelOutputLabel.ContextMenu = MainContextMenu;
            // 
            // statusPanel
            // 
            this.StatusPanel.BorderStyle = BorderStyle.FixedSingle;
            this.StatusPanel.Controls.AddRange(new System.Windows.Forms.Control[] {  this.StatusMessageLabel, 
                                                                                this.StatusPictureLabel});
            this.StatusPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.StatusPanel.Location = new System.Drawing.Point(0, 80);
            this.StatusPanel.Name = "statusPanel";
            this.StatusPanel.Size = new System.Drawing.Size(582, 24);
            this.StatusPanel.TabStop = false;
            this.StatusPanel.ContextMenu = MainContextMenu;
            // 
            // label2
            // 
            this.StatusPictureLabel.Dock = DockStyle.Left;
            this.StatusPictureLabel.Image = (System.Drawing.Image) resources.GetObject("stopped");
            this.StatusPictureLabel.Location = new System.Drawing.Point(0, 0);
            this.StatusPictureLabel.Name = "label2";
            this.StatusPictureLabel.Size = new System.Drawing.Size(24, 22);
            this.StatusPictureLabel.TabStop = false;
            this.StatusPictureLabel.ContextMenu = MainContextMenu;
            // 
            // label3
            // 
            this.StatusMessageLabel.Dock = DockStyle.Fill;
            this.StatusMessageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.StatusMessageLabel.Location = new System.Drawing.Point(24, 0);
            this.StatusMessageLabel.Name = "label3";
            this.StatusMessageLabel.Size = new System.Drawing.Size(590, 22);
            this.StatusMessageLabel.TabStop = false;
            this.StatusMessageLabel.Text = "Server Status";
            this.StatusMessageLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.StatusMessageLabel.ContextMenu = MainContextMenu;
            // 
            // ServerNameLabel
            // 
            this.ServerNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ServerNameLabel.Location = new System.Drawing.Point(256, 64);
            this.ServerNameLabel.Name = "ServerNameLabel";
            this.ServerNameLabel.Size = new System.Drawing.Size(120,24);
            this.ServerNameLabel.TabIndex = 0;
            this.ServerNameLabel.Text = "Server Name :";
            this.ServerNameLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // ServerIPLabel
            //
            this.ServerIPLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ServerIPLabel.Location = new System.Drawing.Point(256, 112);
            this.ServerIPLabel.Name = "ServerIPLabel";
            this.ServerIPLabel.Size = new System.Drawing.Size(120, 24);
            this.ServerIPLabel.TabIndex = 1;
            this.ServerIPLabel.Text = "IP address :";
            this.ServerIPLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // ServerNameTextBox
            // 
            this.ServerNameTextBox.AutoSize=false;
            this.ServerNameTextBox.Location = new System.Drawing.Point(384, 64);
            this.ServerNameTextBox.Name = "ServerNameTextBox";
            this.ServerNameTextBox.Size = new System.Drawing.Size(128, 24);
            this.ServerNameTextBox.TabIndex = 0;
            this.ServerNameTextBox.Text = "";
            //
            //  ServerIPTextBox
            //
            this.ServerIPTextBox.AutoSize=false;
            this.ServerIPTextBox.Location = new System.Drawing.Point(384, 112);
            this.ServerIPTextBox.Name = "ServerIPTextBox";
            this.ServerIPTextBox.Size = new System.Drawing.Size(128, 24);
            this.ServerIPTextBox.TabIndex = 1;
            this.ServerIPTextBox.Text = "";

            //
            // Agent View
            //
            this.AgentViewTabControl.Alignment = TabAlignment.Bottom;
            this.AgentViewTabControl.Dock = DockStyle.Fill;
            this.AgentViewTabControl.Controls.AddRange(
                new System.Windows.Forms.Control[] {this.AllAgentTab,
                    this.ActiveAgentTab,
                    this.OfflineAgentTab}
                    );
            this.AgentViewTabControl.Multiline = true;
            this.AgentViewTabControl.Name = "AgentViewTabControl";
            this.AgentViewTabControl.SelectedIndex = 0;
            this.AgentViewTabControl.ShowToolTips = true;
            this.AgentViewTabControl.Size = new System.Drawing.Size(168,243);
            this.AgentViewTabControl.TabIndex = 1;
            // 
            // Active Agent Tab
            //
            this.ActiveAgentTab.BackColor = System.Drawing.Color.SteelBlue;
            this.ActiveAgentTab.Name = "ActiveAgentTab";
            this.ActiveAgentTab.Size = new System.Drawing.Size(160, 217);
            this.ActiveAgentTab.TabIndex = 0;
            this.ActiveAgentTab.Text="Active";
            this.ActiveAgentTab.ToolTipText = "Remote Agents that are currently running and ready to process request.";
            // 
            // All Agent Tab
            //
            this.AllAgentTab.BackColor = System.Drawing.Color.SteelBlue ;
            this.AllAgentTab.Location = new System.Drawing.Point(4, 4);
            this.AllAgentTab.Name = "AllAgentTab";
            this.AllAgentTab.Size = new System.Drawing.Size(160, 217);
            this.AllAgentTab.TabIndex = 2;
            this.AllAgentTab.Text = "All";
            this.AllAgentTab.ToolTipText="All the remote hosts in the network.";
            this.AllAgentTab.Click+=new System.EventHandler(this.OnAllAgentTabClick);
            this.AllAgentTab.DoubleClick+=new System.EventHandler(this.OnAllAgentTabClick);
            //
            // OffLine Agent Tab
            //
            this.OfflineAgentTab.BackColor = System.Drawing.Color.SteelBlue;
            this.OfflineAgentTab.Location = new System.Drawing.Point(4, 4);
            this.OfflineAgentTab.Name = "OfflineAgentTab";
            this.OfflineAgentTab.Size = new System.Drawing.Size(160, 217);
            this.OfflineAgentTab.TabIndex = 1;
            this.OfflineAgentTab.Text="Offline";
            this.OfflineAgentTab.ToolTipText = "Agents are installed on remote host but the Agent service is not running.";

            //
            // All Host List Tab Control
            //
            this.AllAgentListBox = new System.Windows.Forms.ListBox();
            this.AllAgentListBox.Location = new System.Drawing.Point(0, 0);
            this.AllAgentListBox.Dock = DockStyle.Fill;
            this.AllAgentListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.AllAgentListBox.Name = "AllAgentListBox";
            this.AllAgentListBox.BackColor = Color.SteelBlue;
            this.AllAgentListBox.ForeColor = System.Drawing.SystemColors.Info;
            this.AllAgentListBox.Sorted = true;
            this.AllAgentListBox.TabIndex = 0;
            this.AllAgentListBox.SelectionMode = SelectionMode.MultiExtended;
            this.AllAgentListBox.ContextMenu = this.AllAgentListBoxContextMenu;
            this.AllAgentTab.Controls.AddRange(
                new System.Windows.Forms.Control[] {this.AllAgentListBox});
            //
            // Active Agent List 
            //
            //
            this.ActiveAgentListBox = new System.Windows.Forms.ListBox();
            this.ActiveAgentListBox.Location = new System.Drawing.Point(0, 0);
            this.ActiveAgentListBox.Dock = DockStyle.Fill;
            this.ActiveAgentListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ActiveAgentListBox.Name = "ActiveAgentListBox";
            this.ActiveAgentListBox.BackColor = Color.SteelBlue;
            this.ActiveAgentListBox.ForeColor = System.Drawing.SystemColors.Info;
            this.ActiveAgentListBox.Sorted = true;
            this.ActiveAgentListBox.TabIndex = 0;
            this.ActiveAgentListBox.SelectionMode = SelectionMode.MultiExtended;
            this.ActiveAgentTab.Controls.AddRange(
                new System.Windows.Forms.Control[] {this.ActiveAgentListBox});
            //
            // Offline Agent List
            //
            this.OfflineAgentListBox = new System.Windows.Forms.ListBox();
            this.OfflineAgentListBox.Location = new System.Drawing.Point(0, 0);
            this.OfflineAgentListBox.Dock = DockStyle.Fill;
            this.OfflineAgentListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.OfflineAgentListBox.Name = "OfflineAgentListBox";
            this.OfflineAgentListBox.BackColor = Color.SteelBlue;
            this.OfflineAgentListBox.ForeColor = System.Drawing.SystemColors.Info;
            this.OfflineAgentListBox.Sorted = true;
            this.OfflineAgentListBox.TabIndex = 0;
            this.OfflineAgentListBox.SelectionMode = SelectionMode.MultiExtended;
            this.OfflineAgentTab.Controls.AddRange(
                new System.Windows.Forms.Control[] {this.OfflineAgentListBox});

			//
			// task report Tree
			//
			taskReportTree.BackColor=System.Drawing.Color.LightSteelBlue;
			taskReportTree.BorderStyle=BorderStyle.Fixed3D;
			taskReportTree.FullRowSelect=true;
			taskReportTree.HotTracking=false;
			taskReportTree.LabelEdit=false;
			taskReportTree.ImageIndex=-1;
			taskReportTree.Location=new System.Drawing.Point(20,15);
			taskReportTree.Name="taskReportTree";
			taskReportTree.Nodes.AddRange(new TreeNode[] {new TreeNode("Task(s)")});
			taskReportTree.SelectedImageIndex=-1;
			taskReportTree.Size=new System.Drawing.Size(300,270);
			taskReportTree.Sorted=true;
			taskReportTree.TabIndex=0;
			taskReportTree.TabStop=false;
            taskReportTree.AfterSelect+=new TreeViewEventHandler(this.TaskReportTreeAfterSelect);
            taskReportTree.AfterExpand+=new TreeViewEventHandler(this.TaskReportTreeAfterSelect);
            taskReportTree.AfterCollapse+=new TreeViewEventHandler(this.TaskReportTreeAfterSelect);
            taskReportTree.AfterCheck+=new TreeViewEventHandler(this.TaskReportTreeAfterSelect);
            
            // 
            // statusBar
            // 
            this.statusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusBar.Panels.Add(this.imageStatusBarPanel);
            this.statusBar.Panels.Add(this.messageStatusBarPanel);
            this.statusBar.ShowPanels = true;
            this.statusBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));

            // 
            // imageStatusBarPanel
            // 
            this.imageStatusBarPanel.AutoSize = StatusBarPanelAutoSize.Contents;
            this.imageStatusBarPanel.Icon = (System.Drawing.Icon)resources.GetObject("stoppedIcon");
            this.imageStatusBarPanel.BorderStyle = StatusBarPanelBorderStyle.None;
            this.imageStatusBarPanel.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            
            // 
            // messageStatusBarPanel
            // 
            this.messageStatusBarPanel.Text = "Server not started";
            this.messageStatusBarPanel.BorderStyle = StatusBarPanelBorderStyle.None;
            this.messageStatusBarPanel.AutoSize = StatusBarPanelAutoSize.Contents;
            this.messageStatusBarPanel.Alignment = System.Windows.Forms.HorizontalAlignment.Left;

            //
            // QuabeRel
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.MinimumSize = new System.Drawing.Size(700, 500);        
            this.ClientSize = new System.Drawing.Size(700, 450);            
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ContextMenu = MainContextMenu;

            this.Controls.AddRange(
                new System.Windows.Forms.Control[] 
                {
                    this.MainPanel,
                    this.hsplitter,
                    this.BottomPanel,            
                    this.toolBar,
                    this.statusBar
                }
                );
			this.HelpButton = true;
			this.Menu = this.quabeRelMainMenu;
            this.Name = "QuabeRel";
            this.Text = "cyviLix XConsole - remote administration, multicast installation and file distribution";
            this.AgentViewTabControl.ResumeLayout(false);
            this.inputGroupBox.ResumeLayout(false);
            this.infoGroupBox.ResumeLayout(false);
            this.inputGroupBox.Enabled = true;
            this.inputGroupBox.Visible = false;
            this.inputGroupBox.Enabled = true;
            this.inputGroupBox.Visible = false;
            this.taskReportTree.Enabled = true; 
            this.taskReportTree.Visible = false;
            this.reportGroupBox.Enabled = true;
            this.reportGroupBox.Visible = false;
            this.infoGroupBox.Visible=true;
            this.firstLabelOnInfoGroupBox.Visible = true;
            this.secondLabelOnInfoGroupBox.Visible = true;
            this.thirdLabelOnInfoGroupBox.Visible = false;
            this.firstLinkOnInfoGroupBox.Visible=true;
            
			this.ResumeLayout(false);
        }
        #endregion                    
    }
}
