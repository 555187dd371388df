using System;
using System.IO;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormDocumentation: a help window that shows an RTF file of the document folder.
	/// </summary>
	public class FormDocumentation : Form
	{
		private RichTextBox	rtbText;
		private string		fullName;

		//------------------------------------------------------------------
		// FormDocumentation.FormDocumentation: the file is read when the window is shown
		//------------------------------------------------------------------
		public FormDocumentation(FormMain fm, string title, string rtfFile)
		{
			rtbText = new RichTextBox ();
			rtbText.Dock = DockStyle.Fill;
			rtbText.ReadOnly = true;
			Controls.Add (rtbText);
			MdiParent = fm;
			Text = title;
			fullName = Path.Combine (fm.docDir, rtfFile);
			VisibleChanged += new EventHandler (FormDocumentation_VisibleChanged);
		}

		//------------------------------------------------------------------
		// FormDocumentation.FormDocumentation_VisibleChanged
		//------------------------------------------------------------------
		private void FormDocumentation_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible && rtbText.TextLength == 0 && File.Exists (fullName))
				rtbText.LoadFile (fullName, RichTextBoxStreamType.RichText);
		}
	}
}
