using System.Drawing;
using System.Windows.Forms;

namespace com.cyvilix.admin.commongui
{
	/// <summary>
	/// Asks for the account used on a remote host: username, password and an optional domain.
	/// </summary>
	public class UserDialog : Form
	{
		private Label hostLabel = new Label();
		private TextBox usernameBox = new TextBox();
		private TextBox passwordBox = new TextBox();
		private TextBox domainBox = new TextBox();

		public UserDialog()
		{
			// Stays empty until Hostname is set.
			hostLabel.SetBounds(10, 10, 280, 20);
			AddField("Username:", usernameBox, 40);
			AddField("Password:", passwordBox, 70);
			AddField("Domain:", domainBox, 100);
			// Only the display is masked; Password returns the plain text.
			passwordBox.PasswordChar = '*';
			Button okButton = new Button();
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.SetBounds(120, 135, 75, 25);
			Button cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.SetBounds(205, 135, 75, 25);
			// Each field's label and box are added by AddField; only the host label and the
			// buttons are added here.
			Controls.AddRange(new Control[] { hostLabel, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Text = "Remote Login";
			ClientSize = new Size(300, 170);
			StartPosition = FormStartPosition.CenterParent;
		}

		private void AddField(string caption, TextBox box, int top)
		{
			Label label = new Label();
			label.Text = caption;
			// The label sits 3 px below its box's top so the caption lines up with the box text.
			label.SetBounds(10, top + 3, 80, 20);
			box.SetBounds(90, top, 190, 20);
			Controls.Add(label);
			Controls.Add(box);
		}

		public string Hostname
		{
			// Write-only: the host name only changes this label's text.
			set { hostLabel.Text = "Account on " + value + ":"; }
		}

		public string Username
		{
			get { return usernameBox.Text; }
		}

		public string Password
		{
			get { return passwordBox.Text; }
		}

		public string Domain
		{
			get { return domainBox.Text; }
		}
	}
}
