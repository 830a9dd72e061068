/*
 * Drives the admin form's main input panel for agent start/stop, agent install/uninstall, software
 * install, remote copy and remote process control, and shows scheduled task reports in a tree.
 * OnAgentManage resets the panels and writes a mode caption into inputGroupBox.Text.
 * GroupBoxRadioButtonCheckedChanged later compares that caption to choose which fields, labels and
 * agent tab to show, so the caption text acts as the mode key. The task view is built in stages.
 * OnMonitorTaskMenuClick fills the tree from TaskManager, a user selection goes through
 * FillMyNodeView to fillReportGroupBox, and refreshTaskReport redraws the report when its task is
 * selected. logText, popText and refreshTaskReport post themselves to the UI thread with
 * BeginInvoke, so worker threads can call them without blocking.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.ServiceProcess;
using System.Runtime.Serialization.Formatters.Soap;
using System.Diagnostics;
using com.cyvilix.common;
using com.cyvilix.admin.common;
using com.cyvilix.reliable;

namespace com.cyvilix.admin.commongui {
	// start of QuabeRel class.
	public partial class QuabeRel : System.Windows.Forms.Form, WMIGetID, GUILogInterface {
		// determine if "install" or "uninstall" was selected as wmi method
		private void OnAgentManage(object sender, System.EventArgs e) {
			// showPanels is cleared only when a start is asked for while the server is not
			// running; the panels then stay hidden as reset below.
			bool showPanels = true ;
			// Every panel and field is first hidden and re-enabled, so each mode starts from the
			// same state and later code only has to set Visible.
			taskReportTree.Enabled = true;
			taskReportTree.Visible = false;
			reportGroupBox.Enabled = true;
			reportGroupBox.Visible = false;
			infoGroupBox.Visible = false;
			inputGroupBox.Visible = false;
			inputGroupBox.Enabled = true;
			protocolBox.Enabled = true;
			protocolBox.Visible = false;
			protocolLabel.Enabled = true;
			protocolLabel.Visible = false;
			installFileTypeBox.Enabled = true;
			installFileTypeBox.Visible = false;
			installFileTypeLabel.Enabled = true;
			installFileTypeLabel.Visible = false;
			firstLabelOnGroupBox.Visible = false;
			secondLabelOnGroupBox.Visible = false;
			thirdLabelOnGroupBox.Visible = false;
			firstTextBoxOnGroupBox.Visible = false;
			secondTextBoxOnGroupBox.Visible = false;
			thirdTextBoxOnGroupBox.Visible = false;
			// "manage agents" is the default caption for start/stop;
			// GroupBoxRadioButtonCheckedChanged matches on this exact text, so changing it changes
			// which branch runs there.
			selectionGroupBox.Text = "agents";
			inputGroupBox.Text = "manage agents";
			firstRadioButtonOnSelectionGroupBox.Text = "all inactive";
			
			// For the WMI menu items the caption is replaced by "install/uninstall agents", and
			// the chosen item decides which of the two radio buttons starts checked.
			if( sender.Equals(InstallAgentWMIMenuItem) || sender.Equals(UnInstallAgentWMIMenuItem) ) {
				inputGroupBox.Text = "install/uninstall agents";
				AgentViewTabControl.SelectedIndex = AllAgentTabIndex ;
				firstLabelOnSelectionGroupBox.Text = "** selection from \"Offline\" tab.";
				if( sender.Equals(InstallAgentWMIMenuItem) ) {
					firstRadioButtonOnGroupBox.Checked = true;
				} else if( sender.Equals(UnInstallAgentWMIMenuItem) ) {
					secondRadioButtonOnGroupBox.Checked = true;
				}// end if InstallAgentWMIMenuItem else UnInstallAgentWMIMenuItem
				firstRadioButtonOnGroupBox.Text = "install";
				secondRadioButtonOnGroupBox.Text = "uninstall";
			} else if ( sender.Equals(agentStartButton) || sender.Equals(StartAgentMenu) || sender.Equals(MainContextMenuItemStartAgent) ) {
				// Starting agents needs a running server; otherwise the user is warned and nothing
				// is shown.
				if ( ! _serverRunning ) {
					MessageBox.Show("Please start server.", "Server not running.", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					showPanels = false ;
				}else {
					firstRadioButtonOnGroupBox.Checked = true;
					AgentViewTabControl.SelectedIndex = OfflineAgentTabIndex;
					firstLabelOnSelectionGroupBox.Text = "** selection from \"Offline\" tab.";
					firstRadioButtonOnGroupBox.Text = "start";
					secondRadioButtonOnGroupBox.Text = "stop";
				} // end if ! _serverRunning

			} else if( sender.Equals(agentStopButton) || sender.Equals(StopAgentMenu) ) {
				// Stop preselects the second radio button, the Active tab and the "all active"
				// option, because only running agents can be stopped.
				secondRadioButtonOnGroupBox.Checked = true;
				AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex;
				firstRadioButtonOnGroupBox.Text = "start";
				secondRadioButtonOnGroupBox.Text = "stop";
				firstRadioButtonOnSelectionGroupBox.Text = "all active";
				firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
			}
			// In every shown mode only the radio pair, the submit button and the selection group
			// appear, while the text fields, browse buttons and clear button stay hidden.
			if ( showPanels ) {
				firstRadioButtonOnGroupBox.Enabled = true;
				firstRadioButtonOnGroupBox.Visible = true;
				secondRadioButtonOnGroupBox.Enabled = true;
				secondRadioButtonOnGroupBox.Visible = true;
				submitButtonOnGroupBox.Visible = true;
				submitButtonOnGroupBox.Enabled = true;
				firstLabelOnGroupBox.Visible = false;
				firstTextBoxOnGroupBox.Visible = false;
				secondLabelOnGroupBox.Visible = false;
				secondTextBoxOnGroupBox.Visible = false;
				clearButtonOnGroupBox.Visible = false;
				firstBrowseButton.Visible = false;
				secondBrowseButton.Visible = false;
				thirdBrowseButton.Visible = false;
				firstTextBoxOnGroupBox.Visible = false;
				clearButtonOnGroupBox.Visible = false;
				inputGroupBox.Visible = true;
				inputGroupBox.Enabled = true;
				// The second option in the selection group is selected by default, leaving the
				// "all" option as an explicit choice.
				secondRadioButtonOnSelectionGroupBox.Select();
				selectionGroupBox.Enabled = true;
				selectionGroupBox.Visible = true;
			} // end if showPanels
		} // end method OnAgentManage

		//on change of radio
		private void GroupBoxRadioButtonCheckedChanged(object sender, System.EventArgs e)
		{
			// when change main selection radio buttons
			if( inputGroupBox.Text.Equals("cyviLix install/uninstall") ) {
				// Install mode shows the file type box, the third browse button and two fields,
				// and prefills "/Q" as the quiet install argument; targets come from the Active
				// tab.
				if( firstRadioButtonOnGroupBox.Checked ) {
					installFileTypeBox.Enabled = true;
					installFileTypeBox.Visible = true;
					installFileTypeLabel.Enabled = true;
					installFileTypeLabel.Visible = true;
					firstBrowseButton.Visible = false;
					secondBrowseButton.Visible = false;
					thirdBrowseButton.Enabled = true;
					thirdBrowseButton.Visible = true;
					firstLabelOnGroupBox.Visible = false;
					firstTextBoxOnGroupBox.Visible = false;
					secondLabelOnGroupBox.Visible = true;
					secondTextBoxOnGroupBox.Visible = true;
					thirdLabelOnGroupBox.Visible = true;
					thirdTextBoxOnGroupBox.Visible = true;
					secondLabelOnGroupBox.Text = "Quiet Install Arguments" ;
					thirdLabelOnGroupBox.Visible = true;
					secondTextBoxOnGroupBox.Text = "/Q" ;
					thirdLabelOnGroupBox.Text = "Location of Software" ;
					AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex ;
					firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
				} else if( secondRadioButtonOnGroupBox.Checked ) {
					installFileTypeBox.Enabled = true;
					installFileTypeBox.Visible = false;
					installFileTypeLabel.Enabled = true;
					installFileTypeLabel.Visible = false;
					firstLabelOnGroupBox.Visible = false;
					firstTextBoxOnGroupBox.Visible = false;
					secondLabelOnGroupBox.Visible = false;
					secondTextBoxOnGroupBox.Visible = false;
					firstBrowseButton.Visible = false;
					secondBrowseButton.Visible = false;
					thirdBrowseButton.Visible = false;
					thirdLabelOnGroupBox.Visible = true;
					thirdTextBoxOnGroupBox.Visible = true;
					thirdLabelOnGroupBox.Text = "Name of Software" ;
					AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex ;
					firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
				}
			}else if( inputGroupBox.Text.Equals("WMI install/uninstall") ) {
				// Unlike the caption above, WMI install and uninstall pick targets from the All
				// tab, which can include hosts with no running agent.
				if( firstRadioButtonOnGroupBox.Checked ) {
					firstBrowseButton.Visible = false;
					secondBrowseButton.Visible = false;
					thirdBrowseButton.Enabled = true;
					thirdBrowseButton.Visible = true;
					installFileTypeBox.Enabled = true;
					installFileTypeBox.Visible = true;
					installFileTypeLabel.Enabled = true;
					installFileTypeLabel.Visible = true;
					secondLabelOnGroupBox.Visible = true;
					secondTextBoxOnGroupBox.Visible = true;
					thirdLabelOnGroupBox.Text = "Location of Software" ;
					AgentViewTabControl.SelectedIndex = AllAgentTabIndex ;
					firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";
				} else if( secondRadioButtonOnGroupBox.Checked ) {
					firstBrowseButton.Visible = false;
					secondBrowseButton.Visible = false;
					thirdBrowseButton.Visible = false;
					installFileTypeLabel.Visible = false;
					installFileTypeBox.Visible = false;
					secondLabelOnGroupBox.Visible = false;
					secondTextBoxOnGroupBox.Visible = false;
					thirdLabelOnGroupBox.Text = "Name of Software" ;
					AgentViewTabControl.SelectedIndex = AllAgentTabIndex ;
					firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";
				}
			} else {
				// Remote copy shows all three fields, the three browse buttons and the protocol
				// selector before the radio buttons narrow the layout.
				if( inputGroupBox.Text.Equals("remote copy")) {
					protocolBox.Enabled = true;
					protocolBox.Visible = true;
					protocolLabel.Enabled = true;
					protocolLabel.Visible = true;
					secondLabelOnGroupBox.Text = "Remote Folder :";
					secondTextBoxOnGroupBox.Text = "";
					thirdLabelOnGroupBox.Text = "Comma delimited file :";
					firstLabelOnGroupBox.Visible = true;
					firstTextBoxOnGroupBox.Visible = true;
					secondLabelOnGroupBox.Visible = true;
					secondTextBoxOnGroupBox.Visible = true;
					thirdLabelOnGroupBox.Visible = true;
					thirdTextBoxOnGroupBox.Visible = true;
					clearButtonOnGroupBox.Visible = true;
					submitButtonOnGroupBox.Visible = true;
					firstBrowseButton.Visible = true;
					secondBrowseButton.Visible = true;
					thirdBrowseButton.Visible = true;
					if (firstRadioButtonOnGroupBox.Checked) {
						// With the first radio button the copy is folder-based: fields are
						// cleared, protocol index 3 is chosen and the agent selection panel is
						// hidden.
						firstLabelOnGroupBox.Text = "Source Folder :";
						//don't show the selection panel
						firstTextBoxOnGroupBox.Text = "";
						secondTextBoxOnGroupBox.Text = "";
						thirdTextBoxOnGroupBox.Text = "";
						protocolBox.SelectedIndex = 3;
						selectionGroupBox.Enabled = true;
						selectionGroupBox.Visible = false;
						
						firstBrowseButton.Visible = true;
					} else {
						// Otherwise a single file is copied to selected active agents with
						// protocol index 0, so the source folder field and its browse button are
						// hidden.
						firstBrowseButton.Visible = false;
						protocolBox.SelectedIndex = 0;
						AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex ;
						thirdLabelOnGroupBox.Text = "File to remote copy :";
						secondRadioButtonOnSelectionGroupBox.Select();
						firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
						firstRadioButtonOnSelectionGroupBox.Text = "all active";
						firstTextBoxOnGroupBox.Text = "";
						secondTextBoxOnGroupBox.Text = "";
						thirdTextBoxOnGroupBox.Text = "";
						selectionGroupBox.Enabled = true;
						selectionGroupBox.Visible = true;
						firstTextBoxOnGroupBox.Visible = false;
						firstLabelOnGroupBox.Visible = false;
						AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex;
					} // end if firstRadioButtonOnGroupBox.Checked
				} else if( inputGroupBox.Text.Equals("manage agents") ) {
					// Start draws targets from the Offline tab and stop from the Active tab,
					// matching the tab OnAgentManage chose for each.
					if( firstRadioButtonOnGroupBox.Checked ) {
						AgentViewTabControl.SelectedIndex = OfflineAgentTabIndex;
						firstLabelOnSelectionGroupBox.Text = "** selection from \"Offline\" tab.";
						firstRadioButtonOnSelectionGroupBox.Text = "all inactive";
					}else if( secondRadioButtonOnGroupBox.Checked ) {
						AgentViewTabControl.SelectedIndex = ActiveAgentTabIndex;
						firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
						firstRadioButtonOnSelectionGroupBox.Text = "all active";
					} else {
						// Reached when neither radio button is checked, such as during the switch
						// between them.
						AgentViewTabControl.SelectedIndex = OfflineAgentTabIndex;
						firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
					}// end if firstRadioButtonOnGroupBox.Checked
				} else if( inputGroupBox.Text.Equals("install/uninstall agents") ) {
					// Both install and uninstall use the All tab; only the caption of the "all"
					// selection option differs.
					if( firstRadioButtonOnGroupBox.Checked ) {
						AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
						firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";
						firstRadioButtonOnSelectionGroupBox.Text = "all";
					} else if( secondRadioButtonOnGroupBox.Checked ) {
						AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
						firstLabelOnSelectionGroupBox.Text = "** selection from \"All\" tab.";
						firstRadioButtonOnSelectionGroupBox.Text = "all agents";
					}
				}// end if RemoteCopyInputBox
				// This test is separate from the chain above, so for every other caption in this
				// branch the else part runs and makes the input panel visible.
				if( inputGroupBox.Text.Equals("remote process control")) {
					if( firstRadioButtonOnGroupBox.Checked ) {
						// Start mode asks for an executable and its quiet arguments, while stop
						// mode asks for a process name and ID; both fields are cleared on every
						// switch.
						secondLabelOnGroupBox.Text = "Remote Executable" ;
						secondTextBoxOnGroupBox.Text = string.Empty;
						thirdLabelOnGroupBox.Text = "Arguments (Quiet Mode)" ;
						thirdTextBoxOnGroupBox.Text = string.Empty;
					} else if( secondRadioButtonOnGroupBox.Checked ) {
						secondLabelOnGroupBox.Text = "Process Name";
						secondTextBoxOnGroupBox.Text = string.Empty;
						thirdLabelOnGroupBox.Text = "Process ID" ;
						thirdTextBoxOnGroupBox.Text = string.Empty;
					}
				} else {
					inputGroupBox.Visible = true;
					inputGroupBox.Enabled = true;
				} // end if remote process control
			}
		} // end method GroupBoxRadioButtonCheckedChanged

		//on change of radio
		private void SelectionBoxRadioButtonCheckedChanged(object sender, System.EventArgs e){
		} // end method SelectionBoxRadioButtonCheckedChanged

		//MAIN CONTEXTUAL MENU
		protected void MainContextMenuPopupEventHandler(object sender, System.EventArgs e){
			// The items are cleared and added again on each popup because the same MenuItem
			// objects are also added to the agent list menu, and a WinForms MenuItem moves to
			// whichever menu it was last added to.
			MainContextMenu.MenuItems.Clear();
			MainContextMenu.MenuItems.Add(MainContextMenuItemCopyFile);
			MainContextMenu.MenuItems.Add(MainContextMenuItemStartAgent);//Also Stop Agent or Monitor Agent
			MainContextMenu.MenuItems.Add(MainContextMenuItemPingNetwork);
		}

		//context menu on All and Active tabs
		protected void AllAgentListBoxContextMenuPopupEventHandler(object sender, System.EventArgs e){
			// The menu is rebuilt from SourceControl: the All list gets host add/delete, a "-"
			// separator and the main actions, while the Active tab gets only this item, which is
			// created on each popup.
			MenuItem changePictureItem = new MenuItem("C&hange Picture");
			AllAgentListBoxContextMenu.MenuItems.Clear();
			if (AllAgentListBoxContextMenu.SourceControl == AllAgentListBox){
				AllAgentListBoxContextMenu.MenuItems.Add(AllAgentListBoxContextMenuItemAddHost);
				AllAgentListBoxContextMenu.MenuItems.Add(AllAgentListBoxContextMenuItemDeleteHost);
				AllAgentListBoxContextMenu.MenuItems.Add("-");
				AllAgentListBoxContextMenu.MenuItems.Add(MainContextMenuItemCopyFile);
				AllAgentListBoxContextMenu.MenuItems.Add(MainContextMenuItemStartAgent);//Also Stop Agent or Monitor Agent
				AllAgentListBoxContextMenu.MenuItems.Add(MainContextMenuItemPingNetwork);
			} else if (AllAgentListBoxContextMenu.SourceControl == ActiveAgentTab){
					AllAgentListBoxContextMenu.MenuItems.Add(changePictureItem);
			}
		}

		/// <summary>
		/// Enter submits the panel just as the submit button does; control character 21 sets the
		/// multicast debug flag EndPoint.debug5 and character 4 clears it, each logged first.
		/// </summary>
		public void inputGroupBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			if(e.KeyChar == (char)Keys.Return) groupBoxSubmitClick(sender,e);
			if(e.KeyChar == (char)21) {
				Log.Message("Adding debug on mcast to debug5");
				EndPoint.debug5 = true;
			}
			if(e.KeyChar == (char)4) {
				Log.Message("Removing debug on mcast to debug5");
				EndPoint.debug5 = false;
			}
		}// end method inputGroupBoxKeyPress

        /// <summary>
        /// Sends the button click into the same groupBoxSubmitClick path used by the Enter key.
        /// </summary>
        public void inputGroupBoxSubmitClick(object sender, System.EventArgs e) {
            groupBoxSubmitClick(sender, e);
        } // end method inputGroupBoxSubmitClick

		/// <summary>
		/// Called from any thread: off the UI thread it posts itself with BeginInvoke and returns
		/// at once. Each line gets a timestamp and a tab and is appended to the log box of
		/// _instance.
		/// </summary>
		public void logText(string s) {
			if (InvokeRequired) { BeginInvoke(new MethodInvoker(delegate { logText(s); })); return; }
			if (_instance != null) {
				_instance.LogTextBox.AppendText(Log.GetCurrentTimestamp() + "\t" + s + "\n") ;
				try {
					// The caret goes to the end so the log box scrolls to the newest line, without
					// taking the focus; failures from scrolling are ignored so logging itself never
					// throws.
					_instance.LogTextBox.SelectionStart = _instance.LogTextBox.TextLength;
					_instance.LogTextBox.ScrollToCaret() ;
				}catch(Exception) { }
			}
		}

		/// <summary>
		/// Off the UI thread the dialog is posted and the caller does not wait; on the UI thread it
		/// blocks until closed, and the dialog is owned by QuabeRel.Instance.
		/// </summary>
		public void popText(string title, string s) {
			if (InvokeRequired) { BeginInvoke(new MethodInvoker(delegate { popText(title, s); })); return; }
			PopText pt = new PopText();
			pt.RichText = s;
			pt.Title = title;
			pt.ShowDialog(QuabeRel.Instance);
		}

		/// <summary>
		/// Task IDs are the node texts, so the report is redrawn only when the updated task is the
		/// one currently selected; other updates are dropped until that node is chosen.
		/// </summary>
		public void refreshTaskReport(string taskID ) {
			if (InvokeRequired) { BeginInvoke(new MethodInvoker(delegate { refreshTaskReport(taskID); })); return; }
			if ( taskReportTree.SelectedNode != null ) {
				if ( taskReportTree.SelectedNode.Text == taskID ){
					fillReportGroupBox(taskID);
				}
			}
		}

		private void OnMonitorTaskMenuClick(object sender, System.EventArgs e) {
			// Switches to monitoring. The input panel is hidden and the tree is shown and rebuilt,
			// and the report stays hidden until a task node is chosen.
			if( inputGroupBox.Visible == true ) {
				inputGroupBox.Enabled = true;
				inputGroupBox.Visible = false;
			}
			taskReportTree.Enabled = true;
			taskReportTree.Visible = true;
			reportGroupBox.Enabled = true;
			reportGroupBox.Visible = false;
			infoGroupBox.Visible = false;
			FillAllMyNodes() ;
		}

		private void TaskReportTreeAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
			// Only keyboard or mouse selections load nodes, so selecting a node from code does not
			// start a TaskManager reload.
			if( e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse)
				FillMyNodeView(e.Node);
		}

		private void FillAllMyNodes() {
			// The lock on the tree keeps this rebuild from running at the same time as
			// FillMyNodeView, which locks the same object. The first root node must read
			// "Task(s)".
			lock (this.taskReportTree) {
				if( taskReportTree.Nodes != null && taskReportTree.Nodes[0].Text.Equals("Task(s)")){
					Cursor.Current = Cursors.WaitCursor;
					taskReportTree.BeginUpdate();
					if ( taskReportTree.Nodes != null && taskReportTree.Nodes[0].Nodes != null)
						taskReportTree.Nodes[0].Nodes.Clear();
					bool anytask = false ;
					// Builds two levels: for types A with IDs 1 and 2 and type B with none, the
					// tree is Task(s) > A > 1, 2 and Task(s) > B > "No scheduled tasks.".
					foreach (object tasktypeObject in TaskManager.getTaskTypeList()) {
						string tasktype = tasktypeObject as string ;
						anytask = true ;
						TreeNode typeTreeNode = new TreeNode(tasktype);
						taskReportTree.Nodes[0].Nodes.Add(typeTreeNode);
						bool hastask = false ;
						foreach (object taskidObject in TaskManager.getTaskIDListByType(tasktype)) {
							typeTreeNode.Nodes.Add(taskidObject as string);
							hastask = true ;
						}
						if ( ! hastask ) typeTreeNode.Nodes.Add("No scheduled tasks.");
					}
					// The "No scheduled tasks." placeholder is matched by FillMyNodeView, so
					// selecting it does nothing.
					if ( ! anytask ) taskReportTree.Nodes[0].Nodes.Add("No scheduled tasks.");
					Cursor.Current = Cursors.Default;
					if ( taskReportTree.Nodes != null ) {
						// The root and every type node are expanded so all task IDs are visible
						// without clicking.
						taskReportTree.Nodes[0].Expand();
						for( int i = 0 ; i <  taskReportTree.Nodes[0].Nodes.Count ; i ++ )
							taskReportTree.Nodes[0].Nodes[i].Expand();
					}
					reportGroupBox.Visible = false;
					taskReportTree.EndUpdate();
				}
			}
		}

		/// <summary>
		/// The node's level is read from its text and parent. The placeholder is ignored, the root
		/// reloads only the type names, and a type node reloads its task IDs. Any other node is
		/// treated as a task ID and shows its report.
		/// </summary>
		private void FillMyNodeView(System.Windows.Forms.TreeNode treeNode ) {
			lock (this.taskReportTree) {
				if(treeNode.Text.Equals("No scheduled tasks.")) {
					return ;
				} else if(treeNode.Text.Equals("Task(s)")) {
					// Selecting the root loads only the types; their IDs come when each type node
					// is selected.
					Cursor.Current = Cursors.WaitCursor;
					taskReportTree.BeginUpdate();
					if ( treeNode.Nodes.Count > 0 ) treeNode.Nodes.Clear();
					foreach (object tasktypeObject in TaskManager.getTaskTypeList()) {
						TreeNode childTreeNode = new TreeNode(tasktypeObject as string);
						treeNode.Nodes.Add(childTreeNode);
					}
					if ( treeNode.Nodes.Count == 0 ) {
						treeNode.Nodes.Add("No scheduled tasks.");
						treeNode.Nodes[treeNode.Nodes.Count-1].ExpandAll() ;
					}
					Cursor.Current = Cursors.Default;
					taskReportTree.EndUpdate();
				} else if (treeNode.Parent.Text.Equals("Task(s)")){
					// Parent is safe to read here because the root, the only node without one, was
					// handled above.
					Cursor.Current = Cursors.WaitCursor;
					taskReportTree.BeginUpdate();
					if ( treeNode.Nodes.Count > 0 ){
						treeNode.Nodes.Add("No scheduled tasks.");
						treeNode.Nodes.Clear();
					}
					IEnumerator taskIDList = ((IEnumerable)TaskManager.getTaskIDListByType(treeNode.Text)).GetEnumerator();
					bool anytask = false ;
					if ( taskIDList != null ) {
						while (taskIDList.MoveNext()) {
							string taskid = taskIDList.Current as string ;
							TreeNode childTreeNode = new TreeNode(taskid);
							treeNode.Nodes.Add(childTreeNode);
							anytask = true ;
						}
					}
					if ( ! anytask ){
						// The same placeholder as FillAllMyNodes', which is skipped on selection.
						treeNode.Nodes.Add("No scheduled tasks.");
					}
					Cursor.Current = Cursors.Default;
					taskReportTree.EndUpdate();
					reportGroupBox.Visible = false ;
				} else {
					// The node is stored so ViewReportLinkClicked can fetch the same task later.
					fillReportGroupBox(treeNode.Text);
					selectedTaskNode = treeNode;
					reportGroupBox.Enabled = true;
					reportGroupBox.Visible = true;
				}
			}
		}

		private void fillReportGroupBox(string taskid){
			// A task missing from TaskManager is logged, and the report fields keep their previous
			// values.
			TaskRecord task = TaskManager.getTaskDataByID(taskid) ;
			if ( task == null ) {
				logText("Task: " + taskid + "  not found in database") ;
				return ;
			} else {
				// The first label shows the copied file name when there is one, otherwise the task
				// name.
				if ( task.CopyFileName != null && task.CopyFileName != string.Empty )
					taskTypeLabel.Text = "File: " + task.CopyFileName ;
				else
					taskTypeLabel.Text = "Type: " + task.TaskName ;
				taskProtocol.Text = "Protocol: " + task.SendMode ;
				taskFailureCount.Text = "Failed: " + task.FailureCount ;
				taskStatus.Text = "Status: " + task.TaskStatus ;
				taskTotal.Text = "Total: " + task.TotalCount ;
				taskSuccessCount.Text = "Success: " + task.SuccessCount ;
				// The bar is reset to 0, then shown only for progress counts 1 through 10; a count
				// of 4 shows value 4, while 0 or 11 hides the bar.
				taskProgressBar.Value = 0 ;
				if ( task.CopyFileProgressCount > 0 && task.CopyFileProgressCount < 11 ) {
					taskProgressBar.Visible = true;
					taskProgressBar.Value = task.CopyFileProgressCount ;
				}else
					taskProgressBar.Visible = false ;
				taskProgressBar.Refresh();
			}
		}

		private void ViewReportLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// The record is fetched again on each click, so the report shows current data rather
			// than what the panel showed when the node was selected.
			TaskRecord task = TaskManager.getTaskDataByID(selectedTaskNode.Text) ;
			if ( task == null ) {
				logText("Task: " + selectedTaskNode.Text + "  not found in database") ;
				return ;
			} else {
				showReport(task);
			}
		} // end method ViewReportLinkClicked

		private void OnHome(object sender, System.EventArgs e) {
			// The home view shows only the info group with its link and two labels, and hides the
			// report, input and task views.
			reportGroupBox.Visible = false;
			inputGroupBox.Visible = false;
			infoGroupBox.Visible = true;
			taskReportTree.Visible = false;
			firstLinkOnInfoGroupBox.Visible = true;
			secondLabelOnInfoGroupBox.Visible = true;
			thirdLabelOnInfoGroupBox.Visible = false;
			firstLabelOnInfoGroupBox.Visible = true;
		}
	} // end class QuabeRel
} // end namespace com.cyvilix.admin.commongui
