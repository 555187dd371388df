/*
 * Dialog that lists the windows a project will keep and lets the user edit a ReadMe and choose two
 * save options. On Save it asks for a .nop file name and hands everything to the main form's
 * SaveProject.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// DialogSaveProject: the open windows that a project keeps, its ReadMe and its options.
	/// </summary>
	public class DialogSaveProject : Form
	{
		public ListView		lvWindows;
		public RichTextBox	rtbReadMe;
		public CheckBox		cbCharVariants, cbSources;
		private Button		bSave, bCancel;
		private FormMain	formMain;

		//------------------------------------------------------------------
		// DialogSaveProject.DialogSaveProject
		//------------------------------------------------------------------
		public DialogSaveProject(FormMain fm)
		{
			InitializeComponent ();
			formMain = fm;
			// The rows come from the main form; InitializeComponent must run first so that
			// lvWindows exists.
			lvWindows.Items.AddRange (fm.ProjectItems ());
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// DialogSaveProject.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.lvWindows = new ListView ();
			this.rtbReadMe = new RichTextBox ();
			this.cbCharVariants = new CheckBox ();
			this.cbSources = new CheckBox ();
			this.bSave = new Button ();
			this.bCancel = new Button ();
			this.SuspendLayout ();
			this.lvWindows.Columns.Add ("Window", 90, HorizontalAlignment.Left);
			this.lvWindows.Columns.Add ("File", 160, HorizontalAlignment.Left);
			this.lvWindows.Columns.Add ("Folder", 240, HorizontalAlignment.Left);
			this.lvWindows.Location = new Point (10, 10);
			this.lvWindows.Size = new Size (500, 130);
			this.lvWindows.View = View.Details;
			this.rtbReadMe.Location = new Point (10, 150);
			this.rtbReadMe.Size = new Size (500, 120);
			this.rtbReadMe.Text = "ReadMe: what this project is about.";
			this.cbCharVariants.Location = new Point (10, 280);
			this.cbCharVariants.Size = new Size (300, 22);
			this.cbCharVariants.Text = "Save character variants";
			this.cbSources.Checked = true;
			this.cbSources.Location = new Point (10, 304);
			this.cbSources.Size = new Size (300, 22);
			this.cbSources.Text = "Save dictionary sources (.dic and .nof)";
			this.bSave.Location = new Point (350, 300);
			this.bSave.Text = "Save...";
			this.bSave.Click += new EventHandler (this.bSave_Click);
			this.bCancel.DialogResult = DialogResult.Cancel;
			this.bCancel.Location = new Point (435, 300);
			this.bCancel.Text = "Cancel";
			this.CancelButton = this.bCancel;
			this.ClientSize = new Size (520, 334);
			this.Controls.AddRange (new Control[] { lvWindows, rtbReadMe, cbCharVariants, cbSources, bSave, bCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = "Save Project";
			this.ResumeLayout (false);
		}
		#endregion

		//------------------------------------------------------------------
		// DialogSaveProject.bSave_Click
		//------------------------------------------------------------------
		private void bSave_Click(object sender, EventArgs e)
		{
			SaveFileDialog d = new SaveFileDialog ();
			d.Filter = "Project (*.nop)|*.nop";
			// The Save button has no DialogResult of its own, so cancelling the file chooser
			// leaves this dialog open.
			if (d.ShowDialog () != DialogResult.OK) return;
			formMain.SaveProject (lvWindows.Items, rtbReadMe, d.FileName, cbCharVariants.Checked, cbSources.Checked);
			// The dialog closes with OK only after SaveProject has returned.
			DialogResult = DialogResult.OK;
		}
	}
}
