/*
 * Manages the main admin form's dialogs and the placement of its agent and log panels. Small
 * handlers show the getting-started text, show a task's XML report, and ask for remote
 * credentials. Resize handlers keep child controls in proportion, and the view-menu toggles show
 * or hide the status bar and side panels. The field currentPosition records which of thirteen
 * layouts is in use. The menu handlers and the drag handlers read it, pick a target layout and
 * call Arrange, which moves the panels between MainPanel, BottomPanel and the form and then stores
 * the new number.
 */
using System;
using System.Collections;
using System.Security;
using System.Resources;
using System.ServiceProcess;
using System.Management;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;
using Microsoft.Win32;

using com.cyvilix.common;
using com.cyvilix.admin.common;

namespace com.cyvilix.admin.commongui
{
	/// <summary>
	/// The Main class of XConsole
	/// </summary>
	public partial class QuabeRel : Form, WMIGetID, GUILogInterface
	{
		/// <summary>
		/// Public static slot for the shared form, with a lock object beside it; nothing in this
		/// part reads or writes either one.
		/// </summary>
		public static QuabeRel _instance = null;
		public static object _instanceLock = new object();
		/// <summary>
		/// Tab positions for the all, active and offline agent lists, numbered 0, 1 and 2 in that
		/// order.
		/// </summary>
		public int AllAgentTabIndex = 0;
		public int ActiveAgentTabIndex = 1;
		public int OfflineAgentTabIndex = 2;

        /// <summary>
        /// Shows the getting started text when the first link on the info group box is clicked.
        /// </summary>
        private void firstLinkOnInfoGroupBoxLinkClicked( object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
			// Builds a fresh modal text popup on each click, so closing it leaves no state behind.
			PopText popText = new PopText();
			popText.RichText="XConsole supports copying and installation of files through two means:  WMI and cyviLix Client Agents.  WMI stands for Windows Management and Instrumentation and has native support on any Windows platform.  cyviLix Client Agents provide a greater array of functionality and transport mechanisms for bulk install and copying of software.  Please follow these steps to use XConsole (Refer to Help/Getting Started for detailed instructions):\n\n\t1. Install the Agent: Click on the menu-item \"Client-Admin->Install Agent By WMI\". If WMI is doesn't work on your machines, install the Client Agent manually.  The instructions for this are available by clicking on menu-item \"Client-Admin->Install Agent Manually\".  Agents are installed as a Windows Service with the service name \"LorleNex\" on each host.\n\n\t2. Start the Agent: The agent service starts automatically on reboot.  However, after installation, if you don't want to wait for a reboot, the agent can be started by clicking on menu \"Client-Admin->Start Remote Agent\" (if WMI is functioning and you have the admin authority).  Else, manually start the service \"LorleNex\" on the remote host.  Once the service is running on the remote box, the host's name will show up in the Active Tab.  If it doesn't, try re-pinging the network by clicking on menu \"Server-Admin->Ping Network\".\n\nOnce the host name shows up in the active tab, you can install software and copy files using the agents.\nThanks again for using cyviLix Technologies and email any queries to support@xconsole.example.";
			popText.Title="Getting Started";
			// The dialog is owned by the shared QuabeRel.Instance rather than by this, so it stays
			// on top of that window.
			popText.ShowDialog(QuabeRel.Instance);
        }

        /// <summary>
        /// Shows the report of the given task in a popup.
        /// </summary>
        /// <param name="data"></param>
		private void showReport(TaskRecord data)
		{
			// The report popup gets only the path of the task's XML file and loads nothing from
			// the TaskRecord itself.
			PopXml popXml = new PopXml();
			popXml.XmlPath=data.XmlFileName;
			popXml.ShowDialog(this);
		}

        /// <summary>
        /// Retrieve the username and password used to do remote install and copy.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="hostname"></param>
		public virtual bool getID(ref String username, ref String password, String hostname)
		{
			// Implements the credential callback from WMIGetID, and a new dialog is built for each
			// request. Passing the hostname lets the user see which machine the login is for.
			UserDialog ud = new UserDialog();
			ud.Icon=(Icon)resources.GetObject("cyviLixIcon");
			ud.Hostname=hostname;
			DialogResult result;
			bool ret=false;
			// The dialog is shown again while the user presses OK with both name and password
			// empty. A name alone, or a password alone, is enough to leave the loop.
			do
			{
				result = ud.ShowDialog(this);
			}while((result==DialogResult.OK && (ud.Username.Length==0 && ud.Password.Length==0)));
			// Only Cancel counts as failure, so any other dialog result is treated like OK. On
			// failure the ref arguments keep whatever values the caller passed in.
			if(result==DialogResult.Cancel)ret=false;
			else
			{
				String domain;
				domain=ud.Domain;
				// A non-empty domain is joined in front with a backslash. For example, domain
				// "CORP" and user "admin" give "CORP\admin", while an empty domain gives just
				// "admin".
				if(domain.Length>0)username=domain+"\\";
				else username="";
				username=username+ud.Username;
				password=ud.Password;
				ret=true;
			}
			return ret;
        }

        /// <summary>
        /// Convert IList to string array.
        /// </summary>
        /// <param name="tabList"></param>
        public static String[] copyList(IList tabList)
        {
            // Adapter wraps the IList instead of copying it, so the loop reads the caller's list
            // directly.
            ArrayList aclist = ArrayList.Adapter(tabList);
            String[] hostNames = null;
            // An empty list returns null, not an empty array, so callers must check for null. Each
            // element is cast to String, so a non-string element throws an InvalidCastException.
            if (aclist != null && aclist.Count > 0)
            {
                hostNames = new String[aclist.Count];
                for (int i = 0; i < aclist.Count; i++)
                    hostNames[i] = (String)aclist[i];
            }
            return hostNames;
		}

        private void OnRightPanelSizeChange(object sender, EventArgs e)
        {
            // The tree keeps a 250-pixel strip beside it and a 25-pixel strip below it. For a
            // panel 800 wide and 600 high, the tree is 550 by 575.
            taskReportTree.Width = RightPanel.Width - 250;
            taskReportTree.Height = RightPanel.Height - 25;
            // Both group boxes are centred in the panel. For a panel 800 by 600 and a box 300 by
            // 200, the location is ((800-300)/2, (600-200)/2) = (250, 200).
            inputGroupBox.Location = new Point((RightPanel.Width - inputGroupBox.Width) / 2, (RightPanel.Height - inputGroupBox.Height) / 2);
            infoGroupBox.Location = new Point((RightPanel.Width - infoGroupBox.Width) / 2, (RightPanel.Height - infoGroupBox.Height) / 2);
        }
        private void OnAgentPanelSizeChange(object sender, EventArgs e)
        {
            // The bar is kept 36 pixels narrower than its panel; the log bar below is kept 136
            // pixels narrower than its panel.
            AgentFloatingBar.Width = AgentPanel.Width - 36;
        }
        private void OnLogPanelSizeChange(object sender, EventArgs e)
        {
            LogFloatingBar.Width = LogPanel.Width - 136;
        }
        private void OnStatusBarViewMenuClick(object sender, EventArgs e)
        {
            // The menu check mark is the only record of whether the status bar is shown. Arrange
            // reads the same mark when it re-adds the bar.
            if (StatusBarViewMenu.Checked)
            {
                Controls.Remove(statusBar);
                StatusBarViewMenu.Checked = false;
            }
            else
            {
                Controls.Add(statusBar);
                StatusBarViewMenu.Checked = true;
            }
        }
        private void OnServerConsoleViewMenuClick(object sender, EventArgs e)
        {
            // A click on the log collapse button always hides the log, whatever the menu state.
            // Each layout with the log visible maps to the matching layout without it, for example
            // 1 (agent left, log below) becomes 12 (agent left only).
            if (ServerConsoleViewMenu.Checked || sender == LogCollapseButton)
            {
                if (currentPosition == 1) Arrange(12);
                if (currentPosition == 2 || currentPosition == 4 || currentPosition == 5 || currentPosition == 6) Arrange(8);
                if (currentPosition == 3) Arrange(11);
                if (currentPosition == 7 || currentPosition == 9 || currentPosition == 10) Arrange(13);
                ServerConsoleViewMenu.Checked = false;
            }
            else
            {
                // Showing the log reverses the hide mapping. Layout 8 goes back to 5, with both
                // panels below, because the earlier position is not remembered. In layouts 1 to 6,
                // 9 and 10 no Arrange call matches, and only the check mark changes.
                if (currentPosition == 13) Arrange(7);
                if (currentPosition == 12) Arrange(1);
                if (currentPosition == 11) Arrange(3);
                if (currentPosition == 8) Arrange(5);
                ServerConsoleViewMenu.Checked = true;
            }
        }
        private void OnHideOnMinimizedViewMenuClick(object sender, EventArgs e)
        {
            if (HideOnMinimizedViewMenu.Checked)
            {
                // Stores the choice in the admin configuration; this handler does not minimise or
                // hide the form itself.
                XmlAdminConfig.HideOnMinimized = false;
                HideOnMinimizedViewMenu.Checked = false;
            }
            else
            {
                XmlAdminConfig.HideOnMinimized = true;
                HideOnMinimizedViewMenu.Checked = true;
            }
        }
        private void OnAgentPanelViewMenuClick(object sender, EventArgs e)
        {
            // Hiding the agent panel works like hiding the log. Layouts with both panels go to 7
            // (log below only), 2 goes to 10, 4 goes to 9, and the agent-only layouts 8, 11 and 12
            // go to 13, with neither panel shown.
            if (AgentPanelViewMenu.Checked || sender == AgentCollapseButton)
            {
                if (currentPosition == 1 || currentPosition == 3 || currentPosition == 5 || currentPosition == 6) Arrange(7);
                if (currentPosition == 2) Arrange(10);
                if (currentPosition == 4) Arrange(9);
                if (currentPosition == 8 || currentPosition == 11 || currentPosition == 12) Arrange(13);
                AgentPanelViewMenu.Checked = false;
            }
            else
            {
                // Showing the agent panel maps 7 to 1, 9 to 4, 10 to 2 and 13 to 12. Layouts that
                // already show the agent match none of these.
                if (currentPosition == 7) Arrange(1);
                if (currentPosition == 9) Arrange(4);
                if (currentPosition == 10) Arrange(2);
                if (currentPosition == 13) Arrange(12);
                AgentPanelViewMenu.Checked = true;
            }
        }

        /// <summary>
        /// Status-bar hint shown while the pointer is over the drag bar, and reset when it leaves.
        /// </summary>
        private void AgentPanelBarMouseEnter(object sender, MouseEventArgs e)
        {
            Cursor.Current = Cursors.Hand;
            messageStatusBarPanel.Text = "Server running.\t\tDrag this button to move the Panel";
        }
        private void AgentPanelBarMouseExit(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.Default;
            messageStatusBarPanel.Text = "Server running.";
        }
        private void AgentPanelBarMouseDown(object sender, MouseEventArgs e)
        {
            Cursor.Current = Cursors.Hand;
            messageStatusBarPanel.Text = "Server running.";
            // Records the bar panel's horizontal centre and the bottom panel's top edge at the
            // start of the drag. Mouse-up adds these to the bar-relative e.X and e.Y to estimate
            // where the drop lands on the form.
            xfactor = AgentPanel.Left + AgentPanel.Width / 2;
            yfactor = BottomPanel.Top;
        }
        private void AgentPanelBarMouseUp(object sender, MouseEventArgs e)
        {
            Cursor.Current = Cursors.Default;
            // From layout 1 (agent on the left), a drop within 45 pixels of the bottom panel's top
            // edge, or below it, docks the agent below: the left half gives 5 and the right half
            // gives 6. A drop higher up and past the middle of RightPanel gives 3.
            if (currentPosition == 1)
                if (e.Y + 45 > BottomPanel.Top)
                    if (e.X < BottomPanel.Width / 2) Arrange(5); else Arrange(6);
                else
                    if (e.X > RightPanel.Width / 2) Arrange(3);
            // In layout 3 the bar sits on the right, so xfactor is added to e.X. For example, with
            // AgentPanel.Left 600 and Width 200, xfactor is 700, and a drop at e.X = -500 gives
            // 200. That is less than half of an 800-wide RightPanel, so Arrange(1) runs.
            if (currentPosition == 3)
                if (e.Y + 45 > BottomPanel.Top)
                    if (xfactor + e.X < BottomPanel.Width / 2) Arrange(5); else Arrange(6);
                else
                    if (xfactor + e.X < RightPanel.Width / 2) Arrange(1);
            // With the agent already below, e.Y plus yfactor tells whether the drop stayed in the
            // bottom area. If so, only a switch to the other side (6) is possible. Otherwise the
            // panel moves up, to 1 if left of centre and to 3 if right.
            if (currentPosition == 5)
                if (e.Y + yfactor > BottomPanel.Top)
                {
                    if (e.X > BottomPanel.Width / 2) Arrange(6);
                }
                else
                    if (e.X < RightPanel.Width / 2) Arrange(1); else Arrange(3);
            // Mirror of layout 5 for the agent docked on the right of the bottom area, so the
            // centre offset is added before comparing.
            if (currentPosition == 6)
                if (e.Y + yfactor > BottomPanel.Top)
                {
                    if (xfactor + e.X < BottomPanel.Width / 2) Arrange(5);
                }
                else
                    if (xfactor + e.X < RightPanel.Width / 2) Arrange(1); else Arrange(3);
            // In layout 8 the agent is alone below, and only a drop above the bottom panel's top
            // edge moves it. It then docks left (12) or right (11) depending on which half of
            // RightPanel it lands in.
            if (currentPosition == 8 && e.Y + yfactor < BottomPanel.Top)
                if (e.X < RightPanel.Width / 2) Arrange(12); else Arrange(11);
            // From the agent-only side layouts, a drop in the lowest quarter of MainPanel's height
            // moves the agent below (8). Otherwise it can switch sides.
            if (currentPosition == 11)
                if (e.Y > MainPanel.Height * 3 / 4) Arrange(8);
                else if (xfactor + e.X < RightPanel.Width / 2) Arrange(12);
            if (currentPosition == 12)
                if (e.Y > MainPanel.Height * 3 / 4) Arrange(8);
                else if (e.X > RightPanel.Width / 2) Arrange(11);
        }

        private void LogPanelBarMouseDown(object sender, MouseEventArgs e)
        {
            Cursor.Current = Cursors.Hand;
            messageStatusBarPanel.Text = "Server running.\t\tDrag this button to move the Panel";
            // Same bookkeeping as the agent bar, but the centre is taken from LogPanel.
            xfactor = LogPanel.Left + LogPanel.Width / 2;
            yfactor = BottomPanel.Top;
        }
        private void LogPanelBarMouseUp(object sender, MouseEventArgs e)
        {
            Cursor.Current = Cursors.Default;
            messageStatusBarPanel.Text = "Server running.";
            // Log drops mirror the agent drops with the panels swapped. Here left and right in the
            // bottom area map to 6 and 5, because those layouts name the agent's side, and the log
            // then lies on the opposite side.
            if (currentPosition == 2)
                if (e.Y + 45 > BottomPanel.Top)
                    if (e.X < BottomPanel.Width / 2) Arrange(6); else Arrange(5);
                else
                    if (e.X > RightPanel.Width / 2) Arrange(4);
            if (currentPosition == 4)
                if (e.Y + 45 > BottomPanel.Top)
                    if (xfactor + e.X < BottomPanel.Width / 2) Arrange(6); else Arrange(5);
                else
                    if (xfactor + e.X < RightPanel.Width / 2) Arrange(2);
            if (currentPosition == 5)
                if (e.Y + yfactor > BottomPanel.Top)
                {
                    if (xfactor + e.X < BottomPanel.Width / 2) Arrange(6);
                }
                else
                    if (xfactor + e.X < RightPanel.Width / 2) Arrange(2); else Arrange(4);
            if (currentPosition == 6)
                if (e.Y + yfactor > BottomPanel.Top)
                {
                    if (e.X > BottomPanel.Width / 2) Arrange(5);
                }
                else
                    if (e.X < RightPanel.Width / 2) Arrange(2); else Arrange(4);
            // In layout 7 the log is alone below, and a drop above the bottom panel docks it left
            // (10) or right (9).
            if (currentPosition == 7 && e.Y + yfactor < BottomPanel.Top)
                if (e.X < RightPanel.Width / 2) Arrange(10); else Arrange(9);
            // A drop in the lowest quarter of MainPanel returns the log to the bottom area (7).
            // Otherwise it may switch between right (9) and left (10).
            if (currentPosition == 9)
                if (e.Y > MainPanel.Height * 3 / 4) Arrange(7);
                else if (xfactor + e.X < RightPanel.Width / 2) Arrange(10);
            if (currentPosition == 10)
                if (e.Y > MainPanel.Height * 3 / 4) Arrange(7);
                else if (e.X > RightPanel.Width / 2) Arrange(9);
        }

        /// <summary>
        /// Rebuilds the layout for the given number and stores it in currentPosition. A number
        /// outside 1 to 13 matches no branch and changes nothing. Adding a control to another
        /// collection moves it there, which is how a panel leaves its previous place.
        /// </summary>
        private void Arrange(int newPosition)
        {
            if (newPosition == 1)
            {
                // The splitter and bottom panel are re-added in case an earlier layout removed
                // them. The status bar is then removed and added again, so it ends up after them
                // in the form's collection, and only if the view menu has it checked.
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                vsplitter.Dock = DockStyle.Left;
                AgentPanel.Dock = DockStyle.Left;
                // In the range, the side panel comes last and the splitter just before it. Docked
                // controls are laid out from the end of the collection, so the side panel takes
                // the edge, the splitter sits next to it, and RightPanel gets what is left.
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, AgentPanel });
                LogFloatingBar.Enabled = true;
                AgentFloatingBar.Enabled = true;
                LogPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.AddRange(new Control[] { LogPanel });
                currentPosition = 1;
            }
            if (newPosition == 2)
            {
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                vsplitter.Dock = DockStyle.Left;
                LogPanel.Dock = DockStyle.Left;
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, LogPanel });
                AgentFloatingBar.Enabled = true;
                LogFloatingBar.Enabled = true;
                AgentPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.AddRange(new Control[] { AgentPanel });
                currentPosition = 2;
            }
            if (newPosition == 3)
            {
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                vsplitter.Dock = DockStyle.Right;
                AgentPanel.Dock = DockStyle.Right;
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, AgentPanel });
                LogFloatingBar.Enabled = true;
                AgentFloatingBar.Enabled = true;
                LogPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.AddRange(new Control[] { LogPanel });
                currentPosition = 3;
            }
            if (newPosition == 4)
            {
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                vsplitter.Dock = DockStyle.Right;
                LogPanel.Dock = DockStyle.Right;
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, LogPanel });
                AgentFloatingBar.Enabled = true;
                LogFloatingBar.Enabled = true;
                AgentPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.AddRange(new Control[] { AgentPanel });
                currentPosition = 4;
            }
            if (newPosition == 5)
            {
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                // Layouts 5 and 6 leave only RightPanel in MainPanel and put both side panels
                // together in the bottom area, split by the same vertical splitter.
                MainPanel.Controls.AddRange(new Control[] { RightPanel });
                vsplitter.Dock = DockStyle.Left;
                AgentPanel.Dock = DockStyle.Left;
                LogPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.AddRange(new Control[] { LogPanel, vsplitter, AgentPanel });
                LogFloatingBar.Enabled = true;
                AgentFloatingBar.Enabled = true;
                currentPosition = 5;
            }
            if (newPosition == 6)
            {
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                MainPanel.Controls.AddRange(new Control[] { RightPanel });
                vsplitter.Dock = DockStyle.Right;
                AgentPanel.Dock = DockStyle.Right;
                LogPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.AddRange(new Control[] { LogPanel, vsplitter, AgentPanel });
                LogFloatingBar.Enabled = true;
                AgentFloatingBar.Enabled = true;
                currentPosition = 6;
            }
            if (newPosition == 7)
            {
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                // Removing a control that is not in the collection does nothing, so these calls
                // clear MainPanel whatever the previous layout was. The bottom panel is also
                // stripped of the agent, which hides it.
                MainPanel.Controls.Remove(AgentPanel);
                MainPanel.Controls.Remove(LogPanel);
                MainPanel.Controls.Remove(vsplitter);
                MainPanel.Controls.AddRange(new Control[] { RightPanel });
                LogPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.Remove(AgentPanel);
                BottomPanel.Controls.AddRange(new Control[] { LogPanel });
                LogFloatingBar.Enabled = true;
                currentPosition = 7;
            }
            if (newPosition == 8)
            {
                Controls.Add(hsplitter);
                Controls.Add(BottomPanel);
                Controls.Remove(statusBar);
                if (StatusBarViewMenu.Checked) Controls.Add(statusBar);
                MainPanel.Controls.Remove(AgentPanel);
                MainPanel.Controls.Remove(LogPanel);
                MainPanel.Controls.Remove(vsplitter);
                MainPanel.Controls.AddRange(new Control[] { RightPanel });
                AgentPanel.Dock = DockStyle.Fill;
                BottomPanel.Controls.Remove(LogPanel);
                BottomPanel.Controls.AddRange(new Control[] { AgentPanel });
                AgentFloatingBar.Enabled = true;
                currentPosition = 8;
            }
            // Layouts 9 to 12 drop the bottom area and its splitter from the form. Any panel still
            // inside BottomPanel goes out of view with it, and the remaining panel docks beside
            // RightPanel.
            if (newPosition == 9)
            {
                Controls.Remove(BottomPanel);
                Controls.Remove(hsplitter);
                vsplitter.Dock = DockStyle.Right;
                LogPanel.Dock = DockStyle.Right;
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, LogPanel });
                LogFloatingBar.Enabled = true;
                currentPosition = 9;
            }
            if (newPosition == 10)
            {
                Controls.Remove(BottomPanel);
                Controls.Remove(hsplitter);
                vsplitter.Dock = DockStyle.Left;
                LogPanel.Dock = DockStyle.Left;
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, LogPanel });
                LogFloatingBar.Enabled = true;
                currentPosition = 10;
            }
            if (newPosition == 11)
            {
                Controls.Remove(BottomPanel);
                Controls.Remove(hsplitter);
                vsplitter.Dock = DockStyle.Right;
                AgentPanel.Dock = DockStyle.Right;
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, AgentPanel });
                AgentFloatingBar.Enabled = true;
                currentPosition = 11;
            }
            if (newPosition == 12)
            {
                Controls.Remove(BottomPanel);
                Controls.Remove(hsplitter);
                vsplitter.Dock = DockStyle.Left;
                AgentPanel.Dock = DockStyle.Left;
                MainPanel.Controls.AddRange(new Control[] { RightPanel, vsplitter, AgentPanel });
                AgentFloatingBar.Enabled = true;
                currentPosition = 12;
            }
            if (newPosition == 13)
            {
                // Layout 13 removes the bottom area and strips MainPanel down to RightPanel, so
                // neither side panel is shown.
                Controls.Remove(BottomPanel);
                Controls.Remove(hsplitter);
                MainPanel.Controls.Remove(AgentPanel);
                MainPanel.Controls.Remove(LogPanel);
                MainPanel.Controls.Remove(vsplitter);
                MainPanel.Controls.AddRange(new Control[] { RightPanel });
                currentPosition = 13;
            }
        }
	}
}
