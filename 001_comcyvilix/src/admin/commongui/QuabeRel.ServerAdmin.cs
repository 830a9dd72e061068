/*
 * Event handlers for the admin server form: they start and stop the server, ping the network,
 * toggle auto discovery, clear subnets and task reports, delete hosts, and reshape a shared input
 * group box for several tasks. The _serverRunning field is the shared state. OnAdminStart sets it,
 * OnAdminStop clears it, and OnExit and OnRemoteCopyExecute read it. OnExit calls OnAdminStop and
 * then checks the flag again, so the user's answer in the stop dialog decides whether the
 * application closes. The add-host, subnet, transport and remote-copy handlers reuse the same
 * labels, text boxes and buttons in inputGroupBox, so each one sets the visibility of every
 * control it depends on.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Resources;
using System.Net.Sockets;
using System.ServiceProcess;
using com.cyvilix.common;


namespace com.cyvilix.admin.commongui
{
	public partial class QuabeRel : System.Windows.Forms.Form,com.cyvilix.common.WMIGetID,com.cyvilix.common.GUILogInterface
	{
		/// <summary>
		/// If the server is running, the stop handler runs first, including its confirmation
		/// dialog. The application exits only if that stop cleared _serverRunning, so answering No
		/// leaves both the server and the window open.
		/// </summary>
		private void OnExit( Object sender, EventArgs e)
		{
			if (_serverRunning)
			{
				OnAdminStop(sender, e);
				if (!_serverRunning)
				{
					Application.Exit();
				}
			}
			else
			{
				Application.Exit();
			}
		}

		/// <summary>
		/// Shuts the server down only after the user confirms; the default button is No (Button2).
		/// Steps run in a fixed order: stop the ping monitor, stop the admin manager, clear the
		/// flag, take active endpoints offline, dispose the task handler, then switch the status
		/// picture, icon and text to stopped.
		/// </summary>
		private void OnAdminStop( Object sender, EventArgs e)
		{	
			if (_serverRunning)
			{				
				// The initial Yes is always overwritten by the dialog result.
				DialogResult result = DialogResult.Yes;
				result = MessageBox.Show("Please note - " + "\r\n" + "Status information from active agents will be lost." + "\r\n" + 
										"Queued or In-Process job information will be lost." + "\r\n" + "\r\n" 
										+ "Continue?" , "Admin Server Stop."
										, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
										MessageBoxDefaultButton.Button2);
				if (result == DialogResult.Yes)
				{	
					logText("Shutting down admin server...");
						
					// A failure while stopping the ping monitor is logged and swallowed, so the
					// rest of the shutdown still runs.
					try
					{
						PingMonitor.syncStop();
					}
					catch (Exception exc)
					{
						Log.Error("Cyvilix ErrorCode MPAD 4323. error thrown while shutting down ping server", exc);
					}
					com.cyvilix.admin.common.AdminManager.stopAdmin();
					// The flag is cleared before the endpoint and task handler calls. If either of
					// them throws, the exception leaves this method with the flag already false.
					_serverRunning = false;
					com.cyvilix.admin.common.RemoteEndPointHandler.GetInstance().TakeActiveOffline();
					com.cyvilix.admin.common.TaskHandler.GetInstance().Dispose();

					StatusPictureLabel.Image = (System.Drawing.Image)resources.GetObject("stopped");
					imageStatusBarPanel.Icon = (System.Drawing.Icon)resources.GetObject("stoppedIcon");
					messageStatusBarPanel.Text = "Server stopped";
				}
			}
			else
				logText("Admin server is not running....");
		}
	
		/// <summary>
		/// Turning pinging on here also clears the persisted DisablePing setting and checks the
		/// auto-discover menu item, so it leaves the same state as enabling it through
		/// OnAutoDiscoverClicked.
		/// </summary>
		private void OnAdminPingNetwork( Object sender, EventArgs e)
		{
			// show all tab.
			AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
		
			com.cyvilix.admin.common.XmlAdminConfig.DisablePing =false;
			AutoDiscoverHostItem.Checked = true;
			PingMonitor.ping();
		
			logText("Pinging network to discover computers in the network....." + "\r\n " + "\t\tDiscovered computers will be shown on the \"All\" tab."  );
		}

		/// <summary>
		/// Sets the running flag, logs the host identity, and queues a registration task for every
		/// host already on the All tab. It then subscribes once to active-list changes and shows
		/// the running status. Any exception clears the flag, and the finally block then stops the
		/// TCP listener and admin client.
		/// </summary>
		private void OnAdminStart( Object sender, EventArgs e)
		{
			_serverRunning = true;
			logText("quabeRel started");
			logText("hostname: " + CyvilixConstants.HostName + " , port: " + CyvilixConstants.HostListeningPort + " and IP: " 
				+ CyvilixConstants.HostIPAddress);

			try
			{
				ListBox.ObjectCollection allAgents = AllAgentListBox.Items;
				if (allAgents.Count > 0)
				{
					Log.Message("OnAdminStartup send a TCP Ping for  all hostnames in the All tab.");
					// The task id is a fresh GUID string. ArrayList.Adapter wraps the list box's
					// item collection instead of copying it.
					com.cyvilix.admin.common.TaskHandler.GetInstance().AddAdminRegistrationTask(Guid.NewGuid().ToString(), ArrayList.Adapter(allAgents)); 
				}

				_serverRunning = true;
				
				// The null check keeps repeated start/stop cycles from adding the
				// ActiveListChanged handler more than once. OnAdminStop never resets
				// _activeListEventSensor.
				if (_activeListEventSensor == null)
				{
					_activeListEventSensor = com.cyvilix.admin.common.RemoteEndPointHandler.GetInstance().GetListWithChangedEvent();
					_activeListEventSensor.Changed += new com.cyvilix.admin.common.ChangedEventHandler(ActiveListChanged);
				}
				StatusPictureLabel.Image = (System.Drawing.Image)resources.GetObject("running");
				imageStatusBarPanel.Icon = (System.Drawing.Icon)resources.GetObject("runningIcon");
				messageStatusBarPanel.Text = "Server running";
			}
			catch(SocketException se)
			{
				MessageBox.Show(se.Message,"Error : Socket Exception", MessageBoxButtons.OK,
					MessageBoxIcon.Error, MessageBoxDefaultButton.Button3);
				_serverRunning = false;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Error : Stopping server", MessageBoxButtons.OK,
					MessageBoxIcon.Error, MessageBoxDefaultButton.Button3);
				_serverRunning = false;
			}
			finally
			{
				// The finally block runs after success as well, but it only acts when a catch
				// block has set the flag to false.
				if (!_serverRunning)
				{
						// Each stop call has its own empty catch, so a failure stopping the
						// listener does not skip stopping the admin client.
						try
						{
							TCPListener.GetInstance().Stop();
						}
						catch  (Exception)
						{}
						try
						{
							com.cyvilix.admin.common.AdminClient.GetInstance().Stop();
						}
						catch (Exception)
						{}
				}
			}
		}	

		/// <summary>
		/// Hides every other input control and shows only the third label and text box, relabeled
		/// Hostname and emptied. Focus is then put in that text box so the user can type the host
		/// at once.
		/// </summary>
		private void OnAllAgentListBoxContextAdd( Object sender, EventArgs e)
		{	
			protocolBox.Enabled = true;
			protocolBox.Visible = false;
			protocolLabel.Enabled = true;
			protocolLabel.Visible = false;
			installFileTypeBox.Enabled = true;
			installFileTypeBox.Visible = false;
			installFileTypeLabel.Enabled = true;
			installFileTypeLabel.Visible = false;
			taskReportTree.Enabled = true;
			taskReportTree.Visible = false;
			reportGroupBox.Enabled = true;
			reportGroupBox.Visible = false;
			firstRadioButtonOnGroupBox.Visible = false;
			secondRadioButtonOnGroupBox.Visible = false;
			selectionGroupBox.Visible = false;
			infoGroupBox.Visible = false;
			secondLabelOnGroupBox.Visible = false;
			secondTextBoxOnGroupBox.Visible = false;
			firstBrowseButton.Visible = false;
			secondBrowseButton.Visible = false;
			thirdBrowseButton.Visible = false;
			firstLabelOnGroupBox.Visible = false;
			secondLabelOnGroupBox.Visible = false;
			firstTextBoxOnGroupBox.Visible = false;
			secondTextBoxOnGroupBox.Visible = false;
			
			inputGroupBox.Visible = true;
			inputGroupBox.Enabled =true;	
			taskReportTree.Visible = false;
			taskReportTree.Enabled = true;
			reportGroupBox.Visible = false;
			infoGroupBox.Visible =false;
			reportGroupBox.Enabled = true;
			AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
			inputGroupBox.Text = "add a host";		
			thirdLabelOnGroupBox.Text = "Hostname";
			thirdTextBoxOnGroupBox.Text = "";
			thirdTextBoxOnGroupBox.Visible = true;
			thirdLabelOnGroupBox.Visible = true;
			inputGroupBox.Visible = true;
			inputGroupBox.Enabled =true;
			thirdTextBoxOnGroupBox.Focus();
		}

		/// <summary>
		/// Uses the same shared group box as the add-host handler. Here the second field takes any
		/// IP on the subnet and the third takes the subnet mask, while the first field stays
		/// hidden.
		/// </summary>
		private void OnPingConfig( Object sender, EventArgs e)
		{
			protocolBox.Enabled = true;
			protocolBox.Visible = false;
			protocolLabel.Enabled = true;
			protocolLabel.Visible = false;
			installFileTypeBox.Enabled = true;
			installFileTypeBox.Visible = false;
			installFileTypeLabel.Enabled = true;
			installFileTypeLabel.Visible = false;
			taskReportTree.Enabled = true;
			taskReportTree.Visible = false;
			reportGroupBox.Enabled = true;
			reportGroupBox.Visible = false;
			firstRadioButtonOnGroupBox.Visible = false;
			secondRadioButtonOnGroupBox.Visible = false;
			selectionGroupBox.Visible = false;
			infoGroupBox.Visible = false;
			firstBrowseButton.Visible = false;
			secondBrowseButton.Visible = false;
			thirdBrowseButton.Visible = false;
			firstLabelOnGroupBox.Visible = false;
			firstTextBoxOnGroupBox.Visible = false;
			
			inputGroupBox.Visible = true;
			inputGroupBox.Enabled =true;	
			taskReportTree.Visible = false;
			taskReportTree.Enabled = true;
			reportGroupBox.Visible = false;
			infoGroupBox.Visible =false;
			reportGroupBox.Enabled = true;
			AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
			inputGroupBox.Text = "add a subnet to ping";
			
			secondLabelOnGroupBox.Text = "Any IP on this subnet";
			secondTextBoxOnGroupBox.Text = "";
			thirdLabelOnGroupBox.Text = "Subnet Mask";
			thirdTextBoxOnGroupBox.Text = "";
			
			secondLabelOnGroupBox.Visible = true;
			secondTextBoxOnGroupBox.Visible = true;
			thirdTextBoxOnGroupBox.Visible = true;
			thirdLabelOnGroupBox.Visible = true;
			inputGroupBox.Visible = true;
			inputGroupBox.Enabled =true;
			thirdTextBoxOnGroupBox.Focus();
		}

		/// <summary>
		/// Shows all three fields, filled with the current TCP listening port, multicast address
		/// and multicast port so the user edits existing values.
		/// </summary>
		private void OnMulticastConfig( Object sender, EventArgs e)
		{
			protocolBox.Enabled = true;
			protocolBox.Visible = false;
			protocolLabel.Enabled = true;
			protocolLabel.Visible = false;
			installFileTypeBox.Enabled = true;
			installFileTypeBox.Visible = false;
			installFileTypeLabel.Enabled = true;
			installFileTypeLabel.Visible = false;
			taskReportTree.Enabled = true;
			taskReportTree.Visible = false;
			reportGroupBox.Enabled = true;
			reportGroupBox.Visible = false;
			firstRadioButtonOnGroupBox.Visible = false;
			secondRadioButtonOnGroupBox.Visible = false;
			selectionGroupBox.Visible = false;
			infoGroupBox.Visible = false;
			firstBrowseButton.Visible = false;
			secondBrowseButton.Visible = false;
			thirdBrowseButton.Visible = false;
			
			inputGroupBox.Visible = true;
			inputGroupBox.Enabled =true;	
			taskReportTree.Visible = false;
			taskReportTree.Enabled = true;
			reportGroupBox.Visible = false;
			infoGroupBox.Visible =false;
			reportGroupBox.Enabled = true;
			AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
			inputGroupBox.Text = "configure transports";
			  
			firstLabelOnGroupBox.Text = "TCP Listening Port";
			thirdLabelOnGroupBox.Text = "Multicast Port";
			secondLabelOnGroupBox.Text = "Multicast IP";
			
			// Concatenating with an empty string turns the numeric port into its decimal text, for
			// example 5000 becomes "5000".
			firstTextBoxOnGroupBox.Text = "" + CyvilixConstants.HostListeningPort;
			secondTextBoxOnGroupBox.Text = CyvilixConstants.McastAddress;
			thirdTextBoxOnGroupBox.Text = "" + CyvilixConstants.McastPort;

			firstLabelOnGroupBox.Visible = true;
			firstTextBoxOnGroupBox.Visible = true;

			secondLabelOnGroupBox.Visible = true;
			secondTextBoxOnGroupBox.Visible = true;  

			thirdTextBoxOnGroupBox.Visible = true;
			thirdLabelOnGroupBox.Visible = true;
			inputGroupBox.Visible = true;
			inputGroupBox.Enabled =true;
			thirdTextBoxOnGroupBox.Focus();
		}

		/// <summary>
		/// Deletes the selected hosts from the All tab. Nothing happens without a selection, and
		/// deletion only works while the All list is visible.
		/// </summary>
		private void OnAllAgentListBoxContextDelete( Object sender, EventArgs e)
		{
			AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
			if (AllAgentListBox.SelectedItems.Count == 0)
			{	
				AgentViewTabControl.SelectedIndex = AllAgentTabIndex;
				MessageBox.Show("You must make a selection from the left tabs before this operation.", "Item not selected"
					,MessageBoxButtons.OK, MessageBoxIcon.Warning,MessageBoxDefaultButton.Button3);  
				return;
			}
		
			if (!AllAgentListBox.Visible)
			{	
				MessageBox.Show("You can only delete items from the All Tab on the left.", "Wrong Tab for delete"
							,MessageBoxButtons.OK, MessageBoxIcon.Warning,MessageBoxDefaultButton.Button3);  
				return;
			}

			// The selected names are copied into an array first, because removing items from the
			// list box changes SelectedItems. For example, with two hosts selected, removing the
			// first would shift the second to index 0, and a loop still reading SelectedItems[1]
			// would miss it.
			int count = AllAgentListBox.SelectedItems.Count;
			String[] items = new String[count];
			for (int ii = 0; ii < count; ii++)
				items[ii] = (String)AllAgentListBox.SelectedItems[ii];
			
			for(int ii = 0; ii < count; ii++)
			{
				string ipHostName = items[ii];
				// The string is cast to RemoteEndPoint, which compiles only because RemoteEndPoint
				// defines a conversion from string.
				com.cyvilix.admin.common.RemoteEndPointHandler.GetInstance().RemoveRemoteClient((RemoteEndPoint)ipHostName);

				// Each host is removed from the Offline and Active lists only where present, then
				// from the All list, and finally from the XML configuration.
				if (OfflineAgentListBox.Items.Contains(ipHostName))
					OfflineAgentListBox.Items.Remove(ipHostName);

				if (ActiveAgentListBox.Items.Contains(ipHostName))
					ActiveAgentListBox.Items.Remove(ipHostName);
				
				AllAgentListBox.Items.Remove(ipHostName);
				
				// now update the xml file.
				com.cyvilix.admin.common.XmlAdminConfig.DeleteHost(ipHostName);
			}	
		}

		private void OnClearSubnets( Object sender, EventArgs e)
		{
			try 
			{
				// Setting Masks to null is how the configured subnets are cleared. If it throws,
				// the user sees a warning and the message is logged.
				com.cyvilix.admin.common.XmlAdminConfig.Masks = null;
				MessageBox.Show("All Subnets, except the subnet on which this machine resides, are cleared",
					"Clear Subnets Status",
					MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button3); 
				
			} 
			catch (Exception exc) 
			{
				MessageBox.Show("Some/All subnets were not deleted",
					"Clear Subnets Status",
					MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button3); 
				logText("Unable to delete all subnets: " + exc.Message); 
			}
			
		}

		private void OnTcpPing( Object sender, EventArgs e)
		{
			// The confirmation box appears right after pingAll returns; it does not wait for any
			// host to come back online.
			com.cyvilix.admin.common.ActivityTimer.pingAll(false);
			MessageBox.Show("XConsole will try to activate all offline hosts",
				"Refresh Active List",
				MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button3); 
				
		}

		/// <summary>
		/// Toggles on the menu item's current check state. Disabling persists DisablePing as true,
		/// unchecks the item and stops the ping monitor synchronously. Enabling reverses all three
		/// steps and starts pinging.
		/// </summary>
		private void OnAutoDiscoverClicked( Object sender, EventArgs e)
		{
			// if the item is currently checked, uncheck it now.
			if (AutoDiscoverHostItem.Checked)
			{
				com.cyvilix.admin.common.XmlAdminConfig.DisablePing = true;
				AutoDiscoverHostItem.Checked = false;
				PingMonitor.syncStop();
				MessageBox.Show("Auto Discovery Disabled. Hosts in configured subnets will NOT be pinged for auto discovery",
				"Auto Discover Host", MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button3);
			}
			else
			{
				com.cyvilix.admin.common.XmlAdminConfig.DisablePing =false;
				AutoDiscoverHostItem.Checked = true;
				PingMonitor.ping();
				MessageBox.Show("Auto Discovery Enabled. Hosts will be actively pinged",
				"Auto Discover Host", MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button3);
			}
		}

		/// <summary>
		/// Clears completed tasks. A failure shows a warning and logs the message instead of
		/// propagating.
		/// </summary>
		private void OnClearTaskReport( Object sender, EventArgs e)
		{	
			try 
			{
				com.cyvilix.admin.common.TaskManager.clearCompletedList();
				MessageBox.Show("All completed tasks deleted",
						"Clear Task List Report Status",
						MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button3); 
			} 
			catch (Exception exc) 
			{
				MessageBox.Show("Some/All items were not deleted",
						"Clear Task List Report Status",
						MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button3); 
				logText("Unable to delete all task reports: " + exc.Message); 
			}
			// The report tree is refilled whether or not the clear succeeded, so it shows whatever
			// tasks remain.
			FillAllMyNodes();
		}

		/// <summary>
		/// Remote copy is refused while the server is stopped. Otherwise the group box is set up
		/// for a copy, with bulk and individual copy options and the selection group hidden.
		/// </summary>
		private void OnRemoteCopyExecute( Object sender, EventArgs e)
		{	
			if (!_serverRunning)
			{	
				MessageBox.Show("Please start server.", "Server not running."
					,MessageBoxButtons.OK, MessageBoxIcon.Warning,MessageBoxDefaultButton.Button3);  
				return;
			}
			
			inputGroupBox.Text  = "remote copy";

			selectionGroupBox.Text = "receivers";

			// Both radio buttons are first made visible and unchecked, before the rest of the
			// layout is set.
			firstRadioButtonOnGroupBox.Visible = true; 
			firstRadioButtonOnGroupBox.Text = "bulk copy";
			firstRadioButtonOnGroupBox.Checked = false;
			secondRadioButtonOnGroupBox.Visible = true;
			secondRadioButtonOnGroupBox.Text = "individual copy";
			secondRadioButtonOnGroupBox.Checked = false;
			firstLabelOnSelectionGroupBox.Text = "** selection from \"Active\" tab.";
			firstRadioButtonOnSelectionGroupBox.Text = "all active";

			firstLabelOnGroupBox.Visible = false;
			firstTextBoxOnGroupBox.Visible = false;

			secondLabelOnGroupBox.Visible = false;
			secondTextBoxOnGroupBox.Visible = false;  

			thirdLabelOnGroupBox.Visible = false;
			thirdTextBoxOnGroupBox.Visible = false;

			clearButtonOnGroupBox.Visible = false;
			submitButtonOnGroupBox.Visible = false;

			firstBrowseButton.Visible = false;
			secondBrowseButton.Visible = false;
			thirdBrowseButton.Visible = false;

			firstLabelOnGroupBox.Visible = false;
			firstTextBoxOnGroupBox.Visible = false;

			clearButtonOnGroupBox.Visible = false;
			submitButtonOnGroupBox.Visible = false;
			
			selectionGroupBox.Enabled = true;
			selectionGroupBox.Visible =false;

			taskReportTree.Enabled = true;
			taskReportTree.Visible = false;
			reportGroupBox.Enabled = true;
			reportGroupBox.Visible = false;
			infoGroupBox.Visible = false;
			protocolBox.Enabled = true;
			protocolBox.Visible = false;
			protocolLabel.Enabled = true;
			protocolLabel.Visible = false;
			installFileTypeBox.Enabled = true;
			installFileTypeBox.Visible = false;
			installFileTypeLabel.Enabled = true;
			installFileTypeLabel.Visible = false;
			
			inputGroupBox.Enabled = true;
			inputGroupBox.Visible = true;
			// Individual copy is checked last, after every other control has been shown or hidden,
			// which makes it the default choice.
			secondRadioButtonOnGroupBox.Checked = true;
		}
}
}
