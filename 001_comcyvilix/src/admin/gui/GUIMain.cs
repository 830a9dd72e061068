/*
 * Starts the admin GUI: after AdminManager.setupAdmin succeeds, it runs the Windows Forms message
 * loop on an AdminApplicationContext, logging and showing any exception.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using com.cyvilix.common;
using com.cyvilix.admin.common;
using com.cyvilix.admin.commongui;

namespace com.cyvilix.admin.gui
{
	public class GUIMain
	{
		[STAThread]
		private static void Main()
		{
			try
			{
				//setup singleton admin
				if (!AdminManager.setupAdmin())
				{
					// A false setup result exits quietly, with no UI.
					return;
				}
				AdminApplicationContext context = new AdminApplicationContext();
				Application.Run(context);
			}
			catch (Exception e)
			{
				Log.Error("Cyvilix ErrorCode: GUIM 1001", e);
				MessageBox.Show(e.Message, "Fatal Error ", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button3);
			}
		}
	}
}
