/*
 * MDI child window for one corpus whose text files live in the folder FullName + "_dir". It lists
 * those files, shows the counts the corpus holds, and opens one text at a time in a single reused
 * text window. Statistics come from loading every text again, and LinguisticAnalysis runs each
 * text through a fresh engine, with one annotation list shared across the corpus. Save writes the
 * corpus data into the folder and then zips the folder into FullName, and closing the window
 * closes every window that depends on it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormCorpus: the window of one corpus (.noc): its texts, and its statistics.
	/// </summary>
	public class FormCorpus : Form
	{
		public Corpus			Corpus;
		public string			FullName;
		public ListView			lvTexts;
		public FormText			formText;
		public Engine			engine;
		public ArrayList		fnames, cs, absbegaddresses, absendaddresses;	// partial colouring of its texts
		public bool				IsColored;
		public bool				Modified;
		public bool				BeingClosed;
		public FormConcordance	formConcordance;
		public FormAmbiguities	formAmbiguities;
		public DialogExportXml	dialogExportXml;
		public FormLocate		formLocate;

		private Label			lStats;
		private Label			lResults;
		private FormMain		formMain;

		//------------------------------------------------------------------
		// FormCorpus.FormCorpus: the corpus's texts are in fullname + "_dir"
		//------------------------------------------------------------------
		public FormCorpus(FormMain fm, string fullname, Corpus corpus)
		{
			InitializeComponent ();
			formMain	= fm;
			MdiParent	= fm;
			FullName	= fullname;
			Corpus		= corpus;
			// This engine is built for the corpus's language from the main form's settings;
			// LinguisticAnalysis later replaces it.
			engine		= new Engine (corpus.Lan, fm.applicationDir, fm.docDir, fm.projectDir, fm.projectMode, fm.preferences, fm.backgroundWorking, fm.backgroundWorker);
			// The list gets its own copy of the preferred font.
			lvTexts.Font = (Font) fm.preferences.DFont.Clone ();
			FillInTexts ();
			UpdateTitle ();
			UpdateStats ();
			UpdateResults ();
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// FormCorpus.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.lvTexts = new ListView ();
			this.lStats = new Label ();
			this.lResults = new Label ();
			this.SuspendLayout ();
			//
			// lStats, lResults
			//
			this.lStats.Dock = DockStyle.Top;
			this.lStats.Height = 36;
			this.lStats.Name = "lStats";
			this.lResults.Dock = DockStyle.Bottom;
			this.lResults.Height = 36;
			this.lResults.Name = "lResults";
			//
			// lvTexts
			//
			this.lvTexts.Columns.Add ("Text", 220, HorizontalAlignment.Left);
			this.lvTexts.Columns.Add ("Size", 80, HorizontalAlignment.Right);
			this.lvTexts.Columns.Add ("Date", 160, HorizontalAlignment.Left);
			this.lvTexts.Dock = DockStyle.Fill;
			this.lvTexts.FullRowSelect = true;
			this.lvTexts.Name = "lvTexts";
			this.lvTexts.View = View.Details;
			this.lvTexts.ColumnClick += new ColumnClickEventHandler (this.lvTexts_ColumnClick);
			this.lvTexts.DoubleClick += new EventHandler (this.lvTexts_DoubleClick);
			//
			// FormCorpus
			//
			this.ClientSize = new Size (520, 360);
			this.Controls.Add (this.lvTexts);
			this.Controls.Add (this.lStats);
			this.Controls.Add (this.lResults);
			this.Name = "FormCorpus";
			this.Closing += new System.ComponentModel.CancelEventHandler (this.FormCorpus_Closing);
			this.ResumeLayout (false);
		}
		#endregion

		//------------------------------------------------------------------
		// FormCorpus.FillInTexts: name, size in characters, date of each text
		//------------------------------------------------------------------
		private void FillInTexts()
		{
			lvTexts.Items.Clear ();
			foreach (string fname in Corpus.ListOfFileTexts)
			{
				string fullname = Path.Combine (FullName + "_dir", fname);
				Ntext text = Ntext.LoadJustBufferForCorpus (fullname, Corpus.Lan);
				// The size is the length of the text buffer in characters, or "0" when the text
				// does not load.
				string size = text == null ? "0" : text.buffer.Length.ToString ();
				lvTexts.Items.Add (new ListViewItem (new string[] {
					fname, size, File.GetLastWriteTime (fullname).ToString ("yyyy-MM-dd HH:mm:ss") }));
			}
		}

		//------------------------------------------------------------------
		// FormCorpus.AddTexts: imports the files into the corpus
		//------------------------------------------------------------------
		public void AddTexts(string[] filenames)
		{
			foreach (string f in filenames)
			{
				// Each file is tried on its own, so a failure is reported and the remaining files
				// are still added; the list and counts are refreshed once at the end.
				if (!Corpus.AddTextFile (formMain, FullName + "_dir", f, engine))
					MessageBox.Show ("Cannot add file " + f + " to corpus", "Add texts");
			}
			FillInTexts ();
			Modified = true;
			UpdateTitle ();
			UpdateStats ();
			UpdateResults ();
		}

		//------------------------------------------------------------------
		// FormCorpus.Save: corpus.bin, then the folder zipped into FullName
		//------------------------------------------------------------------
		public void Save()
		{
			// The corpus data is written into the folder first so that the archive includes it; an
			// existing archive is deleted before compressing.
			Corpus.SaveIn (FullName + "_dir");
			if (File.Exists (FullName)) File.Delete (FullName);
			Zip.CompressDir (FullName + "_dir", FullName);
			Modified = false;
			UpdateTitle ();
		}

		//------------------------------------------------------------------
		// FormCorpus.LinguisticAnalysis: applies the resources selected for the corpus's language to
		// each of its texts, which share the corpus's annotations; false and a message on failure
		//------------------------------------------------------------------
		public bool LinguisticAnalysis(out string errorMessage)
		{
			engine = formMain.NewEngine (Corpus.Lan);
			// The two resource lists are taken from the preferences under the language's ISO name;
			// if loading fails, nothing in the corpus has changed yet.
			if (!engine.LoadResources ((ArrayList) formMain.preferences.ldic[Corpus.Lan.IsoName],
				(ArrayList) formMain.preferences.lsyn[Corpus.Lan.IsoName], true, out errorMessage)) return false;
			// An existing annotation list is kept and extended, while the token and unknown tables
			// and the counts start over.
			if (Corpus.annotations == null) Corpus.annotations = new ArrayList ();
			Corpus.hTokens = new Hashtable ();
			Corpus.hUnknowns = new Hashtable ();
			Corpus.nbOfTokens = Corpus.nbOfWords = 0;
			foreach (string fname in Corpus.ListOfFileTexts)
			{
				string fullname = Path.Combine (FullName + "_dir", fname);
				Ntext text = Ntext.LoadForCorpus (fullname, Corpus.Lan);
				// Texts that do not load or have no mft are skipped and add nothing to the counts.
				if (text == null || text.mft == null) continue;
				text.annotations = Corpus.annotations;
				// The first failure returns false, leaving the counts partial and the texts before
				// it already saved.
				if (!engine.Tokenize (Corpus, text, Corpus.annotations, Corpus.hTokens, out errorMessage)) return false;
				if (!engine.ApplySyntax (Corpus, text, Corpus.annotations, out errorMessage)) return false;
				Corpus.nbOfTokens += text.nbOfTokens;
				Corpus.nbOfWords += text.nbOfWords;
				text.SaveForCorpus (fullname);
			}
			// Different tokens are counted over the whole corpus, since every text shares hTokens.
			Corpus.nbOfDiffTokens = Corpus.hTokens.Count;
			// An open text window is closed because it shows the text as it was loaded before the
			// analysis.
			if (formText != null) formText.Close ();
			Modified = true;
			UpdateTitle ();
			UpdateStats ();
			UpdateResults ();
			return true;
		}

		//------------------------------------------------------------------
		// FormCorpus.UpdateTitle
		//------------------------------------------------------------------
		public void UpdateTitle()
		{
			Text = "Corpus " + Path.GetFileName (FullName) + (Modified ? " (modified)" : "");
		}

		//------------------------------------------------------------------
		// FormCorpus.UpdateStats
		//------------------------------------------------------------------
		public void UpdateStats()
		{
			int nbtu = 0;
			long nbchars = 0;
			foreach (string fname in Corpus.ListOfFileTexts)
			{
				// Every text is loaded in full to sum its text units and characters, so each
				// update makes a pass over the corpus.
				Ntext text = Ntext.LoadForCorpus (Path.Combine (FullName + "_dir", fname), Corpus.Lan);
				if (text == null) continue;
				nbtu += text.nbOfTextUnits;
				nbchars += text.buffer.Length;
			}
			Corpus.nbOfTextUnits = nbtu;
			lStats.Text = Corpus.Lan.EngName + " corpus: " + Corpus.ListOfFileTexts.Count + " texts, "
				+ nbchars + " characters, " + nbtu + " text units";
			// The token line appears only when nbOfTokens is not negative.
			if (Corpus.nbOfTokens >= 0)
				lStats.Text += "\n" + Corpus.nbOfTokens + " tokens (" + Corpus.nbOfDiffTokens + " different), " + Corpus.nbOfWords + " word forms";
		}

		//------------------------------------------------------------------
		// FormCorpus.UpdateResults
		//------------------------------------------------------------------
		public void UpdateResults()
		{
			// Tables that are still null count as zero.
			int n = Corpus.annotations == null ? 0 : Corpus.annotations.Count;
			lResults.Text = n + " different annotations: "
				+ (Corpus.hLexemes == null ? 0 : Corpus.hLexemes.Count) + " lexemes, "
				+ (Corpus.hPhrases == null ? 0 : Corpus.hPhrases.Count) + " phrases; "
				+ (Corpus.hUnknowns == null ? 0 : Corpus.hUnknowns.Count) + " unknown words";
		}

		//------------------------------------------------------------------
		// FormCorpus.lvTexts_ColumnClick
		//------------------------------------------------------------------
		private void lvTexts_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Column 0, column 1 and every other column each get their own comparer.
			if (e.Column == 0) lvTexts.ListViewItemSorter = new CorpusItemStComparer ();
			else if (e.Column == 1) lvTexts.ListViewItemSorter = new CorpusItemNbComparer ();
			else lvTexts.ListViewItemSorter = new CorpusItemDtComparer ();
			lvTexts.Sort ();
		}

		//------------------------------------------------------------------
		// FormCorpus.lvTexts_DoubleClick: shows the text in the corpus's text window
		//------------------------------------------------------------------
		private void lvTexts_DoubleClick(object sender, EventArgs e)
		{
			if (lvTexts.SelectedItems.Count == 0) return;
			string fullname = Path.Combine (FullName + "_dir", lvTexts.SelectedItems[0].Text);
			// The text is loaded anew on every double-click and given the corpus's shared
			// annotation list.
			Ntext text = Ntext.LoadForCorpus (fullname, Corpus.Lan);
			if (text == null) return;
			text.annotations = Corpus.annotations;
			// A corpus has only one text window, and later texts are shown in it through
			// ResetFormText.
			if (formText == null)
				formText = new FormText (formMain, this, fullname, text);
			else
				formText.ResetFormText (fullname, text, true);
			formText.Show ();
			formText.Activate ();
		}

		//------------------------------------------------------------------
		// FormCorpus.FormCorpus_Closing
		//------------------------------------------------------------------
		private void FormCorpus_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// This is set before the dependent windows are closed, so it is already true while
			// they close.
			BeingClosed = true;
			if (formText != null) formText.Close ();
			if (formConcordance != null) formConcordance.Close ();
			if (formAmbiguities != null) formAmbiguities.Close ();
			if (dialogExportXml != null) dialogExportXml.Close ();
			if (formLocate != null) formLocate.Close ();
		}
	}
}
