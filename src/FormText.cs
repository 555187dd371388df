using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormText: the window of one text (a .txt imported, a .not, or a text of a corpus).
	/// </summary>
	public class FormText : Form
	{
		public Ntext			MyText;
		public string			FullName;
		public Engine			engine;
		public RichTextBox		rtbText;
		public CheckBox			cbMft;
		public bool				BeingClosed;
		public ArrayList		cs, absbegaddresses, absendaddresses;	// colours and spans of partial colouring
		public bool				IsColored;
		public bool				Modified;

		private Label			lStats;
		private Panel			pTop;
		private FormMain		formMain;
		private FormCorpus		formCorpus;

		//------------------------------------------------------------------
		// FormText.FormText: fc is the corpus of the text, or null
		//------------------------------------------------------------------
		public FormText(FormMain fm, FormCorpus fc, string fullname, Ntext text)
		{
			InitializeComponent ();
			formMain	= fm;
			formCorpus	= fc;
			MdiParent	= fm;
			rtbText.Font = (Font) fm.preferences.TFont.Clone ();
			ResetFormText (fullname, text, true);
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// FormText.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.rtbText = new RichTextBox ();
			this.cbMft = new CheckBox ();
			this.lStats = new Label ();
			this.pTop = new Panel ();
			this.pTop.SuspendLayout ();
			this.SuspendLayout ();
			//
			// lStats
			//
			this.lStats.Dock = DockStyle.Fill;
			this.lStats.Name = "lStats";
			//
			// cbMft
			//
			this.cbMft.Dock = DockStyle.Right;
			this.cbMft.Name = "cbMft";
			this.cbMft.Text = "Show Text Annotation Structure";
			this.cbMft.Width = 220;
			//
			// pTop
			//
			this.pTop.Controls.Add (this.lStats);
			this.pTop.Controls.Add (this.cbMft);
			this.pTop.Dock = DockStyle.Top;
			this.pTop.Height = 40;
			//
			// rtbText
			//
			this.rtbText.Dock = DockStyle.Fill;
			this.rtbText.HideSelection = false;
			this.rtbText.Name = "rtbText";
			this.rtbText.ReadOnly = true;
			this.rtbText.BackColor = Color.White;
			//
			// FormText
			//
			this.ClientSize = new Size (640, 420);
			this.Controls.Add (this.rtbText);
			this.Controls.Add (this.pTop);
			this.Name = "FormText";
			this.Closing += new System.ComponentModel.CancelEventHandler (this.FormText_Closing);
			this.pTop.ResumeLayout (false);
			this.ResumeLayout (false);
		}
		#endregion

		//------------------------------------------------------------------
		// FormText.ResetFormText: shows another text in the window
		//------------------------------------------------------------------
		public void ResetFormText(string fullname, Ntext text, bool showColors)
		{
			FullName	= fullname;
			MyText		= text;
			Modified	= false;
			if (text == null) return;
			rtbText.RightToLeft = text.Lan.RightToLeft ? RightToLeft.Yes : RightToLeft.No;
			rtbText.Text = text.buffer;
			UpdateTitle ();
			UpdateStats ();
			if (showColors && formCorpus != null && formCorpus.IsColored)
			{
				cs = new ArrayList (); absbegaddresses = new ArrayList (); absendaddresses = new ArrayList ();
				for (int i = 0; i < formCorpus.fnames.Count; i++)
				{
					if (Path.Combine (formCorpus.FullName + "_dir", (string) formCorpus.fnames[i]) != fullname) continue;
					cs.Add (formCorpus.cs[i]);
					absbegaddresses.Add (formCorpus.absbegaddresses[i]);
					absendaddresses.Add (formCorpus.absendaddresses[i]);
				}
				IsColored = cs.Count > 0;
				PartialColorText (true);
			}
		}

		//------------------------------------------------------------------
		// FormText.UpdateTitle
		//------------------------------------------------------------------
		public void UpdateTitle()
		{
			Text = Path.GetFileName (FullName) + (Modified ? " (modified)" : "");
		}

		//------------------------------------------------------------------
		// FormText.UpdateStats
		//------------------------------------------------------------------
		public void UpdateStats()
		{
			string s = MyText.Lan.EngName + " text: " + MyText.buffer.Length + " characters";
			if (MyText.mft != null)
				s += ", " + MyText.nbOfTextUnits + " text units";
			lStats.Text = s;
		}

		//------------------------------------------------------------------
		// FormText.Modify
		//------------------------------------------------------------------
		public void Modify()
		{
			Modified = true;
			UpdateTitle ();
		}

		//------------------------------------------------------------------
		// FormText.Save: to FullName, as a .not
		//------------------------------------------------------------------
		public void Save()
		{
			MyText.Save (FullName);
			Modified = false;
			UpdateTitle ();
		}

		//------------------------------------------------------------------
		// FormText.PartialColorText: paints each span absbeg[i]..absend[i] in cs[i]
		//------------------------------------------------------------------
		public void PartialColorText(bool b)
		{
			if (cs == null) return;
			for (int i = 0; i < cs.Count; i++)
			{
				int beg = (int) absbegaddresses[i];
				rtbText.Select (beg, (int) absendaddresses[i] - beg);
				rtbText.SelectionColor = (Color) cs[i];
			}
			rtbText.Select (0, 0);
		}

		//------------------------------------------------------------------
		// FormText.LocateText: selects a span and scrolls to it
		//------------------------------------------------------------------
		public void LocateText(int absBeg, int absEnd)
		{
			rtbText.Select (absBeg, absEnd - absBeg);
			rtbText.ScrollToCaret ();
		}

		//------------------------------------------------------------------
		// FormText.LocateTextUnit: the number of the text unit that holds the address (or the last
		// unit before it); 0 before the first unit
		//------------------------------------------------------------------
		public int LocateTextUnit(int absAddress)
		{
			int[] addresses = MyText.mft.tuAddresses;
			int lo = 1, hi = addresses.Length - 1, res = 0;
			while (lo <= hi)
			{
				int mid = (lo + hi) / 2;
				if (addresses[mid] <= absAddress) { res = mid; lo = mid + 1; }
				else hi = mid - 1;
			}
			return res;
		}

		//------------------------------------------------------------------
		// FormText.FormText_Closing
		//------------------------------------------------------------------
		private void FormText_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			BeingClosed = true;
			if (formCorpus != null && formCorpus.formText == this) formCorpus.formText = null;
		}
	}
}
