using System.Drawing;
using System.Windows.Forms;

namespace com.cyvilix.admin.commongui
{
	/// <summary>
	/// Help/About: the product name and the version of the running XConsole.
	/// </summary>
	public class AboutForm : Form
	{
		public AboutForm()
		{
			Label aboutLabel = new Label();
			aboutLabel.Text = "XConsole\r\nVersion " + Application.ProductVersion + "\r\n\r\ncyviLix Technologies";
			aboutLabel.TextAlign = ContentAlignment.MiddleCenter;
			aboutLabel.Dock = DockStyle.Fill;
			Button okButton = new Button();
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Dock = DockStyle.Bottom;
			// Docking is laid out from the last control added backwards, so the bottom button is
			// placed first and the label fills what remains.
			Controls.Add(aboutLabel);
			Controls.Add(okButton);
			// Enter and Escape both close the dialog with DialogResult.OK.
			AcceptButton = okButton;
			CancelButton = okButton;
			Text = "About XConsole";
			ClientSize = new Size(300, 150);
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
