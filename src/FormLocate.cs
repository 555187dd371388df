/*
 * Runs a query over the text or the corpus it belongs to, and exactly one of those two owners is
 * set. The query is either a regular expression compiled into a one-graph grammar or a grammar
 * loaded from a .nog file. Each match goes into the owner's concordance, which is created on the
 * first run and reused, but its items are reset on every run. For a corpus, each text is loaded in
 * turn from the corpus's "_dir" folder and searched with the corpus's engine and annotations.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormLocate: the Locate dialog of a text or a corpus: it applies a regular expression or a
	/// grammar and shows every match in the window's concordance.
	/// </summary>
	public class FormLocate : Form
	{
		/// <summary>
		/// These controls are public because FormMain reads them when saving a project and fills
		/// them in when restoring one.
		/// </summary>
		public RadioButton	rbRegex, rbGrammar;
		public TextBox		tbRegex, tbGrammar;
		public CheckBox		cbShortest;
		private Button		bBrowse, bLocate;
		private FormMain	formMain;
		private FormText	formText;
		private FormCorpus	formCorpus;

		//------------------------------------------------------------------
		// FormLocate.FormLocate: for a text (fc null) or a corpus (ft null)
		//------------------------------------------------------------------
		public FormLocate(FormMain fm, FormText ft, FormCorpus fc)
		{
			InitializeComponent ();
			formMain	= fm;
			formText	= ft;
			formCorpus	= fc;
			MdiParent	= fm;
			// When fc is null, ft must be set; a call with both null throws here.
			Text		= "Locate in " + Path.GetFileName (ft != null ? ft.FullName : fc.FullName);
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// FormLocate.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.rbRegex = new RadioButton ();
			this.rbGrammar = new RadioButton ();
			this.tbRegex = new TextBox ();
			this.tbGrammar = new TextBox ();
			this.cbShortest = new CheckBox ();
			this.bBrowse = new Button ();
			this.bLocate = new Button ();
			this.SuspendLayout ();
			this.rbRegex.Checked = true;
			this.rbRegex.Location = new Point (10, 10);
			this.rbRegex.Size = new Size (140, 22);
			this.rbRegex.Text = "Regular expression:";
			this.tbRegex.Location = new Point (150, 10);
			this.tbRegex.Width = 260;
			this.tbRegex.Text = "<DET> <N>";
			this.rbGrammar.Location = new Point (10, 42);
			this.rbGrammar.Size = new Size (140, 22);
			this.rbGrammar.Text = "Grammar:";
			this.tbGrammar.Location = new Point (150, 42);
			this.tbGrammar.Width = 220;
			this.bBrowse.Location = new Point (375, 41);
			this.bBrowse.Size = new Size (35, 22);
			this.bBrowse.Text = "...";
			this.bBrowse.Click += new EventHandler (this.bBrowse_Click);
			this.cbShortest.Location = new Point (10, 76);
			this.cbShortest.Size = new Size (160, 22);
			this.cbShortest.Text = "Shortest matches";
			this.bLocate.Location = new Point (310, 74);
			this.bLocate.Size = new Size (100, 26);
			this.bLocate.Text = "Locate";
			this.bLocate.Click += new EventHandler (this.bLocate_Click);
			this.ClientSize = new Size (420, 110);
			this.Controls.AddRange (new Control[] { rbRegex, tbRegex, rbGrammar, tbGrammar, bBrowse, cbShortest, bLocate });
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ResumeLayout (false);
		}
		#endregion

		//------------------------------------------------------------------
		// FormLocate.ParentFullName: the text or corpus the dialog belongs to
		//------------------------------------------------------------------
		public string ParentFullName
		{
			// The same owner rule holds: formCorpus is read only when formText is null.
			get { return formText != null ? formText.FullName : formCorpus.FullName; }
		}

		//------------------------------------------------------------------
		// FormLocate.Locate: fills the concordance with the matches of the query
		//------------------------------------------------------------------
		public void Locate()
		{
			Grammar grammar;
			string query;
			if (rbRegex.Checked)
			{
				Hashtable grams = new Hashtable ();
				// The expression becomes the grammar's only entry, under the key "Main".
				grams["Main"] = new Regexp (tbRegex.Text).Grm;
				grammar = new Grammar (grams, GramType.SYNTAX, formText != null ? formText.MyText.LanguageName : formCorpus.Corpus.LanguageName);
				// The query string is stored with every match in the concordance: the expression
				// itself, or only the grammar's file name below.
				query = tbRegex.Text;
			}
			else
			{
				string errorMessage;
				grammar = Grammar.Load (tbGrammar.Text, out errorMessage);
				if (grammar == null)
				{
					// A grammar that fails to load stops the run before the concordance is
					// touched.
					MessageBox.Show (errorMessage, "Locate");
					return;
				}
				query = Path.GetFileName (tbGrammar.Text);
			}
			// The grammar table is taken once and shared by every text of a corpus.
			Hashtable readygrams = grammar.Grams;
			FormConcordance fc;
			if (formText != null)
			{
				if (formText.formConcordance == null) formText.formConcordance = new FormConcordance (formText, formMain);
				fc = formText.formConcordance;
				// A fresh list replaces the previous run's matches.
				fc.TheItems = new ArrayList ();
				Add (fc, formText.engine, grammar, readygrams, formText.MyText, null, query);
			}
			else
			{
				if (formCorpus.formConcordance == null) formCorpus.formConcordance = new FormConcordance (formCorpus, formMain);
				fc = formCorpus.formConcordance;
				fc.TheItems = new ArrayList ();
				foreach (string fname in formCorpus.Corpus.ListOfFileTexts)
				{
					Ntext text = Ntext.LoadForCorpus (Path.Combine (formCorpus.FullName + "_dir", fname), formCorpus.Corpus.Lan);
					// Corpus texts that cannot be loaded, or that have no text-unit structure
					// (mft), are skipped without a message.
					if (text == null || text.mft == null) continue;
					// Each corpus text gets the corpus's annotation list, because Add passes
					// text.annotations to the engine and to the match lookup.
					text.annotations = formCorpus.Corpus.annotations;
					Add (fc, formCorpus.engine, grammar, readygrams, text, fname, query);
				}
			}
			fc.RefreshConcordance ();
		}

		// the matches of one text
		void Add(FormConcordance fc, Engine engine, Grammar grammar, Hashtable grams, Ntext text, string fname, string query)
		{
			// Each match is an object array: m[0] is a text unit number used to find that unit's
			// address in mft.tuAddresses; m[1], m[2] and m[3] go to AddData unchanged. fname is
			// null for a single text.
			foreach (object[] m in engine.Locate (grammar, grams, text, text.annotations, cbShortest.Checked))
			{
				int tunb = (int) m[0];
				fc.AddData (text, fname, Color.Red, tunb, text.mft.tuAddresses[tunb], (int) m[1], (int) m[2], (ArrayList) m[3], false, query);
			}
		}

		//------------------------------------------------------------------
		// FormLocate.bLocate_Click
		//------------------------------------------------------------------
		private void bLocate_Click(object sender, EventArgs e)
		{
			// Locate runs on the interface thread, so the wait cursor stays up for the whole
			// search.
			Cursor = Cursors.WaitCursor;
			Locate ();
			Cursor = Cursors.Default;
		}

		//------------------------------------------------------------------
		// FormLocate.bBrowse_Click
		//------------------------------------------------------------------
		private void bBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog ();
			d.Filter = "Grammars (*.nog)|*.nog";
			if (d.ShowDialog () != DialogResult.OK) return;
			tbGrammar.Text = d.FileName;
			// Picking a file also switches the query type, so the next Locate uses the chosen
			// grammar.
			rbGrammar.Checked = true;
		}
	}
}
