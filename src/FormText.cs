/*
 * Shows one text in a read-only rich text box, with a statistics label and an optional panel that
 * draws the annotation graph of the text unit under the caret. The constructor copies the
 * preferred font and calls ResetFormText, which loads the buffer, title and statistics and, for a
 * coloured corpus, copies and paints the corpus spans that belong to this file. LinguisticAnalysis
 * runs the engine steps in a fixed order and marks the text modified. Caret moves and panel clicks
 * rebuild or re-select the drawn graph, and closing the window closes its dependent windows and
 * unlinks it from its corpus.
 */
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
		/// <summary>
		/// Set only in FormText_Closing, and before the dependent windows are closed.
		/// </summary>
		public bool				BeingClosed;
		public FormConcordance	formConcordance;
		public FormAmbiguities	formAmbiguities;
		public DialogExportXml	dialogExportXml;
		public FormLocate		formLocate;
		/// <summary>
		/// The three lists are parallel: entry i of each describes the same span, and ResetFormText
		/// fills them together.
		/// </summary>
		public ArrayList		cs, absbegaddresses, absendaddresses;	// colours and spans of partial colouring
		public bool				IsColored;
		public bool				Modified;

		private Label			lStats;
		private Panel			pTop;
		private Panel			pMftBack;		// the visible frame of the annotation structure
		private Panel			pMft;			// the annotation structure of one text unit
		private Label			lComment;		// the selected annotation
		private TuGraph			tuGraph;
		/// <summary>
		/// Zero means no unit is drawn; ShowMft compares against it to skip rebuilding while the
		/// caret stays in the same unit.
		/// </summary>
		private int				mftTunb;		// the text unit shown in pMft
		private int				selectedAddress;
		private FormMain		formMain;
		private FormCorpus		formCorpus;

		//------------------------------------------------------------------
		// FormText.FormCorpus: the corpus of the text, or null
		//------------------------------------------------------------------
		public FormCorpus FormCorpus
		{
			get { return formCorpus; }
		}

		//------------------------------------------------------------------
		// FormText.FormText: fc is the corpus of the text, or null
		//------------------------------------------------------------------
		public FormText(FormMain fm, FormCorpus fc, string fullname, Ntext text)
		{
			InitializeComponent ();
			formMain	= fm;
			formCorpus	= fc;
			MdiParent	= fm;
			// The font is cloned, so the text box does not hold the preferences' own font object.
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
			this.pMftBack = new Panel ();
			this.pMft = new Panel ();
			this.lComment = new Label ();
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
			this.cbMft.Dock = DockStyle.Bottom;
			this.cbMft.Name = "cbMft";
			this.cbMft.Text = "Show Text Annotation Structure";
			this.cbMft.CheckedChanged += new EventHandler (this.cbMft_CheckedChanged);
			//
			// pMftBack, pMft, lComment
			//
			this.pMftBack.AutoScroll = true;
			this.pMftBack.BackColor = Color.White;
			this.pMftBack.BorderStyle = BorderStyle.Fixed3D;
			this.pMftBack.Controls.Add (this.pMft);
			this.pMftBack.Dock = DockStyle.Bottom;
			this.pMftBack.Height = 220;
			this.pMftBack.Visible = false;
			this.pMft.Controls.Add (this.lComment);
			this.pMft.Location = new Point (0, 0);
			this.pMft.Paint += new PaintEventHandler (this.pMft_Paint);
			this.pMft.MouseDown += new MouseEventHandler (this.pMft_MouseDown);
			this.lComment.AutoSize = true;
			this.lComment.BackColor = Color.LightYellow;
			this.lComment.Visible = false;
			//
			// pTop
			//
			this.pTop.Controls.Add (this.lStats);
			this.pTop.Controls.Add (this.cbMft);
			this.pTop.Dock = DockStyle.Top;
			this.pTop.Height = 58;
			//
			// rtbText
			//
			this.rtbText.Dock = DockStyle.Fill;
			this.rtbText.HideSelection = false;
			this.rtbText.Name = "rtbText";
			this.rtbText.ReadOnly = true;
			this.rtbText.BackColor = Color.White;
			this.rtbText.SelectionChanged += new EventHandler (this.rtbText_SelectionChanged);
			//
			// FormText
			//
			this.ClientSize = new Size (640, 420);
			this.Controls.Add (this.rtbText);
			this.Controls.Add (this.pMftBack);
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
			// With a null text only the name and flag change; the box keeps its previous content,
			// title and statistics.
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
					// Only corpus entries whose path, built as the corpus name plus "_dir" and the
					// file name, equals this text's name are kept; e.g. "C:\a.noc" and "t1.not"
					// give "C:\a.noc_dir\t1.not". The comparison is exact, so a difference in case
					// does not match.
					if (Path.Combine (formCorpus.FullName + "_dir", (string) formCorpus.fnames[i]) != fullname) continue;
					cs.Add (formCorpus.cs[i]);
					absbegaddresses.Add (formCorpus.absbegaddresses[i]);
					absendaddresses.Add (formCorpus.absendaddresses[i]);
				}
				// True only when at least one span matched; with none, PartialColorText paints
				// nothing and just clears the selection.
				IsColored = cs.Count > 0;
				PartialColorText (true);
			}
		}

		//------------------------------------------------------------------
		// FormText.LinguisticAnalysis: loads the resources selected for the text's language, and
		// applies them; false and a message on failure
		//------------------------------------------------------------------
		public bool LinguisticAnalysis(out string errorMessage)
		{
			// A fresh engine is created for the text's language on every analysis.
			engine = formMain.NewEngine (MyText.Lan);
			// The dictionary and syntax lists are looked up by the language's IsoName; on failure
			// nothing in the text has been changed yet.
			if (!engine.LoadResources ((ArrayList) formMain.preferences.ldic[MyText.Lan.IsoName],
				(ArrayList) formMain.preferences.lsyn[MyText.Lan.IsoName], true, out errorMessage)) return false;
			// Units are delimited only when the text has none, so a second analysis reuses the
			// existing units.
			if (MyText.mft == null) MyText.DelimitTextUnits (engine);
			// Tokenizing must precede syntax; a failure in either stops the chain but keeps what
			// earlier steps already wrote into the text.
			if (!engine.Tokenize (null, MyText, MyText.annotations, new Hashtable (), out errorMessage)) return false;
			if (!engine.ApplySyntax (null, MyText, MyText.annotations, out errorMessage)) return false;
			// If the box was checked, the change handler hides the panel and resets mftTunb, so a
			// stale graph is not shown over new annotations.
			cbMft.Checked = false;
			UpdateStats ();
			Modify ();
			return true;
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
			int nbtransitions = 0;
			// Index 0 is skipped because units are numbered from 1, as LocateTextUnit also
			// assumes.
			if (MyText.mft != null)
				for (int tunb = 1; tunb < MyText.mft.transitions.Length; tunb++) nbtransitions += MyText.mft.transitions[tunb].Count;
			// The second line appears only once an analysis has produced tokens or annotations.
			if (nbtransitions > 0 || MyText.nbOfTokens > 0)
				s += "\n" + MyText.nbOfTokens + " tokens, " + MyText.nbOfWords + " word forms, " + nbtransitions + " annotations ("
					+ MyText.hLexemes.Count + " different lexemes, " + MyText.hPhrases.Count + " phrases), " + MyText.hUnknowns.Count + " unknown words";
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
			// The flag is cleared only after MyText.Save returns, so an exception leaves the text
			// marked modified.
			Modified = false;
			UpdateTitle ();
		}

		//------------------------------------------------------------------
		// FormText.PartialColorText: paints each span absbeg[i]..absend[i] in cs[i]
		//------------------------------------------------------------------
		public void PartialColorText(bool b)
		{
			// Without spans, as for a text outside a coloured corpus, nothing is done.
			if (cs == null) return;
			for (int i = 0; i < cs.Count; i++)
			{
				int beg = (int) absbegaddresses[i];
				// The end address is exclusive: beg 10 and end 15 colour five characters.
				rtbText.Select (beg, (int) absendaddresses[i] - beg);
				rtbText.SelectionColor = (Color) cs[i];
			}
			// Collapsing the selection stops the last span from staying highlighted; this also
			// raises SelectionChanged.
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
			// Binary search over indices 1 to Length-1 for the last unit start not after the
			// address. With starts {_, 0, 40, 95} and address 50: mid 2 has 40 <= 50, so res is 2
			// and lo is 3; mid 3 has 95 > 50, so hi is 2 and the loop ends returning 2.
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
		// FormText.cbMft_CheckedChanged: shows or hides the annotation structure
		//------------------------------------------------------------------
		private void cbMft_CheckedChanged(object sender, EventArgs e)
		{
			pMftBack.Visible = cbMft.Checked;
			// Resetting forces ShowMft to redraw even when the caret is still in the unit shown
			// before hiding.
			mftTunb = 0;
			if (cbMft.Checked) ShowMft ();
		}

		//------------------------------------------------------------------
		// FormText.rtbText_SelectionChanged: the structure follows the caret's text unit
		//------------------------------------------------------------------
		private void rtbText_SelectionChanged(object sender, EventArgs e)
		{
			if (cbMft.Checked) ShowMft ();
		}

		//------------------------------------------------------------------
		// FormText.ShowMft: lays out the annotations of the text unit at the caret
		//------------------------------------------------------------------
		private void ShowMft()
		{
			if (MyText.mft == null) return;
			int tunb = LocateTextUnit (rtbText.SelectionStart);
			// Zero means the caret lies before the first unit; the same unit as before needs no
			// rebuild.
			if (tunb == 0 || tunb == mftTunb) return;
			mftTunb = tunb;
			tuGraph = new TuGraph ();
			// Each transition of the unit is an int array whose first three entries describe one
			// arrow.
			foreach (int[] t in MyText.mft.transitions[tunb])
				tuGraph.AddTransition (t[0], t[1], t[2]);
			// The Graphics is used only for measuring and is disposed before any painting.
			using (Graphics g = pMft.CreateGraphics ())
				tuGraph.ComputeDrawing (MyText.annotations, pMft, g);
			// the panel is one frame wide; the graph is paged across it
			pMft.Width = pMftBack.ClientSize.Width;
			pMft.RightToLeft = rtbText.RightToLeft;
			// The first selection is the position of stateNumber[0], or 0 when the graph has no
			// positions.
			selectedAddress = tuGraph.stPositions.Count > 0 ? (int) tuGraph.stPositions[tuGraph.stateNumber[0]] : 0;
			tuGraph.ComputeXYcoord (pMft, pMftBack, selectedAddress, 0);
			lComment.Visible = false;
			pMft.Invalidate ();
		}

		//------------------------------------------------------------------
		// FormText.pMft_Paint
		//------------------------------------------------------------------
		private void pMft_Paint(object sender, PaintEventArgs e)
		{
			// Nothing is painted until ShowMft has built a graph.
			if (tuGraph == null) return;
			tuGraph.Draw (MyText.annotations, selectedAddress, pMft, pMftBack, e.Graphics);
			int id = tuGraph.selectedannotation_tokenid;
			// The label shows only when the graph's selected id indexes an existing annotation; a
			// negative id hides it.
			lComment.Visible = id >= 0 && id < MyText.annotations.Count;
			if (!lComment.Visible) return;
			lComment.Text = (string) MyText.annotations[id];
			// The label sits 4 pixels below the point the graph computed.
			lComment.Location = new Point (tuGraph.xcoord, tuGraph.ycoord + 4);
		}

		//------------------------------------------------------------------
		// FormText.pMft_MouseDown: selects the column left of the click, and the arrow at its height
		//------------------------------------------------------------------
		private void pMft_MouseDown(object sender, MouseEventArgs e)
		{
			int address;
			// A click that the graph does not resolve to an annotation leaves the selection
			// unchanged.
			if (tuGraph == null || !tuGraph.GetSelectedAnnotation (e.X, e.Y, pMft, out address)) return;
			selectedAddress = address;
			// The click height is passed here, where ShowMft passes 0, so the arrow nearest the
			// click is chosen.
			tuGraph.ComputeXYcoord (pMft, pMftBack, selectedAddress, e.Y);
			pMft.Invalidate ();
		}

		//------------------------------------------------------------------
		// FormText.FormText_Closing
		//------------------------------------------------------------------
		private void FormText_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			BeingClosed = true;
			if (formConcordance != null) formConcordance.Close ();
			if (formAmbiguities != null) formAmbiguities.Close ();
			if (dialogExportXml != null) dialogExportXml.Close ();
			if (formLocate != null) formLocate.Close ();
			// The link is cleared only if the corpus still points at this window, so a corpus now
			// showing another text keeps its link.
			if (formCorpus != null && formCorpus.formText == this) formCorpus.formText = null;
		}
	}
}
