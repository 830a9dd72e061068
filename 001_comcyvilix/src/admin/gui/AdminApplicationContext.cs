using System;
using System.Windows.Forms;
using com.cyvilix.admin.common;
using com.cyvilix.admin.commongui;

namespace com.cyvilix.admin.gui
{
	/// <summary>
	/// Runs the console: QuabeRel.Instance is the main form, so the message loop ends when it
	/// closes. With HideOnMinimized set, minimizing hides the form and a tray icon brings it back.
	/// </summary>
	public class AdminApplicationContext : ApplicationContext
	{
		private NotifyIcon trayIcon = new NotifyIcon();

		public AdminApplicationContext()
		{
			QuabeRel form = QuabeRel.Instance;
			trayIcon.Icon = form.Icon;
			trayIcon.Text = "XConsole";
			trayIcon.DoubleClick += new EventHandler(OnTrayIconDoubleClick);
			form.Resize += new EventHandler(OnFormResize);
			MainForm = form;
		}

		private void OnFormResize(object sender, EventArgs e)
		{
			if (MainForm.WindowState == FormWindowState.Minimized && XmlAdminConfig.HideOnMinimized)
			{
				trayIcon.Visible = true;
				MainForm.Hide();
			}
		}

		private void OnTrayIconDoubleClick(object sender, EventArgs e)
		{
			trayIcon.Visible = false;
			MainForm.Show();
			MainForm.WindowState = FormWindowState.Normal;
		}

		protected override void ExitThreadCore()
		{
			trayIcon.Dispose();
			base.ExitThreadCore();
		}
	}
}
