using System.Drawing;
using System.Windows.Forms;

namespace com.cyvilix.admin.commongui
{
	/// <summary>
	/// A read-only text window: Title is its caption and RichText its contents.
	/// </summary>
	public class PopText : Form
	{
		private RichTextBox textBox = new RichTextBox();

		public PopText()
		{
			textBox.ReadOnly = true;
			textBox.Dock = DockStyle.Fill;
			Controls.Add(textBox);
			ClientSize = new Size(600, 400);
			StartPosition = FormStartPosition.CenterParent;
		}

		public string RichText
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}

		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}
	}
}
