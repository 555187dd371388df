/*
 * A modal dialog that shows a grammar's author and lock state, lets the user type a password and
 * choose whether and how to lock the grammar, and exposes the typed password only as a hash
 * through ComputePassword. Open it through ShowDialog with the author and lock type, so the
 * controls start in the matching state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// Summary description for DialogEnterPassword.
	/// </summary>
	public class DialogEnterPassword : Form
	{
		private System.Windows.Forms.Label		label2;
		private System.Windows.Forms.Button		bOk;
		private System.Windows.Forms.Button		bCancel;
		public	System.Windows.Forms.Label		lAuthor;
		public System.Windows.Forms.CheckBox	cbLock;
		public System.Windows.Forms.RadioButton		rbNoDisplay;
		public System.Windows.Forms.RadioButton		rbCommunity;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container		components;

		public System.Windows.Forms.TextBox			tbPassword;
		FormMain	formMain;

		//------------------------------------------------------------------
		// DialogEnterPassword.Dispose
		//------------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// DialogEnterPassword.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.lAuthor = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.bOk = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.rbCommunity = new System.Windows.Forms.RadioButton();
			this.cbLock = new System.Windows.Forms.CheckBox();
			this.rbNoDisplay = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// lAuthor
			// 
			this.lAuthor.Location = new System.Drawing.Point(7, 14);
			this.lAuthor.Name = "lAuthor";
			this.lAuthor.Size = new System.Drawing.Size(213, 20);
			this.lAuthor.TabIndex = 0;
			this.lAuthor.Text = "Author:";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(100, 49);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(120, 20);
			this.tbPassword.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(7, 49);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(93, 19);
			this.label2.TabIndex = 2;
			this.label2.Text = "Enter Password:";
			// 
			// bOk
			// 
			this.bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOk.Location = new System.Drawing.Point(127, 132);
			this.bOk.Name = "bOk";
			this.bOk.Size = new System.Drawing.Size(93, 20);
			this.bOk.TabIndex = 3;
			this.bOk.Text = "OK";
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(7, 136);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(86, 20);
			this.bCancel.TabIndex = 4;
			this.bCancel.Text = "Cancel";
			// 
			// rbCommunity
			// 
			this.rbCommunity.Enabled = false;
			this.rbCommunity.Location = new System.Drawing.Point(96, 83);
			this.rbCommunity.Name = "rbCommunity";
			this.rbCommunity.Size = new System.Drawing.Size(120, 21);
			this.rbCommunity.TabIndex = 34;
			this.rbCommunity.Text = "Community Edition";
			// 
			// cbLock
			// 
			this.cbLock.Location = new System.Drawing.Point(7, 83);
			this.cbLock.Name = "cbLock";
			this.cbLock.Size = new System.Drawing.Size(81, 37);
			this.cbLock.TabIndex = 33;
			this.cbLock.Text = "Lock Grammar:";
			this.cbLock.CheckedChanged += new System.EventHandler(this.cbLock_CheckedChanged);
			// 
			// rbNoDisplay
			// 
			this.rbNoDisplay.Enabled = false;
			this.rbNoDisplay.Location = new System.Drawing.Point(96, 104);
			this.rbNoDisplay.Name = "rbNoDisplay";
			this.rbNoDisplay.Size = new System.Drawing.Size(120, 21);
			this.rbNoDisplay.TabIndex = 32;
			this.rbNoDisplay.Text = "Author";
			// 
			// DialogEnterPassword
			// 
			this.ClientSize = new System.Drawing.Size(231, 164);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.rbCommunity,
																		  this.cbLock,
																		  this.rbNoDisplay,
																		  this.bCancel,
																		  this.bOk,
																		  this.label2,
																		  this.tbPassword,
																		  this.lAuthor});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "DialogEnterPassword";
			this.Text = "Grammar is locked";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		//------------------------------------------------------------------
		// DialogEnterPassword
		//------------------------------------------------------------------
		public DialogEnterPassword (FormMain fm)
		{
			formMain	= fm;
			InitializeComponent();
		}

		//------------------------------------------------------------------
		// DialogEnterPassword.ShowDialog
		//------------------------------------------------------------------
		public DialogResult ShowDialog (string author, int locktype)
		{
			lAuthor.Text	= author;
			tbPassword.Text	= "";
			// Lock type 0 clears locking, 1 selects the Author option and 2 the Community Edition
			// option. cbLock is set before the radio buttons because its change handler unchecks
			// both, and any other lock type keeps the controls as they were.
			if (locktype==0)
			{
				Text					= "Grammar is not locked";
				tbPassword.Text			= "";
				cbLock.Checked			= false;
				rbNoDisplay.Enabled		= false; // Nooj v3.feb17'08
				rbCommunity.Enabled		= false; // Nooj v3.feb17'08
				rbNoDisplay.Checked		= false;
				rbCommunity.Checked		= false;
			}
			else if (locktype==1)
			{
				Text					= "Grammar is locked";
				cbLock.Checked			= true;
				rbNoDisplay.Enabled		= true;
				rbNoDisplay.Checked		= true;
				rbCommunity.Enabled		= true;
				// A locked grammar shows this fixed text in the password box; if the user leaves
				// it unedited, ComputePassword hashes this text.
				tbPassword.Text			= "*****";
			}
			else if (locktype==2)
			{
				Text					= "Grammar is locked";
				cbLock.Checked			= true;
				rbNoDisplay.Enabled		= true;
				rbCommunity.Enabled		= true;
				rbCommunity.Checked		= true;
				tbPassword.Text			= "*****";
			}
			return base.ShowDialog ();
		}

		//------------------------------------------------------------------
		// DialogEnterPassword.ComputePassword
		//------------------------------------------------------------------
		public string ComputePassword ()
		{			
			return Utilities.ComputeHash (tbPassword.Text); // 14/6/10
		}

		/// <summary>
		// DialogEnterPassword.cbLock_CheckedChanged
		/// </summary>
		private void cbLock_CheckedChanged(object sender, System.EventArgs e)
		{
			if (cbLock.Checked==false)
			{
				rbNoDisplay.Enabled		= false;
				rbCommunity.Enabled		= false;
			}
			else
			{
				rbNoDisplay.Enabled		= true;
				// Community Edition locking stays unavailable when the main form reports a demo
				// version.
				rbCommunity.Enabled		= !formMain.DemoVersion;
			}
			// Both options are cleared on every toggle, so the user must pick one again after
			// checking the box.
			rbNoDisplay.Checked		= false;
			rbCommunity.Checked		= false;
		}
	}
}
