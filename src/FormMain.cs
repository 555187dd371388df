/*
 * Runs the program's main MDI window, which holds the preferences, the folders and the single
 * BackgroundWorker that every engine it creates shares. It opens texts, corpora, grammars and
 * dictionaries as child windows. Text, Grammar and Concordance commands go to whichever child is
 * active, and its dependent dialogs are created once and kept on that child. A project is a zipped
 * bundle of files, window positions, Locate queries and preferences: ProjectItems describes the
 * open windows for saving, and OpenProject unzips a project and rebuilds its windows in two
 * passes. The Grammar and Concordance menus appear only while a matching child is active, and a
 * timer checks that too.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormMain: the main (MDI) window of the program; its Main starts the program.
	/// </summary>
	public class FormMain : Form
	{
		/// <summary>
		/// Replaced when a project with its own preferences opens and reloaded from the document
		/// folder when it closes; each engine receives the instance current at its creation.
		/// </summary>
		public Preferences		preferences;
		public string			applicationDir;
		public string			docDir;
		/// <summary>
		/// projectDir and projectMode are set together by OpenProject and cleared together by
		/// CloseProject.
		/// </summary>
		public string			projectDir;
		public bool				projectMode;
		public bool				DemoVersion = true;
		/// <summary>
		/// One worker serves the whole program; backgroundWorking stops LaunchGenerate from
		/// starting a second run while one is going.
		/// </summary>
		public BackgroundWorker	backgroundWorker;
		public bool				backgroundWorking;
		public OpenFileDialog	openDicDialog;
		private Timer			activeChildTimer;
		/// <summary>
		/// The child last handled by FormMain_MdiChildActivate; the timer compares it with
		/// ActiveMdiChild.
		/// </summary>
		private Form			activeChild;

		private MainMenu		mainMenu;
		private MenuItem		FileMenu;
		private MenuItem		miFileExit;
		private MenuItem		miFileOpenGrammar, miFileSaveGrammar, miGrammarAlignment, miGrammarLock;
		private MenuItem		miFileSaveProject, miFileOpenProject, miFileCloseProject;
		private MenuItem		miFileOpenDictionary, miFileSaveDictionary, miGrammarGenerate, miGrammarTransformations;
		private MenuItem		miFileOpenText, miFileSaveText, miFileNewCorpus, miFileOpenCorpus, miFileAddTexts, miFileSaveCorpus;
		private MenuItem		LabMenu, miLabMorphology;
		private MenuItem		TextMenu, miTextLinguisticAnalysis, miTextLocate, miTextAmbiguities, miTextExportXml;
		private MenuItem		miConcordanceOpen, miConcordanceSave, miConcordanceExportIndex;
		public MenuItem			GrammarMenu;
		public MenuItem			miGrammarShowStructure;
		public MenuItem			miGrammarShowContract;
		public MenuItem			miGrammarDebug;
		public MenuItem			ConcordanceMenu;
		public MenuItem			miConcordanceAnnotate;
		public MenuItem			miConcordanceSyntacticTree;

		//------------------------------------------------------------------
		// FormMain.Main
		//------------------------------------------------------------------
		[STAThread]
		static void Main()
		{
			// Visual styles must be enabled before any control is created, so this comes before
			// the main form is built.
			Application.EnableVisualStyles ();
			Application.Run (new FormMain ());
		}

		//------------------------------------------------------------------
		// FormMain.FormMain
		//------------------------------------------------------------------
		public FormMain()
		{
			InitializeComponent ();
			applicationDir	= AppDomain.CurrentDomain.BaseDirectory;
			docDir			= Path.Combine (applicationDir, "docdir");
			projectDir		= null;
			projectMode		= false;
			// Preferences are read from the document folder; if Preferences.Load returns null,
			// defaults are used.
			preferences		= Preferences.Load (Path.Combine (docDir, "Preferences.noj"));
			if (preferences == null)
				preferences = new Preferences ();
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// FormMain.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.mainMenu = new MainMenu ();
			this.FileMenu = new MenuItem ("&File");
			this.miFileExit = new MenuItem ("E&xit");
			this.miFileOpenText = new MenuItem ("&Open Text...", new EventHandler (this.miFileOpenText_Click));
			this.miFileSaveText = new MenuItem ("&Save Text", new EventHandler (this.miFileSaveText_Click));
			this.miFileNewCorpus = new MenuItem ("&New Corpus...", new EventHandler (this.miFileNewCorpus_Click));
			this.miFileOpenCorpus = new MenuItem ("Open &Corpus...", new EventHandler (this.miFileOpenCorpus_Click));
			this.miFileAddTexts = new MenuItem ("&Add Texts to Corpus...", new EventHandler (this.miFileAddTexts_Click));
			this.miFileSaveCorpus = new MenuItem ("Save Co&rpus", new EventHandler (this.miFileSaveCorpus_Click));
			this.miFileOpenGrammar = new MenuItem ("Open &Grammar...", new EventHandler (this.miFileOpenGrammar_Click));
			this.miFileSaveGrammar = new MenuItem ("Save Gra&mmar", new EventHandler (this.miFileSaveGrammar_Click));
			this.miFileSaveProject = new MenuItem ("Save &Project...", new EventHandler (this.miFileSaveProject_Click));
			this.miFileOpenProject = new MenuItem ("Open Pro&ject...", new EventHandler (this.miFileOpenProject_Click));
			this.miFileCloseProject = new MenuItem ("C&lose Project", new EventHandler (this.miFileCloseProject_Click));
			this.miFileOpenDictionary = new MenuItem ("Open &Dictionary...", new EventHandler (this.miFileOpenDictionary_Click));
			this.miFileSaveDictionary = new MenuItem ("Save Dictionar&y", new EventHandler (this.miFileSaveDictionary_Click));
			this.miGrammarGenerate = new MenuItem ("&Generate Language...", new EventHandler (this.miGrammarGenerate_Click));
			this.miGrammarTransformations = new MenuItem ("&Transformations...", new EventHandler (this.miGrammarTransformations_Click));
			this.miGrammarAlignment = new MenuItem ("&Alignment...", new EventHandler (this.miGrammarAlignment_Click));
			this.miGrammarLock = new MenuItem ("&Lock...", new EventHandler (this.miGrammarLock_Click));
			this.TextMenu = new MenuItem ("&Text");
			this.miTextLinguisticAnalysis = new MenuItem ("&Linguistic Analysis", new EventHandler (this.miTextLinguisticAnalysis_Click));
			this.miTextLocate = new MenuItem ("L&ocate...", new EventHandler (this.miTextLocate_Click));
			this.miTextAmbiguities = new MenuItem ("Show &Ambiguities", new EventHandler (this.miTextAmbiguities_Click));
			this.miTextExportXml = new MenuItem ("&Export Annotated Text as XML...", new EventHandler (this.miTextExportXml_Click));
			this.miConcordanceOpen = new MenuItem ("&Add Concordance from File...", new EventHandler (this.miConcordance_Click));
			this.miConcordanceSave = new MenuItem ("&Save Concordance...", new EventHandler (this.miConcordance_Click));
			this.miConcordanceExportIndex = new MenuItem ("Export &Index...", new EventHandler (this.miConcordance_Click));
			this.LabMenu = new MenuItem ("&Lab");
			this.miLabMorphology = new MenuItem ("&Morphology", new EventHandler (this.miLabMorphology_Click));
			this.GrammarMenu = new MenuItem ("&Grammar");
			this.miGrammarShowStructure = new MenuItem ("Show Structure");
			this.miGrammarShowContract = new MenuItem ("Show Contract");
			this.miGrammarDebug = new MenuItem ("Debug");
			this.ConcordanceMenu = new MenuItem ("&Concordance");
			this.miConcordanceAnnotate = new MenuItem ("Annotate Text");
			this.miConcordanceSyntacticTree = new MenuItem ("Show Syntactic Tree");
			this.miConcordanceAnnotate.Click += new EventHandler (this.miConcordance_Click);
			this.miConcordanceSyntacticTree.Click += new EventHandler (this.miConcordance_Click);
			this.backgroundWorker = new BackgroundWorker ();
			this.openDicDialog = new OpenFileDialog ();
			//
			// menus
			//
			this.miFileExit.Click += new EventHandler (this.miFileExit_Click);
			this.FileMenu.MenuItems.AddRange (new MenuItem[] {
				this.miFileOpenText, this.miFileSaveText, new MenuItem ("-"),
				this.miFileNewCorpus, this.miFileOpenCorpus, this.miFileAddTexts, this.miFileSaveCorpus, new MenuItem ("-"),
				this.miFileOpenGrammar, this.miFileSaveGrammar, new MenuItem ("-"),
				this.miFileOpenDictionary, this.miFileSaveDictionary, new MenuItem ("-"),
				this.miFileOpenProject, this.miFileSaveProject, this.miFileCloseProject, new MenuItem ("-"),
				this.miFileExit });
			this.TextMenu.MenuItems.AddRange (new MenuItem[] { this.miTextLinguisticAnalysis, this.miTextLocate, this.miTextAmbiguities, this.miTextExportXml });
			this.LabMenu.MenuItems.Add (this.miLabMorphology);
			this.GrammarMenu.MenuItems.AddRange (new MenuItem[] {
				this.miGrammarAlignment, this.miGrammarLock, this.miGrammarGenerate, this.miGrammarTransformations,
				this.miGrammarShowStructure, this.miGrammarShowContract, this.miGrammarDebug });
			this.GrammarMenu.Visible = false;
			this.ConcordanceMenu.MenuItems.AddRange (new MenuItem[] {
				this.miConcordanceOpen, this.miConcordanceSave, this.miConcordanceExportIndex,
				this.miConcordanceAnnotate, this.miConcordanceSyntacticTree });
			this.ConcordanceMenu.Visible = false;
			this.mainMenu.MenuItems.AddRange (new MenuItem[] { this.FileMenu, this.TextMenu, this.LabMenu, this.GrammarMenu, this.ConcordanceMenu });
			//
			// backgroundWorker
			//
			this.backgroundWorker.WorkerReportsProgress = true;
			this.backgroundWorker.WorkerSupportsCancellation = true;
			//
			// openDicDialog
			//
			this.openDicDialog.Filter = "Dictionary (*.dic)|*.dic";
			this.openDicDialog.Title = "Open a dictionary";
			//
			// FormMain
			//
			this.ClientSize = new System.Drawing.Size (900, 640);
			this.IsMdiContainer = true;
			this.Menu = this.mainMenu;
			this.Name = "FormMain";
			this.Text = "Linguistic Workbench";
			this.Closing += new CancelEventHandler (this.FormMain_Closing);
			this.MdiChildActivate += new EventHandler (this.FormMain_MdiChildActivate);
			this.activeChildTimer = new Timer ();
			this.activeChildTimer.Interval = 300;
			this.activeChildTimer.Tick += new EventHandler (this.activeChildTimer_Tick);
			this.activeChildTimer.Start ();
		}
		#endregion

		//------------------------------------------------------------------
		// FormMain.NewEngine: an engine for a language, with the main window's folders and preferences
		//------------------------------------------------------------------
		public Engine NewEngine(Language lan)
		{
			// backgroundWorking is passed by value, so the engine sees its value at creation and
			// not later changes.
			return new Engine (lan, applicationDir, docDir, projectDir, projectMode, preferences, backgroundWorking, backgroundWorker);
		}

		//------------------------------------------------------------------
		// FormMain.OpenText: a .not, or a plain text file in the default language; null on failure
		//------------------------------------------------------------------
		public FormText OpenText(string fullname)
		{
			Ntext text;
			// The comparison is case-sensitive, so a ".NOT" file goes down the plain-text branch.
			if (Path.GetExtension (fullname) == ".not")
			{
				string lbuffer;
				text = Ntext.Load (fullname, preferences.deflanguage, out lbuffer);
			}
			else
			{
				text = new Ntext (preferences.deflanguage);
				try
				{
					// Any exception from reading the plain file turns into the same "Cannot open
					// text" message below.
					text.buffer = TextIO.LoadText (this, fullname, 0, null, "N/A", text.Lan.chartable);
				}
				catch (Exception)
				{
					text = null;
				}
			}
			if (text == null)
			{
				MessageBox.Show ("Cannot open text " + fullname, "Open Text");
				return null;
			}
			Engine engine = NewEngine (text.Lan);
			// A text with no text-unit structure yet is split into units now, which needs the
			// engine for its language.
			if (text.mft == null) text.DelimitTextUnits (engine);
			FormText ft = new FormText (this, null, fullname, text);
			ft.engine = engine;
			ft.Show ();
			return ft;
		}

		//------------------------------------------------------------------
		// FormMain.miFileOpenText_Click
		//------------------------------------------------------------------
		private void miFileOpenText_Click(object sender, EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog ();
			d.Filter = "Texts (*.not;*.txt)|*.not;*.txt|All files (*.*)|*.*";
			if (d.ShowDialog () == DialogResult.OK) OpenText (d.FileName);
		}

		//------------------------------------------------------------------
		// FormMain.miFileSaveText_Click: a text that is not a .not yet is saved under a new name
		//------------------------------------------------------------------
		private void miFileSaveText_Click(object sender, EventArgs e)
		{
			FormText ft = ActiveMdiChild as FormText;
			if (ft == null) return;
			// A file that is not yet a .not must be saved under a new .not name; cancelling the
			// dialog saves nothing, and otherwise the window points to the new file from here on.
			if (Path.GetExtension (ft.FullName) != ".not")
			{
				SaveFileDialog d = new SaveFileDialog ();
				d.Filter = "Text (*.not)|*.not";
				d.FileName = Path.GetFileNameWithoutExtension (ft.FullName) + ".not";
				if (d.ShowDialog () != DialogResult.OK) return;
				ft.FullName = d.FileName;
			}
			ft.Save ();
		}

		//------------------------------------------------------------------
		// FormMain.NewCorpus: an empty corpus, saved at once in fullname
		//------------------------------------------------------------------
		public FormCorpus NewCorpus(string fullname, string languagename, string delimpattern, string[] xmlnodes)
		{
			// An existing "_dir" folder for this name is deleted with everything in it, so
			// creating a corpus over an old one removes the old texts.
			if (Directory.Exists (fullname + "_dir")) Directory.Delete (fullname + "_dir", true);
			Directory.CreateDirectory (fullname + "_dir");
			Corpus corpus = new Corpus (delimpattern, xmlnodes, 0, null, "Default", languagename);
			FormCorpus fc = new FormCorpus (this, fullname, corpus);
			// Saved at once, so the .noc file exists before any text is added.
			fc.Save ();
			fc.Show ();
			return fc;
		}

		//------------------------------------------------------------------
		// FormMain.miFileNewCorpus_Click
		//------------------------------------------------------------------
		private void miFileNewCorpus_Click(object sender, EventArgs e)
		{
			DialogNewCorpus dnc = new DialogNewCorpus (this);
			if (dnc.ShowDialog () != DialogResult.OK) return;
			SaveFileDialog d = new SaveFileDialog ();
			d.Filter = "Corpus (*.noc)|*.noc";
			if (d.ShowDialog () != DialogResult.OK) return;
			NewCorpus (d.FileName, (string) dnc.cbLanguage.SelectedItem, dnc.tbDelimiter.Text, dnc.XmlNodes ());
		}

		//------------------------------------------------------------------
		// FormMain.OpenCorpus: null on failure
		//------------------------------------------------------------------
		public FormCorpus OpenCorpus(string fullname)
		{
			// The default language from the preferences is passed to Corpus.Load.
			Corpus corpus = Corpus.Load (fullname, preferences.deflanguage);
			if (corpus == null)
			{
				MessageBox.Show ("Cannot open corpus " + fullname, "Open Corpus");
				return null;
			}
			FormCorpus fc = new FormCorpus (this, fullname, corpus);
			fc.Show ();
			return fc;
		}

		//------------------------------------------------------------------
		// FormMain.miFileOpenCorpus_Click
		//------------------------------------------------------------------
		private void miFileOpenCorpus_Click(object sender, EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog ();
			d.Filter = "Corpus (*.noc)|*.noc";
			if (d.ShowDialog () == DialogResult.OK) OpenCorpus (d.FileName);
		}

		//------------------------------------------------------------------
		// FormMain.miFileAddTexts_Click
		//------------------------------------------------------------------
		private void miFileAddTexts_Click(object sender, EventArgs e)
		{
			FormCorpus fc = ActiveMdiChild as FormCorpus;
			if (fc == null) return;
			OpenFileDialog d = new OpenFileDialog ();
			d.Filter = "Texts (*.txt;*.xml;*.not)|*.txt;*.xml;*.not|All files (*.*)|*.*";
			d.Multiselect = true;
			if (d.ShowDialog () == DialogResult.OK) fc.AddTexts (d.FileNames);
		}

		//------------------------------------------------------------------
		// FormMain.miFileSaveCorpus_Click
		//------------------------------------------------------------------
		private void miFileSaveCorpus_Click(object sender, EventArgs e)
		{
			FormCorpus fc = ActiveMdiChild as FormCorpus;
			if (fc != null) fc.Save ();
		}

		//------------------------------------------------------------------
		// FormMain.miTextLinguisticAnalysis_Click: the active text or corpus
		//------------------------------------------------------------------
		private void miTextLinguisticAnalysis_Click(object sender, EventArgs e)
		{
			string errorMessage = null;
			bool ok = true;
			Cursor = Cursors.WaitCursor;
			// errorMessage is read only when analysis fails; if the active child is neither a text
			// nor a corpus, nothing runs and ok stays true.
			if (ActiveMdiChild is FormText) ok = ((FormText) ActiveMdiChild).LinguisticAnalysis (out errorMessage);
			else if (ActiveMdiChild is FormCorpus) ok = ((FormCorpus) ActiveMdiChild).LinguisticAnalysis (out errorMessage);
			Cursor = Cursors.Default;
			if (!ok) MessageBox.Show (errorMessage, "Linguistic Analysis");
		}

		//------------------------------------------------------------------
		// FormMain.ComputeAmbiguities: the tokens of an analysed text that have several analyses;
		// key "<lemma,CAT+f><lemma,CAT+f>", value { absBeg, absEnd, text unit } per occurrence
		//------------------------------------------------------------------
		public void ComputeAmbiguities(FormText ft)
		{
			// The table is rebuilt from scratch on every call.
			ft.MyText.hAmbiguities = new Hashtable ();
			AddAmbiguities (ft.MyText, ft.MyText.annotations, null, ft.MyText.hAmbiguities);
		}

		//------------------------------------------------------------------
		// FormMain.ComputeAmbiguities: the same for each text of a corpus; value { absBeg, absEnd,
		// file name, text unit } per occurrence
		//------------------------------------------------------------------
		public void ComputeAmbiguities(FormCorpus fc)
		{
			fc.Corpus.hAmbiguities = new Hashtable ();
			foreach (string fname in fc.Corpus.ListOfFileTexts)
			{
				Ntext text = Ntext.LoadForCorpus (Path.Combine (fc.FullName + "_dir", fname), fc.Corpus.Lan);
				// Corpus texts that fail to load or have no text-unit structure add nothing.
				if (text != null && text.mft != null) AddAmbiguities (text, fc.Corpus.annotations, fname, fc.Corpus.hAmbiguities);
			}
		}

		static void AddAmbiguities(Ntext text, ArrayList annotations, string fname, Hashtable hAmbiguities)
		{
			// The loop starts at unit 1, so entry 0 of transitions is never read.
			for (int tunb = 1; tunb < text.mft.transitions.Length; tunb++)
			{
				Hashtable spans = new Hashtable ();	// "beg end" -> sorted list of the analyses
				// Each transition t holds a start position (t[0]), an index into annotations
				// (t[1]) and an end position (t[2]); analyses are grouped by their span "t[0]
				// t[2]".
				foreach (int[] t in text.mft.transitions[tunb])
				{
					string entry, lemma, info;
					// Entries that are not in DELAF form, and those whose lemma is "SYNTAX", take
					// no part in ambiguities.
					if (!Dictionary.ParseDELAF ((string) annotations[t[1]], out entry, out lemma, out info) || lemma == "SYNTAX") continue;
					string span = t[0] + " " + t[2];
					if (spans[span] == null) spans[span] = new ArrayList ();
					string symbol = "<" + lemma + "," + info + ">";
					// Repeats of the same analysis are dropped, so one analysis found twice on a
					// span does not count as an ambiguity.
					if (!((ArrayList) spans[span]).Contains (symbol)) ((ArrayList) spans[span]).Add (symbol);
				}
				foreach (string span in spans.Keys)
				{
					ArrayList symbols = (ArrayList) spans[span];
					if (symbols.Count < 2) continue;
					// An ordinal sort makes the key independent of the order of transitions:
					// "<b,N>" and "<a,V>" give "<a,V><b,N>" whichever comes first.
					symbols.Sort (StringComparer.Ordinal);
					string key = String.Join ("", (string[]) symbols.ToArray (typeof (string)));
					if (hAmbiguities[key] == null) hAmbiguities[key] = new ArrayList ();
					ArrayList locations = (ArrayList) hAmbiguities[key];
					string[] begend = span.Split (' ');
					// Each span position is divided by 100 with integer division and added to the
					// unit's address; address 1000 with span "350 720" stores 1003 and 1007.
					locations.Add (text.mft.tuAddresses[tunb] + Int32.Parse (begend[0]) / 100);
					locations.Add (text.mft.tuAddresses[tunb] + Int32.Parse (begend[1]) / 100);
					// Corpus occurrences take four values and text occurrences three, so a reader
					// of the list must know which kind it holds.
					if (fname != null) locations.Add (fname);
					locations.Add (tunb);
				}
			}
		}

		//------------------------------------------------------------------
		// FormMain.miTextAmbiguities_Click: the ambiguities of the active text or corpus
		//------------------------------------------------------------------
		private void miTextAmbiguities_Click(object sender, EventArgs e)
		{
			FormText ft = ActiveMdiChild as FormText;
			FormCorpus fc = ActiveMdiChild as FormCorpus;
			if (ft != null)
			{
				// The dialog is created once per text and recomputed on each request; the flag
				// passed is false for a text and true for a corpus.
				if (ft.formAmbiguities == null) ft.formAmbiguities = new FormAmbiguities (this, ft, ft.MyText.Lan);
				ft.formAmbiguities.ComputeTheData (false);
				ft.formAmbiguities.FillInTheTokens (false);
				ft.formAmbiguities.Show ();
			}
			else if (fc != null)
			{
				if (fc.formAmbiguities == null) fc.formAmbiguities = new FormAmbiguities (this, fc, fc.Corpus.Lan);
				fc.formAmbiguities.ComputeTheData (true);
				fc.formAmbiguities.FillInTheTokens (true);
				fc.formAmbiguities.Show ();
			}
		}

		//------------------------------------------------------------------
		// FormMain.miTextLocate_Click: the Locate dialog of the active text or corpus
		//------------------------------------------------------------------
		private void miTextLocate_Click(object sender, EventArgs e)
		{
			FormText ft = ActiveMdiChild as FormText;
			FormCorpus fc = ActiveMdiChild as FormCorpus;
			if (ft != null)
			{
				// The Locate dialog is kept on its text or corpus, so reopening it brings back the
				// previous query.
				if (ft.formLocate == null) ft.formLocate = new FormLocate (this, ft, null);
				ft.formLocate.Show ();
			}
			else if (fc != null)
			{
				if (fc.formLocate == null) fc.formLocate = new FormLocate (this, null, fc);
				fc.formLocate.Show ();
			}
		}

		//------------------------------------------------------------------
		// FormMain.miTextExportXml_Click: the XML export of the active text or corpus
		//------------------------------------------------------------------
		private void miTextExportXml_Click(object sender, EventArgs e)
		{
			FormText ft = ActiveMdiChild as FormText;
			FormCorpus fc = ActiveMdiChild as FormCorpus;
			if (ft != null)
			{
				if (ft.dialogExportXml == null) ft.dialogExportXml = new DialogExportXml (ft, this);
				ft.dialogExportXml.Show ();
			}
			else if (fc != null)
			{
				if (fc.dialogExportXml == null) fc.dialogExportXml = new DialogExportXml (fc, this);
				fc.dialogExportXml.Show ();
			}
		}

		//------------------------------------------------------------------
		// FormMain.miConcordance_Click: the Concordance menu runs the active concordance's commands
		//------------------------------------------------------------------
		private void miConcordance_Click(object sender, EventArgs e)
		{
			FormConcordance fc = ActiveMdiChild as FormConcordance;
			if (fc == null) return;
			// All five Concordance items share this handler, and sender tells them apart.
			if (sender == miConcordanceOpen) fc.LoadConcordance ();
			else if (sender == miConcordanceSave) fc.SaveConcordance ();
			else if (sender == miConcordanceExportIndex) fc.ExportIndex ();
			else if (sender == miConcordanceAnnotate) fc.mAnnotate_Click (sender, e);
			else if (sender == miConcordanceSyntacticTree) fc.mSyntacticTree_Click (sender, e);
		}

		//------------------------------------------------------------------
		// FormMain.OpenGrammar: null on failure
		//------------------------------------------------------------------
		public FormGrammar OpenGrammar(string fullname)
		{
			string errorMessage;
			Grammar grammar = Grammar.Load (fullname, out errorMessage);
			if (grammar == null)
			{
				MessageBox.Show (errorMessage, "Open Grammar");
				return null;
			}
			FormGrammar fg = new FormGrammar (this, grammar);
			fg.Show ();
			return fg;
		}

		//------------------------------------------------------------------
		// FormMain.miFileOpenGrammar_Click
		//------------------------------------------------------------------
		private void miFileOpenGrammar_Click(object sender, EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog ();
			d.Filter = "Grammars (*.nog;*.nom)|*.nog;*.nom";
			if (d.ShowDialog () == DialogResult.OK) OpenGrammar (d.FileName);
		}

		//------------------------------------------------------------------
		// FormMain.miFileSaveGrammar_Click
		//------------------------------------------------------------------
		private void miFileSaveGrammar_Click(object sender, EventArgs e)
		{
			FormGrammar fg = ActiveMdiChild as FormGrammar;
			if (fg != null) fg.Save ();
		}

		//------------------------------------------------------------------
		// FormMain.miGrammarAlignment_Click: the alignment dialog of the active grammar
		//------------------------------------------------------------------
		private void miGrammarAlignment_Click(object sender, EventArgs e)
		{
			FormGrammar fg = ActiveMdiChild as FormGrammar;
			if (fg == null) return;
			if (fg.dialogAlignment == null) fg.dialogAlignment = new DialogAlignment (this, fg);
			fg.dialogAlignment.Show ();
		}

		//------------------------------------------------------------------
		// FormMain.miGrammarLock_Click: locks or unlocks the active grammar
		//------------------------------------------------------------------
		private void miGrammarLock_Click(object sender, EventArgs e)
		{
			FormGrammar fg = ActiveMdiChild as FormGrammar;
			if (fg == null) return;
			DialogEnterPassword d = new DialogEnterPassword (this);
			if (d.ShowDialog (fg.Grammar.Author, fg.Grammar.LockType) != DialogResult.OK) return;
			// The lock code is 0 when the box is unchecked, 2 for community and 1 otherwise;
			// FormGrammar hides the graph entirely for 1.
			string errorMessage = fg.Grammar.ChangeLock (!d.cbLock.Checked ? 0 : d.rbCommunity.Checked ? 2 : 1, d.ComputePassword ());
			if (errorMessage != null)
			{
				MessageBox.Show (errorMessage, "Lock Grammar");
				return;
			}
			// The grammar window's menu states follow the new lock; the main Grammar menu copies
			// them in FormMain_MdiChildActivate.
			fg.UpdateMenus ();
			fg.Modify ("lock", false, false);
		}

		//------------------------------------------------------------------
		// FormMain.miGrammarGenerate_Click: the language of the active grammar
		//------------------------------------------------------------------
		private void miGrammarGenerate_Click(object sender, EventArgs e)
		{
			FormGrammar fg = ActiveMdiChild as FormGrammar;
			if (fg == null) return;
			if (fg.formGenerate == null) fg.formGenerate = new FormGenerate (this, fg);
			fg.formGenerate.Show ();
		}

		//------------------------------------------------------------------
		// FormMain.miGrammarTransformations_Click: the transformations of a phrase by the active grammar
		//------------------------------------------------------------------
		private void miGrammarTransformations_Click(object sender, EventArgs e)
		{
			FormGrammar fg = ActiveMdiChild as FormGrammar;
			if (fg == null) return;
			if (fg.formTransformation == null) fg.formTransformation = new FormTransformation (this, fg);
			fg.formTransformation.Show ();
		}

		//------------------------------------------------------------------
		// FormMain.LaunchGenerate: Generate on the background worker, then ReactivateOps here
		//------------------------------------------------------------------
		public void LaunchGenerate(FormGenerate fg)
		{
			// While a run is under way, a further request returns without doing anything.
			if (backgroundWorking) return;
			// Both handlers are declared before they are assigned, so the completion delegate can
			// refer to itself and to work when it unsubscribes them.
			DoWorkEventHandler work = null;
			RunWorkerCompletedEventHandler done = null;
			work = delegate { fg.Generate (); };
			done = delegate (object sender, RunWorkerCompletedEventArgs e)
			{
				// The handlers are removed so that the next use of the shared worker does not run
				// this Generate again.
				backgroundWorker.DoWork -= work;
				backgroundWorker.RunWorkerCompleted -= done;
				backgroundWorking = false;
				// RunWorkerCompleted is raised on the thread that started the worker, here the
				// interface thread, so the message box and ReactivateOps run there.
				if (e.Error != null) MessageBox.Show (e.Error.Message, "Generate Language");
				else fg.ReactivateOps ();
			};
			backgroundWorker.DoWork += work;
			backgroundWorker.RunWorkerCompleted += done;
			backgroundWorking = true;
			// Operations are turned off before the worker starts and turned back on only after a
			// run without error.
			fg.DeactivateOps ();
			backgroundWorker.RunWorkerAsync ();
		}

		//------------------------------------------------------------------
		// FormMain.miFileOpenDictionary_Click
		//------------------------------------------------------------------
		private void miFileOpenDictionary_Click(object sender, EventArgs e)
		{
			if (openDicDialog.ShowDialog () != DialogResult.OK) return;
			// The dictionary's language comes from the preferences' default language.
			FormDictionary fd = new FormDictionary (this, preferences.deflanguage);
			fd.LoadFromFile (openDicDialog.FileName);
			fd.Show ();
		}

		//------------------------------------------------------------------
		// FormMain.miFileSaveDictionary_Click
		//------------------------------------------------------------------
		private void miFileSaveDictionary_Click(object sender, EventArgs e)
		{
			FormDictionary fd = ActiveMdiChild as FormDictionary;
			if (fd == null) return;
			fd.Save ();
			// The entry count is refreshed after each save.
			fd.Label.Text = LabDico.Count (fd.rtbText) + " entries.";
		}

		//------------------------------------------------------------------
		// FormMain.ProjectItems: one row per open window (window, file, folder), its Tag its position,
		// or the DialogStatus of a Locate dialog
		//------------------------------------------------------------------
		public ListViewItem[] ProjectItems()
		{
			ArrayList items = new ArrayList ();
			foreach (Form f in MdiChildren)
			{
				// Texts that belong to a corpus (FormCorpus set) and windows of other kinds get no
				// row; hidden windows are skipped below.
				string type = f is FormText && ((FormText) f).FormCorpus == null ? "Text" : f is FormCorpus ? "Corpus"
					: f is FormGrammar ? "Grammar" : f is FormDictionary ? "Dictionary" : f is FormLocate ? "Locate" : null;
				if (type == null || !f.Visible) continue;
				WindowPosition wp = new WindowPosition (f.Location.X, f.Location.Y, f.Size.Width, f.Size.Height);
				ListViewItem item;
				if (f is FormLocate)
				{
					FormLocate fl = (FormLocate) f;
					item = new ListViewItem (new string[] { type, "", "" });
					// A Locate row has empty file and folder columns; its Tag records the owner's
					// full name, both queries and which one is selected.
					item.Tag = new DialogStatus (fl.ParentFullName, wp, fl.tbRegex.Text, fl.tbGrammar.Text, fl.rbRegex.Checked ? "regex" : "grammar");
				}
				else
				{
					string fullname = f is FormText ? ((FormText) f).FullName : f is FormCorpus ? ((FormCorpus) f).FullName
						: f is FormGrammar ? ((FormGrammar) f).FullName : ((FormDictionary) f).FullName;
					// A window with no file name, such as a dictionary never loaded from a file,
					// cannot be saved and is left out.
					if (fullname == null) continue;
					item = new ListViewItem (new string[] { type, Path.GetFileName (fullname), Path.GetDirectoryName (fullname) });
					item.Tag = wp;
				}
				items.Add (item);
			}
			return (ListViewItem[]) items.ToArray (typeof (ListViewItem));
		}

		// (language, file, priority) for each resource of the preferences
		ArrayList ResourceTriples(Hashtable resources)
		{
			// The result is a flat list, three items per resource, with languages in the order of
			// preferences.languages.
			ArrayList res = new ArrayList ();
			foreach (string lan in preferences.languages)
			{
				if (resources[lan] == null) continue;
				foreach (string r in (ArrayList) resources[lan])
				{
					res.Add (lan);
					// Each resource string starts with a two-digit priority followed by the file
					// name, so "03foo.nod" gives "foo.nod" and 3; a non-numeric prefix throws a
					// FormatException.
					res.Add (r.Substring (2));
					res.Add (Int32.Parse (r.Substring (0, 2)));
				}
			}
			return res;
		}

		//------------------------------------------------------------------
		// FormMain.SaveProject: the windows, resources and preferences into one file
		//------------------------------------------------------------------
		public void SaveProject(ListView.ListViewItemCollection items, RichTextBox readme, string projname, bool charVariants, bool sources)
		{
			// Dictionaries come from preferences.ldic and syntactic resources from
			// preferences.lsyn, both flattened into triples.
			new Project ().Save (items, readme, this, projname, docDir, ResourceTriples (preferences.ldic), ResourceTriples (preferences.lsyn), charVariants, sources, false);
		}

		//------------------------------------------------------------------
		// FormMain.OpenProject: unzipped next to the file; its windows reopen in place, with its
		// preferences and resources
		//------------------------------------------------------------------
		public void OpenProject(string projname)
		{
			// Every open window closes first, whether or not the project then loads.
			CloseProject ();
			string dir = projname + "_dir";
			// Any earlier unzipped copy of this project is deleted so the folder holds only this
			// archive's contents.
			if (Directory.Exists (dir)) Directory.Delete (dir, true);
			try
			{
				Zip.UncompressDir (dir, projname);
			}
			catch (Exception e)
			{
				MessageBox.Show (e.Message, "Cannot load project");
				return;
			}
			Project project = Project.Load (dir);
			// If Project.Load returns null, the method stops quietly and projectMode is left
			// unchanged.
			if (project == null) return;
			projectMode = true;
			projectDir = dir;
			Preferences p = Preferences.Load (Path.Combine (dir, "Preferences.noj"));
			// Preferences stored in the project replace the current ones; without them the current
			// preferences stay.
			if (p != null) preferences = p;
			Hashtable windows = new Hashtable ();	// file name -> window, for the Locate dialogs
			// ListOfFiles is flat, three items per window: type, file name, and a WindowPosition
			// or, for Locate, a DialogStatus.
			for (int i = 0; i < project.ListOfFiles.Count; i += 3)
			{
				string type = (string) project.ListOfFiles[i];
				// Locate dialogs wait for the second pass, because their owner windows must exist
				// first.
				if (type == "Locate") continue;
				string fullname = Path.Combine (dir, (string) project.ListOfFiles[i + 1]);
				Form f = type == "Text" ? (Form) OpenText (fullname) : type == "Corpus" ? (Form) OpenCorpus (fullname)
					: type == "Grammar" ? (Form) OpenGrammar (fullname) : null;
				// Dictionaries have no open method that returns a window, so they are built here;
				// types not recognised give null and are skipped.
				if (type == "Dictionary")
				{
					FormDictionary fd = new FormDictionary (this, preferences.deflanguage);
					fd.LoadFromFile (fullname);
					fd.Show ();
					f = fd;
				}
				if (f == null) continue;
				Place (f, (WindowPosition) project.ListOfFiles[i + 2]);
				// Windows are keyed by the file name as stored in the list, so a Locate entry's
				// parentWindowName must equal that stored name to find its owner.
				windows[project.ListOfFiles[i + 1]] = f;
			}
			for (int i = 0; i < project.ListOfFiles.Count; i += 3)
			{
				if ((string) project.ListOfFiles[i] != "Locate") continue;
				DialogStatus ds = (DialogStatus) project.ListOfFiles[i + 2];
				FormText ft = windows[ds.parentWindowName] as FormText;
				FormCorpus fc = windows[ds.parentWindowName] as FormCorpus;
				if (ft == null && fc == null) continue;
				FormLocate fl = new FormLocate (this, ft, fc);
				// The new dialog is attached to its owner, so the Locate menu reuses it rather
				// than making another.
				if (ft != null) ft.formLocate = fl; else fc.formLocate = fl;
				fl.tbRegex.Text = ds.rexp;
				fl.tbGrammar.Text = ds.gram;
				// Checking rbGrammar unchecks rbRegex; for "regex" rbRegex stays checked, as it is
				// by default.
				fl.rbGrammar.Checked = ds.radioQuery == "grammar";
				fl.Show ();
				Place (fl, ds.winp);
			}
			string readme = Path.Combine (dir, "ReadMe.txt");
			if (File.Exists (readme))
			{
				// A ReadMe.txt in the project is shown in a read-only child window.
				Form f = new Form ();
				RichTextBox rtb = new RichTextBox ();
				rtb.Dock = DockStyle.Fill;
				rtb.ReadOnly = true;
				rtb.Text = File.ReadAllText (readme);
				f.Controls.Add (rtb);
				f.MdiParent = this;
				f.Text = "ReadMe";
				f.Show ();
			}
			Text = "Linguistic Workbench - " + Path.GetFileName (projname);
		}

		static void Place(Form f, WindowPosition wp)
		{
			f.Location = new System.Drawing.Point (wp.PosX, wp.PosY);
			f.Size = new System.Drawing.Size (wp.Width, wp.Height);
		}

		//------------------------------------------------------------------
		// FormMain.CloseProject: the windows close, and the preferences of the document folder return
		//------------------------------------------------------------------
		public void CloseProject()
		{
			// Texts and corpora close in a first pass, then every remaining child, including any
			// dependent windows still open.
			foreach (Form f in MdiChildren)
				if (f is FormText || f is FormCorpus) f.Close ();
			foreach (Form f in MdiChildren) f.Close ();
			// Outside a project the current preferences and title are kept.
			if (!projectMode) return;
			projectMode = false;
			projectDir = null;
			// The document folder's preferences come back, or defaults if they cannot be loaded.
			preferences = Preferences.Load (Path.Combine (docDir, "Preferences.noj"));
			if (preferences == null) preferences = new Preferences ();
			Text = "Linguistic Workbench";
		}

		//------------------------------------------------------------------
		// FormMain.miFileSaveProject_Click
		//------------------------------------------------------------------
		private void miFileSaveProject_Click(object sender, EventArgs e)
		{
			new DialogSaveProject (this).ShowDialog ();
		}

		//------------------------------------------------------------------
		// FormMain.miFileOpenProject_Click
		//------------------------------------------------------------------
		private void miFileOpenProject_Click(object sender, EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog ();
			d.Filter = "Project (*.nop)|*.nop";
			if (d.ShowDialog () == DialogResult.OK) OpenProject (d.FileName);
		}

		//------------------------------------------------------------------
		// FormMain.miFileCloseProject_Click
		//------------------------------------------------------------------
		private void miFileCloseProject_Click(object sender, EventArgs e)
		{
			CloseProject ();
		}

		//------------------------------------------------------------------
		// FormMain.FormMain_MdiChildActivate: the Concordance and Grammar menus show while a
		// concordance or a grammar is active (under Mono an MDI child's Enter and Leave do not always
		// fire, nor MdiChildActivate on a click: activeChildTimer watches the active child too)
		//------------------------------------------------------------------
		private void activeChildTimer_Tick(object sender, EventArgs e)
		{
			// Every 300 ms the active child is compared with the last one handled, and the handler
			// runs again when they differ.
			if (ActiveMdiChild != activeChild) FormMain_MdiChildActivate (sender, e);
		}

		private void FormMain_MdiChildActivate(object sender, EventArgs e)
		{
			// Recording the child here stops the timer from handling the same activation twice.
			activeChild = ActiveMdiChild;
			ConcordanceMenu.Visible = ActiveMdiChild is FormConcordance;
			FormGrammar fg = ActiveMdiChild as FormGrammar;
			GrammarMenu.Visible = fg != null;
			if (fg == null) return;
			fg.UpdateMenus ();
			// After UpdateMenus refreshes the grammar window's items, their enabled states are
			// copied to the main Grammar menu.
			miGrammarShowContract.Enabled = fg.miShowContract.Enabled;
			miGrammarDebug.Enabled = fg.miGrammarDebug.Enabled;
			miGrammarShowStructure.Enabled = fg.miShowStructure.Enabled;
		}

		//------------------------------------------------------------------
		// FormMain.FormMain_Closing: texts and corpora close first, with the windows that depend on them
		//------------------------------------------------------------------
		private void FormMain_Closing(object sender, CancelEventArgs e)
		{
			// Only texts and corpora are closed here; the other children close with the main
			// window.
			foreach (Form f in MdiChildren)
				if (f is FormText || f is FormCorpus) f.Close ();
		}

		//------------------------------------------------------------------
		// FormMain.miLabMorphology_Click
		//------------------------------------------------------------------
		private void miLabMorphology_Click(object sender, EventArgs e)
		{
			// A new Morphology lab window opens on every click.
			new LabFlex (this).Show ();
		}

		//------------------------------------------------------------------
		// FormMain.miFileExit_Click
		//------------------------------------------------------------------
		private void miFileExit_Click(object sender, EventArgs e)
		{
			Close ();
		}
	}
}
