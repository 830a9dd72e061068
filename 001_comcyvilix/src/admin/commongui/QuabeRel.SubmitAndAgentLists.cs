/*
 * Turns the admin form's shared input panel into actions on remote hosts and keeps the All, Active
 * and Offline host lists in step. The caption of inputGroupBox picks which branch
 * groupBoxSubmitClick runs, and the same three text boxes, two action radio buttons, protocol box
 * and selection radio button mean different inputs for each caption. Each branch validates its
 * inputs and picks its targets, either every entry of a tab or only the highlighted ones. It then
 * hands them to RemoteServiceController, TaskHandler or XmlAdminConfig. Host names enter through
 * AllAgentListBoxAdd and land in Offline, move to Active through ActiveListChanged, and go back to
 * Offline when removed; the methods here never put a name in both status lists. Toolbar handlers
 * route button clicks to the form's menu handlers and show hover hints in the status bar.
 */
namespace com.cyvilix.admin.commongui 
{



 public partial class QuabeRel : System.Windows.Forms.Form, com.cyvilix.common.WMIGetID, com.cyvilix.common.GUILogInterface
 {
  /// <summary>
  /// A caption that matches none of the branches does nothing. Failed validation shows a message
  /// and leaves the inputs as typed. After handing work off, most branches clear the three text
  /// boxes; the manage-agents, subnet and transport branches leave them as typed.
  /// </summary>
  public void groupBoxSubmitClick(object sender, System.EventArgs e)
  {
   // manage agents
      System.Collections.ArrayList tmpList = null;
      // Starts or stops the agent service named LorleNex. Starting targets hosts on the Offline
      // tab, stopping targets hosts on the Active tab.
      if(inputGroupBox.Text.Equals("manage agents"))
      {
       if(this.firstRadioButtonOnGroupBox.Checked == true)
       {
        // The radio's text is checked as well as its state, so if the first radio is checked but
        // not labelled "start", nothing is sent.
        if(this.firstRadioButtonOnGroupBox.Text == "start")
        {
         tmpList = null;
         // A checked selection radio means every entry of the tab; otherwise only the highlighted
         // entries are used. On an empty target set the matching tab is brought forward so the
         // user sees where to pick from, and the method returns.
         if(this.firstRadioButtonOnSelectionGroupBox.Checked == true)
         {
          tmpList = System.Collections.ArrayList.Adapter(OfflineAgentListBox.Items);
          if(tmpList == null || tmpList.Count == 0)
          {
           AgentViewTabControl.SelectedIndex = this.OfflineAgentTabIndex;
           System.Windows.Forms.MessageBox.Show("Offline tab is empty. Task will not be executed.");
           return;
          }
         }
         else
         {
          tmpList = System.Collections.ArrayList.Adapter(OfflineAgentListBox.SelectedItems);
          if(tmpList.Count == 0)
          {
           AgentViewTabControl.SelectedIndex = this.OfflineAgentTabIndex;
           System.Windows.Forms.MessageBox.Show("Please select a machine from Offline Tab.");
           return;
          }
         }
         // The final true asks for a start; the stop branch passes false for the same service.
         cyvilix.admin.common.RemoteServiceController.manageRemoteServiceAll(tmpList,"LorleNex",true);

        }
       }
       else
        if(this.secondRadioButtonOnGroupBox.Checked == true)
        {
         // Mirrors the start branch against the Active tab; the radio's text must read "stop" for
         // anything to be sent.
         if(this.secondRadioButtonOnGroupBox.Text == "stop")
         {
          tmpList = null;
          if(this.firstRadioButtonOnSelectionGroupBox.Checked == true)
          {
           tmpList = System.Collections.ArrayList.Adapter(ActiveAgentListBox.Items);
           if(tmpList == null || tmpList.Count == 0)
           {
            AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
            System.Windows.Forms.MessageBox.Show("Active tab is empty. Task will not be executed.");
            return;
           }
          }
          else
          {
           tmpList = System.Collections.ArrayList.Adapter(ActiveAgentListBox.SelectedItems);
           if(tmpList.Count == 0)
           {
            AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
            System.Windows.Forms.MessageBox.Show("Please select a machine from Active Tab.");
            return;
           }
          }
          cyvilix.admin.common.RemoteServiceController.manageRemoteServiceAll(tmpList,"LorleNex",false);
         }
        }
      }
          else
       if(inputGroupBox.Text.Equals("remote copy"))
       {
        string tmpLocalPath = this.firstTextBoxOnGroupBox.Text;
        string tmpRemotePath = this.secondTextBoxOnGroupBox.Text;
        string tmpLocalFilePath = this.thirdTextBoxOnGroupBox.Text;
        // allClear gates the submit in two stages: first the path checks below, then the target
        // selection.
        bool allClear = false;

        // Trim makes blank or all-space entries count as empty. The local folder is required only
        // in the ParseCSV mode.
        if(tmpLocalFilePath.Trim().Equals("") || tmpRemotePath.Trim().Equals("") ||
         (firstRadioButtonOnGroupBox.Checked == true && tmpLocalPath.Trim().Equals("")))
        {
         string errorString = "Input parameters are empty or invalid. " + "\r\n" +
          "File : " + tmpLocalFilePath  + "\r\n" + "Remote Folder : " + tmpRemotePath ;
         if(this.firstRadioButtonOnGroupBox.Checked)
          errorString = errorString + "\r\n" + 
           "Local Folder  : " + tmpLocalPath;

         System.Windows.Forms.MessageBox.Show(errorString,"Error : Invalid input data",System.Windows.Forms.MessageBoxButtons.OK,
          System.Windows.Forms.MessageBoxIcon.Error,System.Windows.Forms.MessageBoxDefaultButton.Button3);
        }
        else
          if(firstRadioButtonOnGroupBox.Checked && !System.IO.Directory.Exists(tmpLocalPath))
           System.Windows.Forms.MessageBox.Show("Invalid local directory, " + tmpLocalPath);
          else
            if(!System.IO.File.Exists(tmpLocalFilePath))
             System.Windows.Forms.MessageBox.Show("File does not exist. Invalid path, " + tmpLocalFilePath);
            else
             allClear = true;

        if(allClear)
        {
         string tmpProtocol = string.Empty;
         // Maps the protocol box index to a protocol name: 0 is tcp, 1 P2PChain, 2 multicast, 3
         // PGM. With no selection (-1) or any other index the string stays empty and is passed on
         // as such.
         if(this.protocolBox.SelectedIndex == 0)
          tmpProtocol = "tcp";
         else 
          if(this.protocolBox.SelectedIndex == 1)
           tmpProtocol = "P2PChain";
          else
           if(this.protocolBox.SelectedIndex == 2)
            tmpProtocol = "multicast";
           else
            if(this.protocolBox.SelectedIndex == 3)
             tmpProtocol = "PGM";

         if(firstRadioButtonOnGroupBox.Checked)
         {
          // No result from ParseCSV is read; the text boxes are cleared as soon as it returns.
          cyvilix.common.CopyFileParser.ParseCSV(tmpLocalFilePath,tmpLocalPath,tmpRemotePath,tmpProtocol);
          clearInputGroupBox();
         }
         else
         {
          tmpList = null;
          if(this.firstRadioButtonOnSelectionGroupBox.Checked == true)
          {
           // When sending to all agents, the list comes from RemoteEndPointHandler rather than
           // from ActiveAgentListBox.Items, so the target set is the handler's view of which
           // agents are active.
           tmpList = cyvilix.admin.common.RemoteEndPointHandler.GetInstance().getActiveListCollection();
           if(tmpList == null || tmpList.Count == 0)
           {
            AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
            System.Windows.Forms.MessageBox.Show("Active tab is empty. Task will not be executed.");
            allClear = false;
           }
          }
          else
          {
           if(ActiveAgentListBox.SelectedItems.Count == 0)
           {
            AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
            System.Windows.Forms.MessageBox.Show("You must make a selection from the Active Agents tab before this operation.","Item not selected",
             System.Windows.Forms.MessageBoxButtons.OK,
     System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
            allClear = false;
           }
           else
            tmpList = System.Collections.ArrayList.Adapter(ActiveAgentListBox.SelectedItems);
          }
          if(allClear)
          {
           // The task prefix is the file name plus the current tick count (100-nanosecond units).
           // With Ticks 12345 it would be "setup.exe_12345", so repeated copies of one file get
           // distinct prefixes unless two submits fall in the same tick.
           string tmpFilePrefix = System.IO.Path.GetFileName(tmpLocalFilePath) + "_" + 
            System.DateTime.Now.Ticks; 
           // The path, full or relative to the current folder, is split into file name and full
           // directory (on Windows '/' separates as '\' does). For "C:\pkg\setup.exe" that gives
           // "setup.exe" and "C:\pkg".
           cyvilix.admin.common.TaskHandler.GetInstance().AddCopyFileTask(tmpFilePrefix,"FileCopy",System.IO.Path.GetFileName(tmpLocalFilePath), 
            System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(tmpLocalFilePath)),tmpRemotePath,tmpProtocol,tmpList);
           clearInputGroupBox();
          }
         }
        }
       }
       else
        if(inputGroupBox.Text.Equals("install/uninstall agents"))
        {
         tmpList = null;
         if(this.firstRadioButtonOnSelectionGroupBox.Checked == true)
         {
          tmpList = System.Collections.ArrayList.Adapter(AllAgentListBox.Items);
          if(tmpList == null || tmpList.Count == 0)
          {
           AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
           System.Windows.Forms.MessageBox.Show("All tab is empty. Task will not be executed.");
           return;
          }
         }
         else
         {
          tmpList = System.Collections.ArrayList.Adapter(AllAgentListBox.SelectedItems);
          if(tmpList.Count == 0)
          {
           AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
           System.Windows.Forms.MessageBox.Show("Please select a machine from All Tab.");
           return;
          }
         }
         // If neither action radio is checked, nothing is sent and the inputs stay as typed.
         if(firstRadioButtonOnGroupBox.Checked)
         {
          cyvilix.admin.common.RemoteServiceController.installAgent(tmpList);
          clearInputGroupBox();
         }
         else
          if(secondRadioButtonOnGroupBox.Checked)
          {
           // Uninstall names the product "cyviLix Multicast Client Agent", the same name the
           // manual uninstall steps tell the user to look for.
           cyvilix.admin.common.RemoteServiceController.uninstallRemoteSoftware(tmpList,"cyviLix Multicast Client Agent");
           clearInputGroupBox();
          }
        }
        else
         if(inputGroupBox.Text.Equals("WMI install/uninstall"))
         {
          // The third box is required in both modes: it holds the install file for install and the
          // uninstall name for uninstall. The second box is passed through to
          // installRemoteSoftware without a check.
          if(this.thirdTextBoxOnGroupBox.Text == null || this.thirdTextBoxOnGroupBox.Text.Equals(""))
           System.Windows.Forms.MessageBox.Show(this.thirdLabelOnGroupBox.Text + "  cannot be empty.","Invalid entry.",
     System.Windows.Forms.MessageBoxButtons.OK,
     System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
          else
          {
           tmpList = null;
           if(this.firstRadioButtonOnSelectionGroupBox.Checked == true)
           {
            tmpList = System.Collections.ArrayList.Adapter(AllAgentListBox.Items);
            if(tmpList == null || tmpList.Count == 0)
            {
             // Unlike the other empty-tab messages, this one does not switch tabs; instead it
             // points the user to Network ping.
             System.Windows.Forms.MessageBox.Show("All tab is empty. Task will not be executed.\r\nPlease run \"Network ping\" to discover computers in your network.");
             return;
            }
           }
           else
           {
            tmpList = System.Collections.ArrayList.Adapter(AllAgentListBox.SelectedItems);
            if(tmpList.Count == 0)
            {
             AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
             System.Windows.Forms.MessageBox.Show("Please select a machine from All Tab.");
             return;
            }
           }
           if(firstRadioButtonOnGroupBox.Checked)
           {
            // The file type defaults to exe. Only index 1 of installFileTypeBox selects msi; any
            // other index keeps exe.
            string tmpFileType = "exe";
            if(this.installFileTypeBox.SelectedIndex == 1)
             tmpFileType = "msi";
            
            cyvilix.admin.common.RemoteServiceController.installRemoteSoftware(tmpList,this.thirdTextBoxOnGroupBox.Text,tmpFileType,this.secondTextBoxOnGroupBox.Text);
            clearInputGroupBox();
           }
           else
            if(secondRadioButtonOnGroupBox.Checked)
            {
             cyvilix.admin.common.RemoteServiceController.uninstallRemoteSoftware(tmpList,this.thirdTextBoxOnGroupBox.Text);
             clearInputGroupBox();
            }
          }
         }
         else
          if(inputGroupBox.Text.Equals("cyviLix install/uninstall")) 
          {
           // Install queues a TaskHandler command with file path, version, protocol and file type.
           // Uninstall skips TaskHandler and calls uninstallRemoteSoftware with the third box as
           // the name, as the WMI branch does.
           bool bInstall = true;
           string sVersion = null;
           string sFilePath = "";
           string sUninstallKey = "";
           string tmpFileType = "exe";
           string csProtocol = string.Empty;
           // Same index-to-protocol mapping as for remote copy; protocol and file type are read
           // before validation but are used only on the install path.
           if(this.protocolBox.SelectedIndex == 0)
            csProtocol = "tcp";
           else 
            if(this.protocolBox.SelectedIndex == 1)
             csProtocol = "P2PChain";
            else
             if(this.protocolBox.SelectedIndex == 2)
              csProtocol = "multicast";
             else
              if(this.protocolBox.SelectedIndex == 3)
               csProtocol = "PGM";

           if(this.installFileTypeBox.SelectedIndex == 1)
            tmpFileType = "msi";
          if(this.thirdTextBoxOnGroupBox.Text == null || this.thirdTextBoxOnGroupBox.Text.Equals(""))
           System.Windows.Forms.MessageBox.Show(this.thirdLabelOnGroupBox.Text + "  cannot be empty.","Invalid entry.",
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
          else
          {
           // The second action radio selects uninstall; in that case sVersion stays null and
           // sFilePath stays empty.
           if(this.secondRadioButtonOnGroupBox.Checked)
           {
            bInstall = false;
            sUninstallKey = this.thirdTextBoxOnGroupBox.Text;
           }
           else
           {
            sVersion = this.secondTextBoxOnGroupBox.Text;
            sFilePath = this.thirdTextBoxOnGroupBox.Text;
            // Only install checks the file locally, because in uninstall mode the third box holds
            // a name, not a path.
            if(!System.IO.File.Exists(sFilePath))
            {
             System.Windows.Forms.MessageBox.Show(sFilePath + " -> Invalid path.","Invalid entry.",
              System.Windows.Forms.MessageBoxButtons.OK,
              System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
             return;
            }
           }
           // Target selection works as in remote copy: all agents known to RemoteEndPointHandler,
           // or the highlighted Active entries.
           if(this.firstRadioButtonOnSelectionGroupBox.Checked == true)
           {
            tmpList = cyvilix.admin.common.RemoteEndPointHandler.GetInstance().getActiveListCollection();
            if(tmpList == null || tmpList.Count == 0)
            {
             AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
             System.Windows.Forms.MessageBox.Show("Active tab is empty. Task will not be executed.");
             return;
            }
           }
           else
           {
            if(ActiveAgentListBox.SelectedItems.Count == 0)
            {
             AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
             System.Windows.Forms.MessageBox.Show("You must make a selection from the Active Agents tab before this operation.","Item not selected",
              System.Windows.Forms.MessageBoxButtons.OK,
              System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
             return;
            }
            tmpList = System.Collections.ArrayList.Adapter(ActiveAgentListBox.SelectedItems);
           }

           if(!bInstall)
           {
            cyvilix.admin.common.RemoteServiceController.uninstallRemoteSoftware(tmpList,this.thirdTextBoxOnGroupBox.Text);
            clearInputGroupBox();
           }
           else
           {
            // Reached only with bInstall true, so the task here always receives an empty uninstall
            // key.
            cyvilix.admin.common.TaskHandler.GetInstance().AddCyvilixWMIInstallComandTask(sFilePath,bInstall,sUninstallKey,csProtocol,sVersion,tmpFileType,tmpList);
            clearInputGroupBox();
           }
          }
         }
          else
           if(inputGroupBox.Text.Equals("list remote files"))
           { 
            string tmpProtocol = string.Empty;
            if(this.protocolBox.SelectedIndex == 0)
             tmpProtocol = "tcp";
            else 
             if(this.protocolBox.SelectedIndex == 1)
              tmpProtocol = "P2PChain";
             else
              if(this.protocolBox.SelectedIndex == 2)
               tmpProtocol = "multicast";
              else
               if(this.protocolBox.SelectedIndex == 3)
                tmpProtocol = "PGM";

            string tmpRemoteDir = string.Empty;
            // The remote folder text is required; it is not checked for form or existence here.
            if(this.secondTextBoxOnGroupBox.Text == null || this.secondTextBoxOnGroupBox.Text.Equals(""))
             System.Windows.Forms.MessageBox.Show(this.secondLabelOnGroupBox.Text + "  cannot be empty.","Invalid entry.",
              System.Windows.Forms.MessageBoxButtons.OK,
              System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
            else
            {
             tmpRemoteDir = this.secondTextBoxOnGroupBox.Text;
             // Index 1 (P2PChain) is refused for listing. Every other index, including an
             // unselected box that leaves the protocol empty, is passed on.
             if(this.protocolBox.SelectedIndex == 1)
              System.Windows.Forms.MessageBox.Show("TCP-CHAIN is an unsupported protocol as yet for listing remote files. Please select another protocol ","Invalid entry.",
               System.Windows.Forms.MessageBoxButtons.OK,
               System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
             else
             {
              tmpList = cyvilix.admin.common.RemoteEndPointHandler.GetInstance().getActiveListCollection();
              if(firstRadioButtonOnSelectionGroupBox.Checked)
              {
               tmpList = cyvilix.admin.common.RemoteEndPointHandler.GetInstance().getActiveListCollection();
               if(tmpList == null || tmpList.Count == 0)
               {
                AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
                System.Windows.Forms.MessageBox.Show("Active tab is empty. Task will not be executed.");
                return;
               }
              }
              else
              {
               if(ActiveAgentListBox.SelectedItems.Count == 0)
               {
                AgentViewTabControl.SelectedIndex = this.ActiveAgentTabIndex;
                System.Windows.Forms.MessageBox.Show("You must make a selection from the Active Agents tab before this operation.","Item not selected",
                 System.Windows.Forms.MessageBoxButtons.OK,
                 System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
                return;
               }
               tmpList = System.Collections.ArrayList.Adapter(ActiveAgentListBox.SelectedItems);
              }
              // The prefix is the last segment of the remote folder plus ticks: "C:\logs\app"
              // gives "app_" followed by ticks. With no separator, LastIndexOf returns -1 and +1
              // makes the whole text the segment. A trailing separator leaves an empty segment, so
              // the prefix starts with "_". On Windows DirectorySeparatorChar is '\', so '/' is
              // not split on.
              string tmpFilePrefix = tmpRemoteDir.Substring(tmpRemoteDir.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1) + "_" + 
               System.DateTime.Now.Ticks; 
              cyvilix.admin.common.TaskHandler.GetInstance().AddListFilesCommandTask(tmpFilePrefix,tmpRemoteDir ,tmpProtocol,tmpList);
              clearInputGroupBox();
             }
            }
           }
           else
            if(inputGroupBox.Text.Equals("add a host"))
            {
             // The All tab is brought forward first so the result is visible. The typed name is
             // upper-cased and then converted to a RemoteEndPoint. Its Hostname may differ from
             // the typed text, in which case the message names both as an alias pair.
             AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
             string tmpHost = this.thirdTextBoxOnGroupBox.Text;
             tmpHost = tmpHost.ToUpper();
             // Empty input adds nothing but still clears the inputs below.
             if(tmpHost.Length > 0)
             {
              string addHostName = ((cyvilix.common.RemoteEndPoint)tmpHost).Hostname;
              if(AllAgentListBox.Items.Contains(addHostName))
               if(addHostName == tmpHost)
                logText(tmpHost + " is already listed in the list of hosts");
               else
                logText(tmpHost + " or its alias " + addHostName + " is already listed in the list of hosts");
              else
               AllAgentListBoxAdd(tmpHost,true);
             }

             inputGroupBox.Visible = true;
             clearInputGroupBox();
            }
            else
             if(inputGroupBox.Text.Equals("remote control windows services"))
             {
              // Acts only on the highlighted All-tab entries; this branch has no all-entries
              // option. The second box holds the service name, and the first and second action
              // radios become the true and false start/stop argument, as in the LorleNex calls
              // above.
              AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
              if(AllAgentListBox.SelectedItems.Count == 0)
              {
               AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
               System.Windows.Forms.MessageBox.Show("You must make a selection from the All Agents tab before this operation.","Item not selected",
     System.Windows.Forms.MessageBoxButtons.OK,
     System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);


              }
              else
              {
               string[] serviceModificationList = copyList(this.AllAgentListBox.SelectedItems);
               if(firstRadioButtonOnGroupBox.Checked)
                cyvilix.admin.common.RemoteServiceController.manageRemoteServiceAll(serviceModificationList,this.secondTextBoxOnGroupBox.Text,true);
               else
                if(secondRadioButtonOnGroupBox.Checked)
                 cyvilix.admin.common.RemoteServiceController.manageRemoteServiceAll(serviceModificationList,this.secondTextBoxOnGroupBox.Text,false);
               // Runs even when neither action radio is checked, so the inputs are cleared with
               // nothing sent.
               clearInputGroupBox();
              }
             }
             else
              if(inputGroupBox.Text.Equals("remote process control"))
              {
               AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
               if(AllAgentListBox.SelectedItems.Count == 0)
               {
                AgentViewTabControl.SelectedIndex = this.AllAgentTabIndex;
                System.Windows.Forms.MessageBox.Show("You must make a selection from the All Agents tab before this operation.","Item not selected",
                 System.Windows.Forms.MessageBoxButtons.OK,
                 System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);


               }
               else
               {
                // The second and third boxes go unchanged to createRemoteProcess or
                // endRemoteProcess. As with services, the inputs are cleared even if neither radio
                // is checked.
                string[] processModificationList = copyList(this.AllAgentListBox.SelectedItems);
                if(firstRadioButtonOnGroupBox.Checked)
                 cyvilix.admin.common.RemoteServiceController.createRemoteProcess(processModificationList,this.secondTextBoxOnGroupBox.Text,
                  this.thirdTextBoxOnGroupBox.Text);
                else
                 if(secondRadioButtonOnGroupBox.Checked)
                  cyvilix.admin.common.RemoteServiceController.endRemoteProcess(processModificationList,this.secondTextBoxOnGroupBox.Text, 
                   this.thirdTextBoxOnGroupBox.Text);
                clearInputGroupBox();
               }
              }
              else
               if(inputGroupBox.Text.Equals("add a subnet to ping"))
               {
                string ip = this.secondTextBoxOnGroupBox.Text;
                string subnetfilter = this.thirdTextBoxOnGroupBox.Text;
                // Only exact emptiness is refused; the text is not parsed as an address or mask
                // here, and a space counts as input.
                if (ip == string.Empty || subnetfilter == string.Empty)
                {
                  System.Windows.Forms.MessageBox.Show("Either IP or Subnet is empty","Invalid Entry",
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
                  logText("Either IP or Subnet is empty");
                }
                else
                {
                  // The return value tells a new entry from one already listed. Either way a ping
                  // run starts right after, unless pinging is switched off in XmlAdminConfig.
                  if(cyvilix.admin.common.XmlAdminConfig.AddIPAndMask(ip, subnetfilter))
                    logText("IP and Subnet added successfully to the Ping List");
                  else
                    logText("IP and Subnet are already in the list");

                  if(cyvilix.admin.common.XmlAdminConfig.DisablePing)
                    System.Windows.Forms.MessageBox.Show("You have disabled Pinging/AutoDisovery. Please enable it by checking \"Server-Admin->Auto Discover Hosts\" to discover hosts in the added subnet.","Ping Disabled",
                     System.Windows.Forms.MessageBoxButtons.OK,
                     System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
                  else
                    PingMonitor.ping();
                }
               }
               else
                if(inputGroupBox.Text.Equals("configure transports")) //configure transports
                {
                 string mcaddress = this.secondTextBoxOnGroupBox.Text;
                 string mcport = this.thirdTextBoxOnGroupBox.Text;
                 string hostlisteningport = this.firstTextBoxOnGroupBox.Text;
                 int nMcPort = 0;
                 int nHostListeningPort = 0;

                 // Convert.ToInt32 throws FormatException on empty or non-numeric text and
                 // OverflowException beyond the int range. Those errors and the two range checks
                 // below all end in the same warning and an early return, so nothing is saved.
                 // Valid ports run from 1 to 65535; for example "0" or "70000" is refused.
                 try
                 {
                  nMcPort = System.Convert.ToInt32(mcport);
                  nHostListeningPort = System.Convert.ToInt32(hostlisteningport);

                  if (mcaddress == string.Empty || nMcPort <= 0 || nHostListeningPort<= 0)
                   throw new System.Exception("Either IP or Port is empty");
                  if (nMcPort > 65535 || nHostListeningPort > 65535)
                   throw new System.Exception("Port number cannot be greater than 65535");
                 }
                 catch(System.Exception myException)
                 {
                  System.Windows.Forms.MessageBox.Show(myException.Message,"Invalid Entry",
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Exclamation,System.Windows.Forms.MessageBoxDefaultButton.Button3);
                  return;
                 }

                 // Only a Yes writes the three settings. No leaves the stored values unchanged and
                 // the inputs as typed.
                 if(System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show("XConsole and all agents have to be manually restarted after these changes take effect.\nContinue?","cyviLix XConsole",System.Windows.Forms.MessageBoxButtons.YesNo))
                 {
                  cyvilix.admin.common.XmlAdminConfig.HostListeningPort = nHostListeningPort;
                  cyvilix.admin.common.XmlAdminConfig.McastAddress = mcaddress;
                  cyvilix.admin.common.XmlAdminConfig.McastPort = nMcPort;
                 }
                }
      }

  /// <summary>
  /// Empties only the three text boxes. The radio buttons, protocol box and file-type box keep
  /// their state for the next submit.
  /// </summary>
  public void clearInputGroupBox()
  {
   this.firstTextBoxOnGroupBox.Clear();
   this.secondTextBoxOnGroupBox.Clear();
   this.thirdTextBoxOnGroupBox.Clear();
  }


  /// <summary>
  /// The one-argument form always forces display of the name as given.
  /// </summary>
  public void AllAgentListBoxAdd(string s)
  {
   AllAgentListBoxAdd(s,true);
  }

  /// <summary>
  /// Adds a host to the All tab, registers it with RemoteEndPointHandler and XmlAdminConfig, and
  /// shows it as Offline unless it is already Offline or Active. Loopback names are refused after
  /// upper-casing, so "localhost" is caught as well; other names for the local machine are not.
  /// </summary>
  public void AllAgentListBoxAdd(string host,bool forceDisplay)
  {
   host = host.ToUpper();
   if(host == "LOCALHOST" || host == "127.0.0.1")
    cyvilix.common.Log.Message("QuabeRel::AllAgentListBoxAdd : Not adding " + host);
   else
   {
    string name;
    // With forceDisplay the duplicate check uses the upper-cased text. Without it, the check uses
    // the converted Hostname, so an alias of a listed host is caught here.
    if(forceDisplay)
     name = host;
    else
     name = ((cyvilix.common.RemoteEndPoint)host).Hostname;

    if(AllAgentListBox.Items.Contains(name))
     return;

    cyvilix.admin.common.RemoteEndPointHandler.GetInstance().AddRemoteClient(host,forceDisplay);

    // Whatever forceDisplay was, the name written to the lists and to the config is the converted
    // Hostname.
    name = ((cyvilix.common.RemoteEndPoint)host).Hostname;
    AllAgentListBox.Items.Add(name);
    cyvilix.admin.common.XmlAdminConfig.AddHost(name);

    // A new name goes to Offline only when it is in neither status list, so a host already seen as
    // active is not shown twice.
    if(!OfflineAgentListBox.Items.Contains(name) && !ActiveAgentListBox.Items.Contains(name))
     OfflineAgentListBox.Items.Add(name);

   }
  }


  /// <summary>
  /// Clears only the All tab; the Active and Offline lists and RemoteEndPointHandler are left as
  /// they are.
  /// </summary>
  public void AllAgentListBoxClear()
  {
   AllAgentListBox.Items.Clear();
  }


  /// <summary>
  /// Moves a host to Active. The name is converted first, taken out of Offline if present, and
  /// added to Active only once, so repeated add events make no duplicates.
  /// </summary>
  public void ActiveAgentListBoxAdd(string input)
  {
   string name = ((cyvilix.common.RemoteEndPoint)input).Hostname;

   if(this.OfflineAgentListBox.Items.Contains(name))
    this.OfflineAgentListBox.Items.Remove(name);

   if(!this.ActiveAgentListBox.Items.Contains(name))
    this.ActiveAgentListBox.Items.Add(name);
  }

  public void ActiveAgentListBoxClear()
  {
   ActiveAgentListBox.Items.Clear();
  }

  /// <summary>
  /// Moves a host back to Offline only if it was in Active and RemoteEndPointHandler still has its
  /// endpoint. A name not in Active is ignored, and unlike the add path the text is matched as
  /// given, without conversion.
  /// </summary>
  public void ActiveAgentListBoxRemove(string s)
  {
   if(this.ActiveAgentListBox.Items.Contains(s))
   {
    this.ActiveAgentListBox.Items.Remove(s);
    if(cyvilix.admin.common.RemoteEndPointHandler.GetInstance().Exists((cyvilix.common.RemoteEndPoint)s) && 
     !this.OfflineAgentListBox.Items.Contains(s))
     this.OfflineAgentListBox.Items.Add(s);
   }
  }

  /// <summary>
  /// EventArgs.Empty means clear Active. Any other argument is cast to ListEventArgs, whose IsAdd
  /// picks add or remove by the endpoint's Hostname, so another EventArgs type would throw
  /// InvalidCastException. Clearing Active does not return names to Offline.
  /// </summary>
  public void ActiveListChanged(object sender, System.EventArgs e)
  {
   if(e.Equals(System.EventArgs.Empty))
    ActiveAgentListBoxClear();
   else
    if(((cyvilix.admin.common.ListEventArgs)e).IsAdd)
     ActiveAgentListBoxAdd(((cyvilix.admin.common.ListEventArgs)e).remoteEP.Hostname);
    else
     ActiveAgentListBoxRemove(((cyvilix.admin.common.ListEventArgs)e).remoteEP.Hostname);
  }

  public void OfflineAgentListBoxAdd(string s)
  {
   // Offline is reached only by way of removal from Active, so for a name that is not in Active
   // this call has no effect.
   ActiveAgentListBoxRemove(s);
  }

  public void OfflineAgentListBoxClear()
  {
   OfflineAgentListBox.Items.Clear();
  }

  /// <summary>
  /// Hit-tests the pointer against each listed button's rectangle in turn, and the first match sets
  /// its hint. A point over any other part of the toolbar resets the plain status text.
  /// </summary>
  public void ToolBarMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
  {
   if(homeButton.Rectangle.Contains(new System.Drawing.Point(e.X,e.Y)))
    messageStatusBarPanel.Text = "Server running.\t\tClick to go to the Home Page";
   else if(pingNetworkButton.Rectangle.Contains(new System.Drawing.Point(e.X,e.Y)))
    messageStatusBarPanel.Text = "Server running.\t\tAuto discover hosts by pinging the subnets configured";
   else if(agentStartButton.Rectangle.Contains(new System.Drawing.Point(e.X,e.Y)))
    messageStatusBarPanel.Text = "Server running.\t\tStart or Stop remote agent";
   else if(uploadFileCopyButton.Rectangle.Contains(new System.Drawing.Point(e.X,e.Y)))
    messageStatusBarPanel.Text = "Server running.\t\tCopy files to multiple remote locations";
   else if(softwareInstallByAgentButton.Rectangle.Contains(new System.Drawing.Point(e.X,e.Y)))
    messageStatusBarPanel.Text = "Server running.\t\tInstall or UnInstall Sofware on multiple remote locations using cyviLix Agents";
   else if(softwareInstallByWMIButton.Rectangle.Contains(new System.Drawing.Point(e.X,e.Y)))
    messageStatusBarPanel.Text = "Server running.\t\tInstall/UnInstall Software using the Windows Management and Instrumentation (WMI)";
   else if(monitorButton.Rectangle.Contains(new System.Drawing.Point(e.X,e.Y)))
    messageStatusBarPanel.Text = "Server running.\t\tView Task Reports for jobs already submitted";
   else
    messageStatusBarPanel.Text = "Server running.";
  }

  public void ToolBarMouseExit(object sender, System.EventArgs e)
  {
   messageStatusBarPanel.Text = "Server running.";

  }

  /// <summary>
  /// Maps the clicked button's position in toolbar.Buttons to a handler; indices without a case do
  /// nothing. sender is replaced by the matching button or menu item before the call, except for
  /// remote copy, which receives the toolbar's own sender.
  /// </summary>
  public void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
  {
   int index = toolBar.Buttons.IndexOf(e.Button);
   switch(index)
   {
    case 0: 
     sender = homeButton;
     OnHome(sender, e);
     break;
    case 2:
     sender = AdminPingNetworkMenu;
     OnAdminPingNetwork(sender, e);
     // Resets the status bar, which would otherwise keep the hover hint. Every case except Home
     // does this.
     this.messageStatusBarPanel.Text = "Server running.";
     break;
    case 4: 
     sender = agentStartButton;
     OnAgentManage(sender,e);
     this.messageStatusBarPanel.Text = "Server running.";
     break;
    case 6: 
     OnRemoteCopyExecute(sender, e);
     this.messageStatusBarPanel.Text = "Server running.";
     break;
    case 8:
     sender = softwareInstallByAgentButton;
     OnRemoteInstallExecute(sender,e);
     this.messageStatusBarPanel.Text = "Server running.";
     break;
    // Both install buttons call OnRemoteInstallExecute and differ only in the sender passed.
    case 9:
     sender = softwareInstallByWMIButton;
     OnRemoteInstallExecute(sender,e);
     this.messageStatusBarPanel.Text = "Server running.";
     break;
    case 11:
     sender = monitorButton;
     OnMonitorTaskMenuClick(sender, e);
     this.messageStatusBarPanel.Text = "Server running.";
     break;

   }

  }

  /// <summary>
  /// Hides the input, report and tree views and shows the info box with only its third label
  /// visible, filled with the manual agent install steps.
  /// </summary>
  private void OnInstallAgentManual(object sender, System.EventArgs e)
  {    
   inputGroupBox.Visible = false;
   infoGroupBox.Visible = true;
   reportGroupBox.Visible = false;
   taskReportTree.Visible = false;

   firstLabelOnInfoGroupBox.Visible = false;
   secondLabelOnInfoGroupBox.Visible = false;
   firstLinkOnInfoGroupBox.Visible = false;
   thirdLabelOnInfoGroupBox.Text = "Agents can be installed manually by copying required files to the remote host and executing the installation locally on the remote host.  The required files are all located in \"<cyvilix root directory>\\XConsole\\CA\" where <cyvilix root directory> is the installation root directory.  The default location of these files is \"C:\\Program Files\\cyviLix Technologies\\XConsole\\CA\".  Follow these steps to install the Agent:\n1. Copy the files draveNex.msi , netfx1.cab , netfx1.msi to the same directory on the remote computer.\n2. Double click on netfx1.msi and complete the installation of .NET.\n3. Double click on the draveNex.msi file to install the agent.\n\nOnce the agent is installed, the windows service \"LorleNex\" should have automatically started on the remote host.  Ping the network again on XConsole by clicking on menu item \"Server-Admin->Ping Network\".  This service is set to run in automatic mode and will start automatically as \"LorleNex\" after every reboot.  Once LorleNex is running on a remote host, the host's name should show up as \"active\" in XConsole.";
   this.thirdLabelOnInfoGroupBox.Visible = true;
  }

  /// <summary>
  /// Uses the same layout as OnInstallAgentManual, with the manual uninstall steps in the third
  /// label.
  /// </summary>
  private void OnUnInstallAgentManual(object sender, System.EventArgs e)
  {    
   inputGroupBox.Visible = false;
   infoGroupBox.Visible = true;
   reportGroupBox.Visible = false;
   taskReportTree.Visible = false;

   firstLabelOnInfoGroupBox.Visible = false;
   secondLabelOnInfoGroupBox.Visible = false;
   firstLinkOnInfoGroupBox.Visible = false;
   thirdLabelOnInfoGroupBox.Text = "Agents can be uninstalled manually by opening the control panel on the remote host by clicking on Start->Control Panel.  Open the Add/Remove programs and look for software \"cyviLix Multicast Client Agent\". Simply double-click to remove this item.";
   thirdLabelOnInfoGroupBox.Visible = true;
  }
 }
}
