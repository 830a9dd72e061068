/*
 * Sets up one shared input panel for each remote task and starts host queries against the agents
 * picked in the All list. Each setup handler hides the report views, relabels and shows only the
 * generic labels, text boxes, radio buttons and combo boxes that its task needs, and selects the
 * agent tab the user should pick receivers from. Some of the captions written to inputGroupBox are
 * later compared, as exact strings, by the browse handlers to choose which dialog to open and
 * which text box to fill. The query handlers skip the panel: they copy the selected All-list items
 * into a string array and pass it to RemoteServiceController. Handlers for tasks that go through
 * the agent server stop with a warning while _serverRunning is false.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Management;

using com.cyvilix.common;
using com.cyvilix.admin.common;

namespace com.cyvilix.admin.commongui
{
	public partial class QuabeRel : System.Windows.Forms.Form, com.cyvilix.common.WMIGetID, com.cyvilix.common.GUILogInterface
	{
    /// <summary>
    /// Shared by six senders: the agent install and uninstall menu items, the agent install button,
    /// the WMI install and uninstall menu items and the WMI install button. The sender's identity
    /// picks the caption, the fields left visible, the agent tab and the action that starts
    /// checked. Everything is first set to the full install layout, and later branches hide or
    /// relabel parts of it.
    /// </summary>
    private void OnRemoteInstallExecute(object sender, System.EventArgs e)
    {
      // Only the agent-based install and uninstall paths need the running server. The WMI paths
      // pass through even when the server is stopped.
      if (sender.Equals(InstallSoftwareCyvilixMenuItem) ||
        sender.Equals(UnInstallSoftwareCyvilixMenuItem) ||
        sender.Equals(softwareInstallByAgentButton))
      {
        // Returning here leaves the panel exactly as it was, so a stopped server does not wipe the
        // user's current input.
        if (!_serverRunning)
        {
          MessageBox.Show("Please start server.", "Server not running.",
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

          return;
        }
      }      
      
      // Both task radio buttons are cleared here so that the last step of this method leaves
      // exactly one of them checked.
      secondRadioButtonOnSelectionGroupBox.Select();
      firstRadioButtonOnGroupBox.Checked = false;
      secondRadioButtonOnGroupBox.Checked = false;
      
      // The report views stay enabled but are hidden while the input panel occupies the form.
      taskReportTree.Enabled = true;
      taskReportTree.Visible = false;
      reportGroupBox.Enabled = true;
      reportGroupBox.Visible = false;
      infoGroupBox.Visible = false;

      // The receiver box and the Submit and Clear buttons are hidden during the rebuild and shown
      // again further down, once every field has been set for the chosen sender.
      selectionGroupBox.Visible = false;
      selectionGroupBox.Enabled = true;
      submitButtonOnGroupBox.Visible = false;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Visible = false;
      clearButtonOnGroupBox.Enabled = true;

      firstLabelOnGroupBox.Visible = false;
      firstTextBoxOnGroupBox.Visible = false;

      secondLabelOnGroupBox.Visible = true;
      secondTextBoxOnGroupBox.Visible = true;

      inputGroupBox.Visible = true;
      inputGroupBox.Enabled = true;

      selectionGroupBox.Text = "receivers";

      // Index 1 is what the install browse handler maps to the msi filter, and index 0 to the exe
      // filter, so the file dialog opens on msi files by default.
      installFileTypeBox.SelectedIndex = 1;
      installFileTypeBox.Enabled = true;
      installFileTypeBox.Visible = true;
      installFileTypeLabel.Enabled = true;
      installFileTypeLabel.Visible = true;
      
      // The second field carries the quiet install arguments and is prefilled with "/Q". The
      // branches below hide it again for every sender except the agent install ones.
      secondLabelOnGroupBox.Visible = true;
      secondLabelOnGroupBox.Text = "Quiet Install Arguments";
      secondTextBoxOnGroupBox.Visible = true;
      secondTextBoxOnGroupBox.Text = "/Q";

      firstRadioButtonOnGroupBox.Enabled = true;
      firstRadioButtonOnGroupBox.Visible = true;
      firstRadioButtonOnGroupBox.Text = "install";
      secondRadioButtonOnGroupBox.Enabled = true;
      secondRadioButtonOnGroupBox.Visible = true;
      secondRadioButtonOnGroupBox.Text = "uninstall";

      protocolBox.Enabled = true;
      protocolBox.Visible = true;
      protocolBox.SelectedIndex = 0;
      protocolLabel.Enabled = true;
      protocolLabel.Visible = true;

      // The third text box is where OnCsvBrowseDialogOpenClick writes the chosen file, so it is
      // emptied on every switch to this task.
      thirdLabelOnGroupBox.Text = "Location of Software";
      thirdLabelOnGroupBox.Enabled = true;
      thirdLabelOnGroupBox.Visible = true;      
      thirdTextBoxOnGroupBox.Text = "";
      thirdTextBoxOnGroupBox.Enabled = true;
      thirdTextBoxOnGroupBox.Visible = true;
      firstBrowseButton.Visible = false;
      secondBrowseButton.Visible = false;
      thirdBrowseButton.Enabled = true;
      thirdBrowseButton.Visible = true;

      this.selectionGroupBox.Visible = true;
      selectionGroupBox.Enabled = true;
      // The caption text must stay identical to the string tested in OnCsvBrowseDialogOpenClick,
      // or the install browse button stops opening a dialog.
      if (sender.Equals(InstallSoftwareCyvilixMenuItem) ||
        sender.Equals(UnInstallSoftwareCyvilixMenuItem) ||
        sender.Equals(softwareInstallByAgentButton))
      {
        inputGroupBox.Text = "cyviLix install/uninstall";        
        firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
        protocolBox.SelectedIndex = 0;
      }

      // WMI senders get their own caption, which the browse handler also matches. For WMI
      // uninstall the protocol and argument fields are hidden and the third field asks for a
      // software name instead of a path.
      if ((sender.Equals(InstallSoftwareWMIMenuItem) ||
        sender.Equals(UnInstallSoftwareWMIMenuItem) ||
        sender.Equals(softwareInstallByWMIButton)))
      {
        firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";
        inputGroupBox.Text = "WMI install/uninstall";

        if (sender.Equals(UnInstallSoftwareWMIMenuItem))
        {
          protocolBox.Visible = false;
          protocolBox.Enabled = true;
          protocolLabel.Enabled = true;
          protocolLabel.Visible = false;

          secondLabelOnGroupBox.Visible = false;
          secondTextBoxOnGroupBox.Visible = false;
          thirdLabelOnGroupBox.Text = "Name of Software";
        }
      }
      
      // Only agent install (menu item or button) keeps the full layout and switches to the Active
      // tab. Every other sender takes the else branch. For example, InstallSoftwareWMIMenuItem
      // gets the WMI caption, then loses the file type and argument fields, its third label
      // becomes "Name of Software" and the All tab is selected.
      if (sender.Equals(InstallSoftwareCyvilixMenuItem) ||
        sender.Equals(softwareInstallByAgentButton))
        this.AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex;
      else
      {
        firstLabelOnGroupBox.Visible = false;
        firstTextBoxOnGroupBox.Visible = false;
        
        installFileTypeLabel.Visible = false;
        installFileTypeBox.Visible = false;
        
        secondLabelOnGroupBox.Visible = false;
        secondTextBoxOnGroupBox.Visible = false;
        
        thirdLabelOnGroupBox.Text = "Name of Software";
        this.AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      }
      
      firstRadioButtonOnSelectionGroupBox.Text = "all hosts";
      submitButtonOnGroupBox.Visible = true;
      clearButtonOnGroupBox.Visible = true;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Enabled = true;
      // The uninstall menu items start on "uninstall" (the second radio button). Every install
      // sender, including both buttons, starts on "install".
      if (sender.Equals(UnInstallSoftwareWMIMenuItem) ||
        sender.Equals(UnInstallSoftwareCyvilixMenuItem))
        secondRadioButtonOnGroupBox.Checked = true;
      else
        firstRadioButtonOnGroupBox.Checked = true;
    }

		/// <summary>
		/// Only ListFilesCyvilixMenuItem needs the running server. Any other sender reaches the
		/// panel setup even while _serverRunning is false.
		/// </summary>
		private void OnListFilesExecute(object sender, System.EventArgs e)
    {
      if (sender.Equals(ListFilesCyvilixMenuItem) && !_serverRunning)
      {
        MessageBox.Show("Please start server.", "Server not running.",
          MessageBoxButtons.OK, 
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        return;
      }

      secondRadioButtonOnSelectionGroupBox.Select();
      // Listing files has no action to choose, so both task radio buttons are hidden rather than
      // relabeled.
      firstRadioButtonOnGroupBox.Visible = false;
      secondRadioButtonOnGroupBox.Visible = false;
      
      taskReportTree.Enabled = true;
      taskReportTree.Visible = false;
      reportGroupBox.Enabled = true;
      reportGroupBox.Visible = false;
      infoGroupBox.Visible = false;
      selectionGroupBox.Visible = false;
      selectionGroupBox.Enabled = true;
      submitButtonOnGroupBox.Visible = false;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Visible = false;
      clearButtonOnGroupBox.Enabled = true;

      firstLabelOnGroupBox.Visible = false;
      firstTextBoxOnGroupBox.Visible = false;
      thirdLabelOnGroupBox.Visible = false;
      thirdTextBoxOnGroupBox.Visible = false;

      inputGroupBox.Visible = true;
      inputGroupBox.Enabled = true;

      selectionGroupBox.Text = "receivers";

      // The file type and protocol boxes are reset to their default indexes but kept hidden,
      // because listing takes no installer or protocol.
      installFileTypeBox.SelectedIndex = 1;
      installFileTypeBox.Enabled = true;
      installFileTypeBox.Visible = false;
      installFileTypeLabel.Visible = false;

      protocolBox.Visible = false;
      protocolBox.SelectedIndex = 0;
      protocolLabel.Visible = false;
            
      // The second text box holds the remote directory. OnRemoteDirBrowseDialogOpenClick fills it
      // when the caption is "list remote files".
      secondLabelOnGroupBox.Text = "Remote Directory";
      secondLabelOnGroupBox.Enabled = true;
      secondLabelOnGroupBox.Visible = true;
      secondTextBoxOnGroupBox.Text = "";
      secondTextBoxOnGroupBox.Enabled = true;
      secondTextBoxOnGroupBox.Visible = true;
      firstBrowseButton.Visible = false;
      secondBrowseButton.Visible = false;
      thirdBrowseButton.Enabled = true;
      thirdBrowseButton.Visible = false;

      selectionGroupBox.Visible = true;
      selectionGroupBox.Enabled = true;
      firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";
      // This caption must match the string in OnRemoteDirBrowseDialogOpenClick for the remote
      // folder dialog to open.
      inputGroupBox.Text = "list remote files";
      firstRadioButtonOnSelectionGroupBox.Text = "all hosts";
      submitButtonOnGroupBox.Visible = true;
      clearButtonOnGroupBox.Visible = true;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Enabled = true;
      
      // The panel ends on the Active agent tab, while the selection label text names the All tab.
      this.AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex;
    }

		private void OnRemoteControlExecute(object sender, System.EventArgs e)
    {
      taskReportTree.Enabled = true;
      taskReportTree.Visible = false;
      reportGroupBox.Enabled = true;
      reportGroupBox.Visible = false;
      infoGroupBox.Visible = false;

      MessageBox.Show("Implement me!!",
        "Warning : No Implementation",
        MessageBoxButtons.OK,
        MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
    }

		private void OnAllAgentTabClick(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// The path is rebuilt from CyvilixHome on every click, so repeated clicks do not keep
    /// appending to the previous value. For a home of D:\cx it becomes D:\cx\help\XConsole.chm,
    /// which Help.ShowHelp then opens with this form as parent.
    /// </summary>
    private void OnHelpTopicsClick(object sender, System.EventArgs e)
    {
      helpFileDir = CyvilixConstants.CyvilixHome;
      this.helpFileDir += Path.DirectorySeparatorChar +
        "help" + Path.DirectorySeparatorChar +
        "XConsole.chm";
      Help.ShowHelp(this, helpFileDir);
    }

		/// <summary>
		/// A new AboutForm is created on each click and shown modally, owned by this form, so this
		/// form stays blocked until the dialog closes.
		/// </summary>
		private void OnHelpAboutMenuClick(object sender, System.EventArgs e)
    {
      helpAboutForm = new AboutForm();
      helpAboutForm.ShowDialog(this);
    }

    /// <summary>
    /// Disk queries skip the server check. The All tab is shown first so the user can see the list
    /// whose selection is checked. An empty selection raises a warning and sends nothing; otherwise
    /// copyList turns the selected items into host IDs for queryDisk.
    /// </summary>
    private void OnDiskQueryExecute(object sender, System.EventArgs e)
    {
      AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      if (AllAgentListBox.SelectedItems.Count == 0)
      {
        AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
        MessageBox.Show(
          "You must make a selection from the All Agents tab before this operation.",
          "Item not selected", 
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        return;
      }

      string[] hostIDs = copyList(AllAgentListBox.SelectedItems);
      RemoteServiceController.queryDisk(hostIDs);
   }


    /// <summary>
    /// Requires the running server. The panel asks for one service name and offers start or stop,
    /// with start checked by default. The third field is hidden because a service needs only one
    /// name.
    /// </summary>
    private void OnRemoteControlServiceExecute(object sender, System.EventArgs e)
    {
      if (!_serverRunning)
      {
        MessageBox.Show("Please start server.", "Server not running.",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        return;
      }

      inputGroupBox.Text = "remote control windows services";

      taskReportTree.Enabled = true;
      taskReportTree.Visible = false;
      reportGroupBox.Enabled = true;
      reportGroupBox.Visible = false;
      infoGroupBox.Visible = false;
      selectionGroupBox.Visible = false;
      selectionGroupBox.Enabled = true;
      submitButtonOnGroupBox.Visible = false;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Visible = false;
      clearButtonOnGroupBox.Enabled = true;

      firstLabelOnGroupBox.Visible = false;
      firstTextBoxOnGroupBox.Visible = false;
      thirdLabelOnGroupBox.Visible = false;
      thirdTextBoxOnGroupBox.Visible = false;

      installFileTypeBox.Visible = false;
      protocolBox.Visible = false;

      installFileTypeLabel.Visible = false;
      protocolLabel.Visible = false;
      firstBrowseButton.Visible = false;
      secondBrowseButton.Visible = false;
      thirdBrowseButton.Visible = false;

      inputGroupBox.Visible = true;
      inputGroupBox.Enabled = true;

      selectionGroupBox.Text = "receivers";
      secondLabelOnGroupBox.Visible = true;
      secondLabelOnGroupBox.Text = "Service Name";
      secondTextBoxOnGroupBox.Visible = true;
      secondTextBoxOnGroupBox.Text = "";

      firstRadioButtonOnGroupBox.Visible = true;
      firstRadioButtonOnGroupBox.Text = "start";
      firstRadioButtonOnGroupBox.Checked = true;
      secondRadioButtonOnGroupBox.Visible = true;
      secondRadioButtonOnGroupBox.Text = "stop";

      firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";

      this.AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      firstRadioButtonOnSelectionGroupBox.Text = "all hosts";
      submitButtonOnGroupBox.Visible = true;
      clearButtonOnGroupBox.Visible = true;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Enabled = true;
      // Focus is called only after the text box has been made visible; a hidden control cannot
      // take focus, so the call would have no effect earlier.
      secondTextBoxOnGroupBox.Focus();
    }
    
    /// <summary>
    /// Requires the running server. The second field takes the remote executable and the third its
    /// quiet run arguments, both emptied each time, and "create" starts checked over "terminate".
    /// </summary>
    private void OnRemoteControlProcessExecute(object sender, System.EventArgs e)
    {
      if (!_serverRunning)
      {
        MessageBox.Show("Please start server.", "Server not running.",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        return;
      }

      inputGroupBox.Text = "remote process control";

      taskReportTree.Enabled = true;
      taskReportTree.Visible = false;
      reportGroupBox.Enabled = true;
      reportGroupBox.Visible = false;
      infoGroupBox.Visible = false;
      selectionGroupBox.Visible = false;
      selectionGroupBox.Enabled = true;
      submitButtonOnGroupBox.Visible = false;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Visible = false;
      clearButtonOnGroupBox.Enabled = true;

      firstLabelOnGroupBox.Visible = false;
      firstTextBoxOnGroupBox.Visible = false;

      installFileTypeBox.Visible = false;
      protocolBox.Visible = false;

      installFileTypeLabel.Visible = false;
      protocolLabel.Visible = false;
      firstBrowseButton.Visible = false;
      secondBrowseButton.Visible = false;
      thirdBrowseButton.Visible = false;

      inputGroupBox.Visible = true;
      inputGroupBox.Enabled = true;

      selectionGroupBox.Text = "receivers";
      secondLabelOnGroupBox.Visible = true;
      secondLabelOnGroupBox.Text = "Remote Executable";
      secondTextBoxOnGroupBox.Visible = true;
      secondTextBoxOnGroupBox.Text = "";
      thirdLabelOnGroupBox.Visible = true;
      thirdLabelOnGroupBox.Text = "Quiet Run Arguments";
      thirdTextBoxOnGroupBox.Visible = true;
      thirdTextBoxOnGroupBox.Text = String.Empty;

      firstRadioButtonOnGroupBox.Enabled = true;
      firstRadioButtonOnGroupBox.Visible = true;
      firstRadioButtonOnGroupBox.Text = "create";
      firstRadioButtonOnGroupBox.Checked = true;
      secondRadioButtonOnGroupBox.Enabled = true;
      secondRadioButtonOnGroupBox.Visible = true;
      secondRadioButtonOnGroupBox.Text = "terminate";

      firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";

      this.AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      firstRadioButtonOnSelectionGroupBox.Text = "all hosts";
      submitButtonOnGroupBox.Visible = true;
      clearButtonOnGroupBox.Visible = true;
      submitButtonOnGroupBox.Enabled = true;
      clearButtonOnGroupBox.Enabled = true;
      // Focus goes to the executable field last, after every control on the panel is visible.
      secondTextBoxOnGroupBox.Focus();
    }

    /// <summary>
    /// Same flow as the disk query: show the All tab, warn and stop when nothing is selected,
    /// otherwise pass the copied host IDs to queryService.
    /// </summary>
    private void OnServiceQueryExecute(object sender, System.EventArgs e)
    {
      AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      if (AllAgentListBox.SelectedItems.Count == 0)
      {
        AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
        MessageBox.Show(
          "You must make a selection from the All Agents tab before this operation.",
          "Item not selected", 
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        return;
      }

      string[] hostIDs = copyList(AllAgentListBox.SelectedItems);
      RemoteServiceController.queryService(hostIDs);
    }

    /// <summary>
    /// Same selection check as the other queries. The copied host IDs go to queryInstalledSoftware.
    /// </summary>
    private void OnInstalledSoftwareQueryExecute(object sender, System.EventArgs e)
    {
      AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      if (AllAgentListBox.SelectedItems.Count == 0)
      {
        AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
        MessageBox.Show(
          "You must make a selection from the All Agents tab before this operation.",
          "Item not selected",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        return;
      }

      string[] hostIDs = copyList(AllAgentListBox.SelectedItems);
      RemoteServiceController.queryInstalledSoftware(hostIDs);
    }

    /// <summary>
    /// Same selection check as the other queries. The copied host IDs go to queryInstalledHotFixes.
    /// </summary>
    private void OnInstalledHotFixesQueryExecute(object sender, System.EventArgs e)
    {
      AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      if (AllAgentListBox.SelectedItems.Count == 0)
      {
        AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
        MessageBox.Show(
          "You must make a selection from the All Agents tab before this operation.",
          "Item not selected",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        return;
      }

      string[] hostIDs = copyList(AllAgentListBox.SelectedItems);
      RemoteServiceController.queryInstalledHotFixes(hostIDs);
    }
    
    /// <summary>
    /// Same selection check as the other queries. The copied host IDs go to queryProcess.
    /// </summary>
    private void OnProcessQueryExecute(object sender, System.EventArgs e)
    {
      AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
      if (AllAgentListBox.SelectedItems.Count == 0)
      {
        AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
        MessageBox.Show(
          "You must make a selection from the All Agents tab before this operation.",
          "Item not selected",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        return;
      }

      string[] hostIDs = copyList(AllAgentListBox.SelectedItems);
      RemoteServiceController.queryProcess(hostIDs);
    }
    
    /// <summary>
    /// The dialog depends on the current inputGroupBox caption. Any caption other than the three
    /// matched here makes the click do nothing. The picked file always goes into the third text
    /// box, and cancelling leaves that box unchanged.
    /// </summary>
    public void OnCsvBrowseDialogOpenClick(System.Object sender, System.EventArgs e)
		{
      if (inputGroupBox.Text.Equals("remote copy"))
      {
        // A new dialog is built on each click so the filter from one task does not carry over to
        // the next.
        openFileDialog = new OpenFileDialog();
			  openFileDialog.Multiselect = false;
        // For "remote copy", the first task radio button decides whether the dialog offers csv and
        // txt files first or only the catch-all filter.
        if (firstRadioButtonOnGroupBox.Checked)
        {
          openFileDialog.Filter =
            "csv files (*.csv)|*.csv|txt files (*.txt)|*.txt|All files (*.*)|*.*";
        }
        else
        {
          openFileDialog.Filter =
            "All files (*.*)|*.*";
        }
 
			  openFileDialog.ValidateNames = true;
			  openFileDialog.CheckFileExists = true;
			  // FilterIndex is one-based, so 1 selects the first pair in Filter as the initial
			  // choice.
			  openFileDialog.FilterIndex = 1;
			  if (openFileDialog.ShowDialog() == DialogResult.OK)
				  thirdTextBoxOnGroupBox.Text = openFileDialog.FileName;
      }
      else if (inputGroupBox.Text.Equals("cyviLix install/uninstall") ||
        inputGroupBox.Text.Equals("WMI install/uninstall"))
      {
        // For both install captions the filter follows installFileTypeBox: index 1 gives msi and
        // index 0 gives exe. Any other index, such as -1 when nothing is selected, falls back to
        // msi.
        openFileDialog = new OpenFileDialog();
        openFileDialog.Multiselect = false;
        if (installFileTypeBox.SelectedIndex == 1)
        {
          openFileDialog.Filter =
            "msi files (*.msi)|*.msi|All files (*.*)|*.*";
        }
        else if (installFileTypeBox.SelectedIndex == 0)
        {
          openFileDialog.Filter =
            "exe files (*.exe)|*.exe|All files (*.*)|*.*";
        }
        else
        {
          openFileDialog.Filter =
            "msi files (*.msi)|*.msi|All files (*.*)|*.*";
        }
        openFileDialog.FilterIndex = 1;
        openFileDialog.ValidateNames = true;
        // CheckFileExists makes the dialog reject names that do not exist, so the third text box
        // only receives existing paths.
        openFileDialog.CheckFileExists = true;
        if (openFileDialog.ShowDialog() == DialogResult.OK)
          thirdTextBoxOnGroupBox.Text = openFileDialog.FileName;
      }
     	
		}
    
    /// <summary>
    /// Acts only for the "remote copy" caption. A new folder dialog is created each time, and its
    /// chosen path goes into the first text box.
    /// </summary>
    public void OnLocalDirBrowseDialogOpenClick(System.Object sender, System.EventArgs e)
		{
      if (inputGroupBox.Text.Equals("remote copy"))
      {
         	localFolderBrowserDialog = new FolderBrowserDialog();
		      if (localFolderBrowserDialog.ShowDialog() == DialogResult.OK)
			      firstTextBoxOnGroupBox.Text = localFolderBrowserDialog.SelectedPath;
      }
     	
		}

     /// <summary>
     /// Unlike the other browse handlers, this reuses the remoteFolderBrowserDialog field rather
     /// than creating a dialog, so the field must already hold an instance. The previous
     /// SelectedPath stays on that instance between opens.
     /// </summary>
     public void OnRemoteDirBrowseDialogOpenClick(System.Object sender, System.EventArgs e)
		{
      if(inputGroupBox.Text.Equals("remote copy") || 
        inputGroupBox.Text.Equals("list remote files"))
      {
        if (remoteFolderBrowserDialog.ShowDialog() == DialogResult.OK)
            secondTextBoxOnGroupBox.Text = remoteFolderBrowserDialog.SelectedPath;
      }
     	
		}

     /// <summary>
     /// Empties the three text boxes only. Captions, radio buttons and combo box choices stay as
     /// they are, so the current task layout remains on screen.
     /// </summary>
     public void groupBoxCancelClick(System.Object sender, System.EventArgs e)
    {
      firstTextBoxOnGroupBox.Text = String.Empty;

      secondTextBoxOnGroupBox.Text = String.Empty;
      thirdTextBoxOnGroupBox.Text = String.Empty;
    }
	}
}
