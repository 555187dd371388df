/*
 * Modal dialog that asks for a new corpus's language and how its texts are cut into text units: by
 * a delimiter regular expression or by named XML elements. The caller reads the public controls
 * and XmlNodes after the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// DialogNewCorpus: the language of a new corpus, and how its texts are split into text units.
	/// </summary>
	public class DialogNewCorpus : Form
	{
		public ComboBox		cbLanguage;
		public RadioButton	rbDelimiter;
		public RadioButton	rbXml;
		public TextBox		tbDelimiter;
		public TextBox		tbXmlNodes;
		private Button		bOk;
		private Button		bCancel;

		//------------------------------------------------------------------
		// DialogNewCorpus.DialogNewCorpus
		//------------------------------------------------------------------
		public DialogNewCorpus(FormMain fm)
		{
			InitializeComponent ();
			cbLanguage.Items.AddRange (Language.GetAllLanguages ());
			// Preselects the default language from the preferences among the languages just added,
			// so the list must be filled before this line.
			cbLanguage.SelectedItem = fm.preferences.deflanguage;
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// DialogNewCorpus.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.cbLanguage = new ComboBox ();
			this.rbDelimiter = new RadioButton ();
			this.rbXml = new RadioButton ();
			this.tbDelimiter = new TextBox ();
			this.tbXmlNodes = new TextBox ();
			this.bOk = new Button ();
			this.bCancel = new Button ();
			this.SuspendLayout ();
			this.cbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbLanguage.Location = new Point (12, 12);
			this.cbLanguage.Width = 120;
			this.rbDelimiter.Checked = true;
			this.rbDelimiter.Location = new Point (12, 48);
			this.rbDelimiter.Size = new Size (205, 22);
			this.rbDelimiter.Text = "Units end at (regular expression):";
			this.tbDelimiter.Location = new Point (220, 48);
			this.tbDelimiter.Width = 120;
			this.tbDelimiter.Text = "\\n";
			this.rbXml.Location = new Point (12, 80);
			this.rbXml.Size = new Size (200, 22);
			this.rbXml.Text = "Text units are XML elements:";
			this.tbXmlNodes.Location = new Point (220, 80);
			this.tbXmlNodes.Width = 120;
			this.tbXmlNodes.Text = "<s>";
			this.bOk.DialogResult = DialogResult.OK;
			this.bOk.Location = new Point (184, 120);
			this.bOk.Text = "OK";
			this.bCancel.DialogResult = DialogResult.Cancel;
			this.bCancel.Location = new Point (265, 120);
			this.bCancel.Text = "Cancel";
			this.AcceptButton = this.bOk;
			this.CancelButton = this.bCancel;
			this.ClientSize = new Size (352, 156);
			this.Controls.AddRange (new Control[] { cbLanguage, rbDelimiter, tbDelimiter, rbXml, tbXmlNodes, bOk, bCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = "New Corpus";
			this.ResumeLayout (false);
		}
		#endregion

		//------------------------------------------------------------------
		// DialogNewCorpus.XmlNodes: "<s> <p>" -> { "s", "p" }; null when units are delimited
		//------------------------------------------------------------------
		public string[] XmlNodes()
		{
			// Returns null, not an empty array, whenever the delimiter option is chosen.
			if (!rbXml.Checked) return null;
			// Angle brackets, spaces and commas all separate names, and empty pieces are dropped,
			// so "<s>,<p>" also gives { "s", "p" } and an empty box gives an empty array.
			return tbXmlNodes.Text.Split (new char[] { '<', '>', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
