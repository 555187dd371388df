/*
 * A morphology workbench window that lets the user try inflection and derivation for the language
 * picked in the language list, in three modes chosen by radio buttons. In the word-plus-command
 * mode the click handler stores the word and command in fields and starts a timer, and each tick
 * applies a longer prefix of the command and shows the intermediate form, so word, command,
 * icommand and oldcursor are shared state between the two handlers. In the lemma-plus-expression
 * mode a grammar built from the expression inflects the lemma at once. In the lookup mode an
 * Engine loads the language's dictionaries to look a word up, list paradigms compatible with an
 * entry, or annotate every line of a chosen file. Choosing a language rebuilds the cached Language
 * and swaps in example entries for it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Nooj
{
	/// <summary>
	/// Shown as a fixed-size, topmost MDI child of the main form; closing it also closes its
	/// documentation window.
	/// </summary>
	public class LabFlex : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox lbResult;
		private System.Windows.Forms.Button bInflect;
		private System.Windows.Forms.RadioButton rbWord;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cbWord;
		private System.Windows.Forms.ComboBox cbExp;
		private System.Windows.Forms.ComboBox cbForm;
		private System.Windows.Forms.ComboBox cbCommand;
		private System.Windows.Forms.RadioButton rbForm;
		private System.Windows.Forms.GroupBox gbResult;
		/// <summary>
		/// Drives the step-by-step replay of the word-plus-command mode; its 1000 ms interval gives
		/// one step per second, and it runs from Start in the click handler until timer1_Tick stops
		/// it.
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox languagePanel;
		private System.Windows.Forms.RadioButton rbLex;
		private System.Windows.Forms.ComboBox cbLex;

		private System.Windows.Forms.Label lLanguageName;
		private System.Windows.Forms.ListBox lbLanguages;
		
		/// <summary>
		/// Supplies the application folders, the preferences (default language, per-language
		/// dictionary lists) and the open-file dialog used by the lookup mode.
		/// </summary>
		private FormMain formMain;
		/// <summary>
		/// Help window created in the constructor and closed when this form closes.
		/// </summary>
		public FormDocumentation formDoc;

		/// <summary>
		/// Cached language, rebuilt only when the ISO name selected in the list differs from its
		/// IsoName, so repeated clicks on the same language reuse it.
		/// </summary>
		private Language Lan = null;
		/// <summary>
		/// Length of the command prefix the next tick will apply; set to 0 when a replay starts and
		/// advanced by timer1_Tick.
		/// </summary>
		private int icommand;
		/// <summary>
		/// Word or lemma with any leading "[n] " example tag removed; the timer ticks read it after
		/// the click handler has returned.
		/// </summary>
		private string word;
		/// <summary>
		/// Command or expression with its tag removed; during a replay the ticks walk through it
		/// from the start.
		/// </summary>
		private string command;
		/// <summary>
		/// Expression parsed in the lemma mode; its grammar performs the inflection.
		/// </summary>
		private Regexp exp;
		/// <summary>
		/// Cursor to restore when a replay ends.
		/// </summary>
		private Cursor oldcursor;

		/// <summary>
		/// Disposes the designer components, the timer among them since it was created with this
		/// container, then lets the base form finish.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbLex = new System.Windows.Forms.ComboBox();
			this.rbLex = new System.Windows.Forms.RadioButton();
			this.cbExp = new System.Windows.Forms.ComboBox();
			this.cbWord = new System.Windows.Forms.ComboBox();
			this.cbCommand = new System.Windows.Forms.ComboBox();
			this.cbForm = new System.Windows.Forms.ComboBox();
			this.rbForm = new System.Windows.Forms.RadioButton();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.rbWord = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.gbResult = new System.Windows.Forms.GroupBox();
			this.lbResult = new System.Windows.Forms.ListBox();
			this.bInflect = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.languagePanel = new System.Windows.Forms.GroupBox();
			this.lLanguageName = new System.Windows.Forms.Label();
			this.lbLanguages = new System.Windows.Forms.ListBox();
			this.groupBox1.SuspendLayout();
			this.gbResult.SuspendLayout();
			this.languagePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.cbLex,
																					this.rbLex,
																					this.cbExp,
																					this.cbWord,
																					this.cbCommand,
																					this.cbForm,
																					this.rbForm,
																					this.label5,
																					this.label6,
																					this.rbWord,
																					this.label2,
																					this.label1});
			this.groupBox1.Location = new System.Drawing.Point(133, 4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(354, 216);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// cbLex
			// 
			this.cbLex.Enabled = false;
			this.cbLex.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbLex.Items.AddRange(new object[] {
													   "aimer",
													   "avoir",
													   "cousin",
													   "mangerions"});
			this.cbLex.Location = new System.Drawing.Point(125, 185);
			this.cbLex.Name = "cbLex";
			this.cbLex.Size = new System.Drawing.Size(220, 23);
			this.cbLex.TabIndex = 22;
			// 
			// rbLex
			// 
			this.rbLex.Location = new System.Drawing.Point(12, 185);
			this.rbLex.Name = "rbLex";
			this.rbLex.Size = new System.Drawing.Size(108, 21);
			this.rbLex.TabIndex = 21;
			this.rbLex.Text = "Lookup a word:";
			// 
			// cbExp
			// 
			this.cbExp.Enabled = false;
			this.cbExp.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbExp.Items.AddRange(new object[] {
													   "[1] <E>/m+s | <E>/f+s | s/m+p | s/f+p",
													   "[2] <B>/PR+1+3+s | <B>s/PR+2+s | <B2>ons/PR+1+p | <B>z/PR+2+p | <B>nt/PR+3+p",
													   "[3] <B2><D>e/PR+1+3+s | <B2><D>es/PR+2+s | <B2>ons/PR+1+p | <B>z/PR+2+p | <B2><D>ent/PR+3+p",
													   "[4] <E>/m+s | e<P>e/f+s | s<P>s/m+p | es<P>es/f+p"});
			this.cbExp.Location = new System.Drawing.Point(4, 150);
			this.cbExp.Name = "cbExp";
			this.cbExp.Size = new System.Drawing.Size(340, 23);
			this.cbExp.TabIndex = 20;
			// 
			// cbWord
			// 
			this.cbWord.Enabled = false;
			this.cbWord.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbWord.Items.AddRange(new object[] {
														"[1] artiste",
														"[2] aimer",
														"[3] appeler",
														"[3] jeter",
														"[4] cousin germain"});
			this.cbWord.Location = new System.Drawing.Point(80, 120);
			this.cbWord.Name = "cbWord";
			this.cbWord.Size = new System.Drawing.Size(180, 23);
			this.cbWord.TabIndex = 19;
			// 
			// cbCommand
			// 
			this.cbCommand.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbCommand.Items.AddRange(new object[] {
														   "[1] es",
														   "[2] <B>ux",
														   "[3] <B3>women",
														   "[4] <BW>ont",
														   "[5] <B><L2><À><RW>nt",
														   "[6] es<P>es"});
			this.cbCommand.Location = new System.Drawing.Point(125, 61);
			this.cbCommand.Name = "cbCommand";
			this.cbCommand.Size = new System.Drawing.Size(220, 23);
			this.cbCommand.TabIndex = 18;
			// 
			// cbForm
			// 
			this.cbForm.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbForm.Items.AddRange(new object[] {
														"[1] cousin",
														"[2] cheval",
														"[3] recordman",
														"[4] avoir",
														"[5] lever",
														"[5] mener",
														"[6] cousin germain"});
			this.cbForm.Location = new System.Drawing.Point(125, 39);
			this.cbForm.Name = "cbForm";
			this.cbForm.Size = new System.Drawing.Size(220, 23);
			this.cbForm.TabIndex = 17;
			// 
			// rbForm
			// 
			this.rbForm.Checked = true;
			this.rbForm.Location = new System.Drawing.Point(12, 17);
			this.rbForm.Name = "rbForm";
			this.rbForm.Size = new System.Drawing.Size(333, 21);
			this.rbForm.TabIndex = 16;
			this.rbForm.TabStop = true;
			this.rbForm.Text = "Enter one simple or compound word and one Command:";
			this.rbForm.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// label5
			// 
			this.label5.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label5.Location = new System.Drawing.Point(20, 61);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(100, 20);
			this.label5.TabIndex = 15;
			this.label5.Text = "Command/Suffix:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label6
			// 
			this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label6.Location = new System.Drawing.Point(25, 39);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(93, 20);
			this.label6.TabIndex = 13;
			this.label6.Text = "Word/Root:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// rbWord
			// 
			this.rbWord.Location = new System.Drawing.Point(12, 90);
			this.rbWord.Name = "rbWord";
			this.rbWord.Size = new System.Drawing.Size(330, 21);
			this.rbWord.TabIndex = 4;
			this.rbWord.Text = "Enter a lemma and an inflectional/derivational expression";
			this.rbWord.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// label2
			// 
			this.label2.Enabled = false;
			this.label2.Location = new System.Drawing.Point(270, 120);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(75, 20);
			this.label2.TabIndex = 3;
			this.label2.Text = "Expression:";
			// 
			// label1
			// 
			this.label1.Enabled = false;
			this.label1.Location = new System.Drawing.Point(25, 120);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(47, 20);
			this.label1.TabIndex = 1;
			this.label1.Text = "Lemma:";
			// 
			// gbResult
			// 
			this.gbResult.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.lbResult});
			this.gbResult.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.gbResult.Location = new System.Drawing.Point(0, 336);
			this.gbResult.Name = "gbResult";
			this.gbResult.Size = new System.Drawing.Size(493, 220);
			this.gbResult.TabIndex = 2;
			this.gbResult.TabStop = false;
			this.gbResult.Text = "Result";
			// 
			// lbResult
			// 
			this.lbResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbResult.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbResult.ItemHeight = 15;
			this.lbResult.Location = new System.Drawing.Point(3, 16);
			this.lbResult.Name = "lbResult";
			this.lbResult.Size = new System.Drawing.Size(487, 201);
			this.lbResult.TabIndex = 6;
			// 
			// bInflect
			// 
			this.bInflect.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(192)), ((System.Byte)(0)));
			this.bInflect.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));

			this.bInflect.Location = new System.Drawing.Point(4, 230);
			this.bInflect.Name = "bInflect";
			this.bInflect.Size = new System.Drawing.Size(481, 28);
			this.bInflect.TabIndex = 8;
			this.bInflect.Text = "Inflect / Derive";
			this.bInflect.UseVisualStyleBackColor = false;
			this.bInflect.Click += new System.EventHandler(this.bInflect_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// languagePanel
			// 
			this.languagePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.lLanguageName,
																						this.lbLanguages});
			this.languagePanel.Location = new System.Drawing.Point(4, 4);
			this.languagePanel.Name = "languagePanel";
			this.languagePanel.Size = new System.Drawing.Size(127, 216);
			this.languagePanel.TabIndex = 12;
			this.languagePanel.TabStop = false;
			this.languagePanel.Text = "Select Language:";
			// 
			// lLanguageName
			// 
			this.lLanguageName.Location = new System.Drawing.Point(7, 14);
			this.lLanguageName.Name = "lLanguageName";
			this.lLanguageName.Size = new System.Drawing.Size(113, 48);
			this.lLanguageName.TabIndex = 1;
			// 
			// lbLanguages
			// 
			this.lbLanguages.Location = new System.Drawing.Point(2, 69);
			this.lbLanguages.Name = "lbLanguages";
			this.lbLanguages.Size = new System.Drawing.Size(122, 121);
			this.lbLanguages.Sorted = true;
			this.lbLanguages.TabIndex = 0;
			this.lbLanguages.SelectedIndexChanged += new System.EventHandler(this.lbLanguages_SelectedIndexChanged);
			// 
			// LabFlex
			// 
			this.ClientSize = new System.Drawing.Size(493, 556);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.languagePanel,
																		  this.bInflect,
																		  this.gbResult,
																		  this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(373, 0);
			this.Name = "LabFlex";
			this.ShowInTaskbar = false;
			this.Text = "Morphology";
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LabFlex_Closing);
			this.groupBox1.ResumeLayout(false);
			this.gbResult.ResumeLayout(false);
			this.languagePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Builds the controls, attaches the form to the main window as an MDI child and fills the
		/// sorted language list.
		/// </summary>
		public LabFlex(FormMain fm)
		{
			InitializeComponent();
			formMain = fm;
			MdiParent = fm;

			lbLanguages.Items.AddRange(Language.GetAllLanguages());
			// Selecting the default language fires lbLanguages_SelectedIndexChanged, which creates
			// Lan and loads its examples; if the preference names no listed language,
			// FindStringExact returns -1, nothing is selected and the Inflect button later asks
			// for a language.
			lbLanguages.SelectedIndex = lbLanguages.FindStringExact(formMain.preferences.deflanguage);						

			formDoc = new FormDocumentation(fm, "Morphology Lab", "Morphology.rtf");
		}

		/// <summary>
		/// Runs the mode whose radio button is checked; each mode starts from cleared results, a
		/// selected language and a Lan that matches it.
		/// </summary>
		private void bInflect_Click(object sender, System.EventArgs e)
		{
			lbResult.Items.Clear();

			if (lbLanguages.SelectedItem == null) { 
				MessageBox.Show("Please select a language", "NooJ");
				return;
			}
			
			if (Lan == null || Lan.IsoName != (string)lbLanguages.SelectedItem) {
				Lan = new Language((string)lbLanguages.SelectedItem);
				if (Lan == null) { return; }
			}
			
			if (rbForm.Checked) {
				if (cbForm.Text == "") {
					MessageBox.Show("Type in a word form", "NooJ");
					return;
				}

				word = cbForm.Text;
				// Example entries start with a tag such as "[2] "; for "[2] cheval" IndexOf("] ")
				// is 2 and Substring(4) leaves "cheval". Text that starts with '[' but has no "] "
				// is kept whole. The empty-text check above keeps word[0] from indexing an empty
				// string.
				if (word[0] == '[') {
					int i = word.IndexOf("] ");
					if (i != -1) { word = word.Substring(i+2); }
				}

				if (cbCommand.Text == "") {
					MessageBox.Show("Type in a command", "NooJ");
					return;
				}

				command = cbCommand.Text;
				if (command[0] == '[') {
					int i = command.IndexOf("] ");
					if (i != -1) { command = command.Substring(i+2); }
				}
				
				// The replay begins with an empty prefix, so the first tick shows the word
				// unchanged.
				icommand = 0;
				// While a replay runs, the cursor saved when it started is kept.
				if (!timer1.Enabled) oldcursor = Cursor;
				Cursor = Cursors.WaitCursor;
				Refresh();
				lbResult.Items.Clear();
				// Starting state: the word, the position marker, then the whole command still to
				// apply.
				lbResult.Items.Add(word + "│ " + command);
				// The click returns at once; the remaining work happens in timer1_Tick, one step
				// per tick.
				timer1.Start();
				return;
			}

			//  Now we are getting all possible forms 
			//  of a lemma by using an FST:
			if (rbWord.Checked) {

				if (cbWord.Text == "") {
					MessageBox.Show("Type in a lemma", "NooJ");
					return;
				}
				
				word = cbWord.Text;
				if (word[0] == '[') {
					int i = word.IndexOf("] ");
					if (i != -1) { word = word.Substring(i+2); }
				}


				if (cbExp.Text == "") {
					MessageBox.Show("Type in a command", "NooJ");
					return;
				}

				command = cbExp.Text;
				if (command[0] == '[') {
					int i = command.IndexOf("] ");
					if (i != -1) { command = command.Substring(i+2); }
				}
				exp = new Regexp(command);
				// The compiled grammar must be prepared for parsing before Inflect uses it.
				exp.Grm = exp.Grm.PrepareForParsing();
				
				// here is the catch, we call the inflection routine:
				string[] forms, suffixes;
				string inflectionErrorMessage = null;
				// Inflect fills forms and suffixes as parallel arrays, so suffixes[i] is shown
				// beside forms[i]; an error message is checked before a null result.
				exp.Grm.Inflect(Lan, word, out forms, out suffixes, null, out inflectionErrorMessage);
				if (inflectionErrorMessage != null) {
					MessageBox.Show("Cannot inflect lemma '" + word + "':\n" + inflectionErrorMessage, "NooJ");
					return;
				}
				if (forms == null) {
					MessageBox.Show("Cannot inflect lemma '" + word + "'", "NooJ");
					return;
				}
				
				gbResult.Text = "Lemma '" + word + "' has " + forms.Length + " forms:";
				lbResult.Items.Clear();
				for (int i = 0; i < forms.Length; i++) {
					lbResult.Items.Add(suffixes[i] + " => " + forms[i]);					
				}
				
			}
			else if (rbLex.Checked) { 
				if (cbLex.Text == "") {
					MessageBox.Show("Type in a word", "NooJ");
					return;
				}

				word = cbLex.Text;
				if (word[0] == '[') {
					int i = word.IndexOf("] ");
					if (i != -1) { word = word.Substring(i+2); }
				}

				
				//  Now, depending on whether the entry
				//  holds a ':' or not, we:
				//   - search for the word's lexical entries
				//     and display their inflected forms;
				//   - look for the inflectional paradigms
				//     compatible with the entry.

				if (cbLex.Text.IndexOf(':') == -1) { 
					// A new Engine is built for each lookup from the main form's folders and
					// settings; LoadResources reads the dictionaries listed for this language in
					// preferences.ldic, which is keyed by its ISO name.
					Engine x = new Engine(Lan, formMain.applicationDir, formMain.docDir, formMain.projectDir, formMain.projectMode, formMain.preferences, formMain.backgroundWorking, formMain.backgroundWorker);
					string errorMessage;
					if (!x.LoadResources((ArrayList)formMain.preferences.ldic[Lan.IsoName], null, true, out errorMessage))	{
						MessageBox.Show(errorMessage, "NooJ: cannot load linguistic resources");
						return;
					}
					// Every lexical entry found for the typed text; finding none ends the lookup
					// with a message.
					ArrayList lexEntries = x.LookupAllSDics(cbLex.Text);
					if (lexEntries == null || lexEntries.Count == 0) {
						MessageBox.Show("Cannot find any lexical entry for word "+ cbLex.Text, "NooJ");
						return;
					}
					lbResult.Items.Clear();
					// InflectSolutions returns a flat list of pairs: a form at an even index and
					// the text shown before it at the next odd index. The loop steps by two and
					// prints each pair as second => first.
					ArrayList ar = x.InflectSolutions(lexEntries);
					for (int i=0; i < ar.Count ; i+= 2) { 
						lbResult.Items.Add((string)ar[i+1] + " => " + (string)ar[i]);
					}
						
					return;
				}
				

				// The entry "file:" contains a colon, so it skips the single-word lookup above and
				// annotates a dictionary file instead of one word.
				if (word == "file:") {  // we lookup all the words listed in a file
					if (formMain.openDicDialog.ShowDialog() != DialogResult.OK) { return; }
					string fileName = formMain.openDicDialog.FileName;
					if (fileName == "") { return; }
					StreamReader f1 = new StreamReader(fileName);
					if (f1 == null) {
						MessageBox.Show("NooJ: cannot load file " + word);
						return;
					}
					// Output goes beside the input with ".flx" appended to its full name, so
					// "x.dic" produces "x.dic.flx".
					StreamWriter f2 = new StreamWriter(fileName + ".flx");
					if (f2 == null) {
						MessageBox.Show("NooJ: cannot create file " + word + ".flx");
						return;
					}

					Engine x = new Engine(Lan, formMain.applicationDir, formMain.docDir, formMain.projectDir, formMain.projectMode, formMain.preferences, formMain.backgroundWorking, formMain.backgroundWorker);
					string errorMessage;
					if (!x.LoadResources((ArrayList)formMain.preferences.ldic[Lan.IsoName], null, true, out errorMessage)) {
						// Both files are closed before returning when the dictionaries fail to
						// load.
						f1.Close(); f2.Close();
						MessageBox.Show(errorMessage, "NooJ: cannot load linguistic resources");
						return;
					}

					char[] sep = {':', ','};
					string line = f1.ReadLine();
					int found = 0; int notFound = 0;
					while (line != null) {
						// Empty lines and lines starting with '#' are copied unchanged and count
						// toward neither total.
						if (line == "" || line[0] == '#') {
							f2.WriteLine(line);
							line = f1.ReadLine();
							continue;
						}
						// Splitting on ':' and ',' makes the first field the lemma, and the whole
						// field array goes to the paradigm search. For "table,N" the lemma is
						// "table", and two paradigms A and B produce the line
						// "table,ALU+FLX=A+FLX=B".
						string[] lex = line.Split(sep);
						string s = lex[0];
						ArrayList ar = x.GetInflectionalParadigms(Lan, s, lex);
						if (ar != null && ar.Count > 0) {
							f2.Write(s + ",ALU");
							foreach (string t in ar) { f2.Write("+FLX=" + t); }
							f2.WriteLine();
							found++;
						} else {
							// A line with no compatible paradigm keeps its original text and is
							// marked UNKNOWN.
							f2.WriteLine(line + ",ALU+FLX=UNKNOWN");
							notFound++;
						}
						line = f1.ReadLine();
					}
					f1.Close();
					f2.Close();
					// Totals cover only the lines that were not blank or comments.
					MessageBox.Show(found + " paradigms found, " + notFound + " unknown paradigms");					
					return;
				}
			
				//  Inflect the cbLex.Text word even if it is not recorded in the dictionary
				Engine en = new Engine(Lan, formMain.applicationDir, formMain.docDir, formMain.projectDir, formMain.projectMode, formMain.preferences, formMain.backgroundWorking, formMain.backgroundWorker);
				string errorMessage2;
				if (!en.LoadResources((ArrayList)formMain.preferences.ldic[Lan.IsoName], null, true, out errorMessage2))	{
					MessageBox.Show(errorMessage2, "NooJ: cannot load linguistic resources");
					return;
				}
				// Same split as in the file mode: "cousin:N" gives the lemma "cousin" plus the
				// field "N", and each compatible paradigm is listed as FLX=name.
				char[] sep2 = {':', ','};
				string[] lex2 = cbLex.Text.Split(sep2);
				string s2 = lex2[0];
				ArrayList ar2 = en.GetInflectionalParadigms(Lan, s2, lex2);
				if (ar2 != null && ar2.Count > 0) {
					for (int i=0; i < ar2.Count ; i++) { 
						lbResult.Items.Add("FLX=" + (string)ar2[i]);				
					}
				} else {
					lbResult.Items.Add("No compatible FLX found");						
				}
				return;
			}
		}

		/// <summary>
		/// Shared by rbForm and rbWord. All three radio buttons sit in one group box, so checking
		/// rbLex unchecks one of them and this handler runs as well. It enables only the inputs of
		/// the checked mode and clears old results.
		/// </summary>
		private void rb_CheckedChanged(object sender, System.EventArgs e)
		{
			gbResult.Text = "Result";
			lbResult.Items.Clear();
			label5.Enabled = rbForm.Checked;
			label6.Enabled = rbForm.Checked;
			cbForm.Enabled = rbForm.Checked;
			cbCommand.Enabled = rbForm.Checked;
			label1.Enabled = rbWord.Checked;
			label2.Enabled = rbWord.Checked;
			cbWord.Enabled = rbWord.Checked;
			cbExp.Enabled = rbWord.Checked;
			cbLex.Enabled = rbLex.Checked;
		}

		/// <summary>
		/// Each tick applies the first icommand characters of the command to the word, then shows
		/// the form with the marker and the part of the command not yet applied.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			string command1 = command.Substring(0, icommand);
			int cursorPosition;
			// cursorPosition is the index in s where the "│" marker is placed, splitting the result
			// into the part before and the part after that position.
			string s = Gram.ProcessInflection(Lan, word, command1, out cursorPosition);

			// A '<' left in the result stops the replay once this step has been shown.
			int i = s.IndexOf('<');
			
			lbResult.Items.Clear();
			lbResult.Items.Add(s.Substring(0, cursorPosition) + "│" + s.Substring(cursorPosition) + " " + command.Substring(icommand));

			if (i != -1) {
				timer1.Stop(); 
				Cursor = oldcursor;
				Refresh();
				return;
			}


			// searching for next morphosyntactic categories to be inflected:
			if (icommand < command.Length && command[icommand] == '<') {
				// Operators in angle brackets, quoted strings and backslash escapes are skipped as
				// whole units, so a prefix never ends inside one. icommand lands on the closing
				// '>' or '"' or on the escaped character, and the increment below moves past it.
				icommand++;
				while(icommand < command.Length && command[icommand] != '>') { icommand++; } }
			
			else if (icommand < command.Length && command[icommand] == '"') {
				icommand++;
				while(icommand < command.Length && command[icommand] != '"') { icommand++; } }
			
			else if (icommand < command.Length && command[icommand] == '\\') { 
				icommand++; }

			
			// Trace for "<B>ux": the ticks apply "", "<B>", "<B>u" and "<B>ux". After the last one
			// icommand becomes 6, past the length of 5, so the timer stops and the saved cursor
			// returns. Stopping only when icommand is past the length lets the full command be
			// applied once.
			icommand++;
			if (icommand > command.Length) { 
				timer1.Stop();
				Cursor = oldcursor;
				Refresh();
			}
		}

		/// <summary>
		/// Shows the language's native and English names and replaces the example items of the
		/// combo boxes with entries for that ISO code. "ac" shares the French lists, and any
		/// unlisted code gets English. The "it" and default branches do not touch cbLex, so its
		/// items stay as previously set. Typed text is left alone, since only Items change.
		/// </summary>
		private void UpdateExamplesForLan(Language Lan)
		{
			lLanguageName.Text = Lan.NatName + " / " + Lan.EngName;
			
			if (Lan.IsoName == "la") {
				cbForm.Items.Clear();          cbForm.Items.Add("[1] artista");
				cbForm.Items.Add("[2] amo");   cbForm.Items.Add("[3] cado");
				cbForm.Items.Add("[4] altus"); cbForm.Items.Add("[5] is");
                cbForm.Items.Add("[6] res publica");

                cbCommand.Items.Clear();
                cbCommand.Items.Add("[1] rum");    cbCommand.Items.Add("[2] <B>amus");
                cbCommand.Items.Add("[3] <B>unt"); cbCommand.Items.Add("[4] <B2>ior");
                cbCommand.Items.Add("[5] <L>u<L2>e");  cbCommand.Items.Add("[6] rum<P><B>rum");

                cbWord.Items.Clear();
                cbWord.Items.Add("[1] artista"); cbWord.Items.Add("[2] amo");
                cbWord.Items.Add("[3] cado");    cbWord.Items.Add("[4] altus");
                cbWord.Items.Add("[5] is");      cbWord.Items.Add("[6] res publica");

                cbExp.Items.Clear();
                cbExp.Items.Add("[1] <E>/nom+s | <E>/voc+s | m/ac+s | e/gen+s | e/dat+s | <E>/ab+s");
				cbExp.Items.Add("[2] <B>amus/Act+1+p+Pres+Ind | <B>atis/Act+2+p+Pres+Ind | <B>ant/Act+3+p+Pres+Ind");
				cbExp.Items.Add("[3] <E>/Act+1+s+Pres+Ind | <B>is/Act+2+s+Pres+Ind | <B>it/Act+3+s+Pres+Ind");
				cbExp.Items.Add("[4] <B2>iores/comp+nom+p+m | <B2>iores/comp+voc+p+m | <B2>iores/comp+ac+p+m");
				cbExp.Items.Add("[5] <E>/nom+m+s | <B>i/nom+m+p | <L>u<L2>e/gen+m+s | <B2>eorum/gen+m+p | <B2>eum/ac+m+s | <B2>eos/ac+m+p");
				cbExp.Items.Add("[6] <E>/nom+s | e/nom+p | e<P><B>i/gen+s | rum<P><B>rum/gen+p | m<P><B>m/ac+s | s/ac+s");

                cbLex.Items.Clear();
                cbLex.Items.Add("artista");  cbLex.Items.Add("amo");
                cbLex.Items.Add("cado");     cbLex.Items.Add("altus");

			}				

			else if (Lan.IsoName == "it") {
				cbForm.Items.Clear();          cbForm.Items.Add("[1] uomo");
				cbForm.Items.Add("[2] arma");  cbForm.Items.Add("[3] re");
				cbForm.Items.Add("[4] avere"); cbForm.Items.Add("[5] rompere");
				cbForm.Items.Add("[6] mostro sacro"); cbForm.Items.Add("[7] tavola rotonda");

				cbCommand.Items.Clear();
				cbCommand.Items.Add("[1] <B>ini");   cbCommand.Items.Add("[2] <B>i");
				cbCommand.Items.Add("[3] gina"); cbCommand.Items.Add("[4] <BW>hanno");
				cbCommand.Items.Add("[5] <B6>uppi");  cbCommand.Items.Add("[6] <B>i<P><B>i");
				cbCommand.Items.Add("[7] <B>e<P><B>e");
				
				cbWord.Items.Clear();
				cbWord.Items.Add("[1] artista"); cbWord.Items.Add("[2] amare");
				cbWord.Items.Add("[3] cadere");  cbWord.Items.Add("[4] andare");
				cbWord.Items.Add("[5] compagno di strada"); cbWord.Items.Add("[6] foglio rosa");

				cbExp.Items.Clear();
				cbExp.Items.Add("[1] <E>/m+s | <E>/f+s | <B>i/m+p | <B>e/f+p");
				cbExp.Items.Add("[2] <B3>o/Pr+1+s | <B3>i/Pr+2+s | <B2>/Pr+3+s | <B3>iamo/Pr+1+p | <B2>te/Pr+2+p | <B2>no/Pr+3+p");
				cbExp.Items.Add("[3] <B3><D>i/Pass+1+s | <B2>sti/Pass+2+s | <B3><D>e/Pass+3+s | <B2>mmo/Pass+1+p | <B2>ste/Pass+2+p | <B3><D>ero/Pass+3+p");
				cbExp.Items.Add("[4] <BW>vado/Pr+1+s | <BW>vai/Pr+2+s | <BW>va/Pr+3+s |  <B3>iamo/Pr+1+p | <B2>te/Pr+2+p | <BW>vanno/Pr+3+p");
				cbExp.Items.Add("[5] <E>/m+s | <P2><B>a/f+s | <P2><B>e/f+p | <P2><B>i/m+p");
				cbExp.Items.Add("[6] <E>/m+s  |  <P><B>/m+p");
			}
			else if (Lan.IsoName == "fr" || Lan.IsoName == "ac") {
				cbForm.Items.Clear();          cbForm.Items.Add("[1] cousin");
				cbForm.Items.Add("[2] cheval");  cbForm.Items.Add("[3] recordman");
				cbForm.Items.Add("[4] avoir"); cbForm.Items.Add("[5] lever");
				cbForm.Items.Add("[5] mener"); cbForm.Items.Add("[6] cousin germain");

				cbCommand.Items.Clear();
				cbCommand.Items.Add("[1] es");   cbCommand.Items.Add("[2] <B>ux");
				cbCommand.Items.Add("[3] <B3>women"); cbCommand.Items.Add("[4] <BW>ont");
				cbCommand.Items.Add("[5] <B><L2><B>è<RW>nt");  cbCommand.Items.Add("[6] es<P>es<NW>");

				cbWord.Items.Clear();
				cbWord.Items.Add("[1] artiste"); cbWord.Items.Add("[2] aimer");
				cbWord.Items.Add("[3] appeler");  cbWord.Items.Add("[3] jeter");
				cbWord.Items.Add("[4] cousin germain");

				cbExp.Items.Clear();
				cbExp.Items.Add("[1] <E>/m+s | <E>/f+s | s/m+p | s/f+p");
				cbExp.Items.Add("[2] <B>/PR+1+s | <B>s/PR+2+s | <B>/PR+3+s | <B2>ons/PR+1+p | <B>z/PR+2+p | <B>nt/PR+3+p");
				cbExp.Items.Add("[3] <B2><D>e/PR+1+s | <B2><D>es/PR+2+s | <B2><D>e/PR+3+s + <B2>ons/PR+1+p | <B>z/PR+2+p | <B2><D>ent/PR+3+p");
				cbExp.Items.Add("[4] <E>/m+s | e<P>e/f+s | s<P>s/m+p | es<P>es/f+p");

				cbLex.Items.Clear();
				cbLex.Items.Add("aimer");  cbLex.Items.Add("avoir");  cbLex.Items.Add("cousin");  cbLex.Items.Add("mangerions");

			}
			else if (Lan.IsoName == "hy") {
				cbForm.Items.Clear();          cbForm.Items.Add("[1] տարի");
                cbForm.Items.Add("[2] սիրել"); cbForm.Items.Add("[3] քոյր");
			
    			cbCommand.Items.Clear();
                cbCommand.Items.Add("[1] ներ"); cbCommand.Items.Add("[2] <B>ցի");
                cbCommand.Items.Add("[3] <L><B2><R>ոջ");			    

				cbWord.Items.Clear();
				cbWord.Items.Add("[1] խաղալ"); cbWord.Items.Add("[2] ուտել");


				cbExp.Items.Clear();
				cbExp.Items.Add("[1] <B>մ/PR+s+1 | <B>ս/PR+s+2 | <B>յ/PR+s+3");
				cbExp.Items.Add("[2] <BW>կերայ/Aor+1+s | <BW>կերար/Aor+2+s | <BW>կերաւ/Aor+3+s");

				cbLex.Items.Clear();
				cbLex.Items.Add("խաղալ");  cbLex.Items.Add("ուտել");

			} else if (Lan.IsoName == "ca") {
				
				cbForm.Items.Clear();          cbForm.Items.Add("[1] peu");
				cbForm.Items.Add("[2] dia");  cbForm.Items.Add("[3] bacallà");
				cbForm.Items.Add("[4] veí"); cbForm.Items.Add("[5] arròs");
				cbForm.Items.Add("[6] professor associat");

				cbCommand.Items.Clear();
				cbCommand.Items.Add("[1] s");   cbCommand.Items.Add("[2] <B>es");
				cbCommand.Items.Add("[3] <A>ns"); cbCommand.Items.Add("[4] <B>ïns");
				cbCommand.Items.Add("[5] <L><A><R><D>os");  cbCommand.Items.Add("[6] <B>des<P>es");

				cbWord.Items.Clear();
				cbWord.Items.Add("[1] tebi"); cbWord.Items.Add("[2] ser");
				cbWord.Items.Add("[3] estimar");  cbWord.Items.Add("[4] professor associat");

				cbExp.Items.Clear();
				cbExp.Items.Add("[1] <E>/m+s | a<L3><À>/f+s | s/m+p | es<L4><À>/f+p");
				cbExp.Items.Add("[2] <B2>óc/PR+1+s | <BW>ets/PR+2+s | <BW>és/PR+3+s");
				cbExp.Items.Add("[3] <B2>o/PR+1+s | <B2>es/PR+2+s | <B>/PR+3+s | <B2>em/PR+1+p | <B2>eu/PR+2+p | <B2>en/PR+3+p");
				cbExp.Items.Add("[4] <E>/m+s | <B>da<P>a/f+s | s<P>s/m+p | <B>des<P>es/f+p");

				cbLex.Items.Clear();
				cbLex.Items.Add("cantar"); cbLex.Items.Add("bacallà"); cbLex.Items.Add("arròs"); cbLex.Items.Add("professor associat");


			} else if (Lan.IsoName == "sp") {
				cbForm.Items.Clear();          cbForm.Items.Add("[1] libro");
				cbForm.Items.Add("[2] curriculum");  cbForm.Items.Add("[3] avión");
				cbForm.Items.Add("[4] tener"); cbForm.Items.Add("[5] hombre rana");

				cbCommand.Items.Clear();
				cbCommand.Items.Add("[1] s");   cbCommand.Items.Add("[2] <B2>a");
				cbCommand.Items.Add("[3] <L><A><R>es"); cbCommand.Items.Add("[4] <B4>ienen");
				cbCommand.Items.Add("[5] s<P>s");

				cbWord.Items.Clear();
				cbWord.Items.Add("[1] ser");
				cbWord.Items.Add("[2] conducir");  cbWord.Items.Add("[3] crimen");
				cbWord.Items.Add("[3] joven");     cbWord.Items.Add("[4] profesor asociado");

				cbExp.Items.Clear();
				cbExp.Items.Add("[1] <B2>oy/Pr+1+s | <BW>eres/Pr+2+s | <BW>es/Pr+3+s");
				cbExp.Items.Add("[2] <B3>zco/Pr+1+s | <B2>es/Pr+2+s | <B2>e/Pr+3+s | <B>mos/Pr+1+p");
				cbExp.Items.Add("[3] es<L5><Á>/m+p");
				cbExp.Items.Add("[4] <E>/m+s | s<P>es/m+p | <B>a<P>a/f+s | <B>as<P>as/f+p");

				cbLex.Items.Clear();
				cbLex.Items.Add("cantar");  cbLex.Items.Add("profesor");  cbLex.Items.Add("profesor asociado");

            } else if (Lan.IsoName == "ro") {
                cbForm.Items.Clear();
                cbForm.Items.Add("[1] copac"); cbForm.Items.Add("[2] fiu"); cbForm.Items.Add("[3] amendă");
                cbForm.Items.Add("[4] astru"); cbForm.Items.Add("[5] floare-de-nu-mă-uita");

                cbCommand.Items.Clear();
                cbCommand.Items.Add("[1] i"); cbCommand.Items.Add("[2] <B>i");
                cbCommand.Items.Add("[3] <B2>zi"); cbCommand.Items.Add("[4] <B>i<L3><B>ş");
                cbCommand.Items.Add("[5] <PW><B><L><B><R>i");

                cbWord.Items.Clear();
                cbWord.Items.Add("[1] cânta"); cbWord.Items.Add("[2] doctor"); 
                cbWord.Items.Add("[3] avea"); cbWord.Items.Add("[4] profesor asociat");
                
                cbExp.Items.Clear();
				cbExp.Items.Add("[1] <B>/Pr+1+s | <B2>ţi/Pr+2+s | <B>ă/Pr+3+s");
				cbExp.Items.Add("[2] <E>/m+s | iţă/f+s | i/m+p | iţe/f+p");
				cbExp.Items.Add("[3] <B3> (m/Pr+1+s | i/Pr+2+s | re/Pr+3+s) | <B>m/Pr+1+p | <B>ţi/Pr+2+p | <B3>u/Pr+3+p");
				cbExp.Items.Add("[4] <E>/m+s | ă<P><L>a<R>ă/f+s | <B>ţi<P>i/m+p | e<P><L>a<R>e/f+p");

                cbLex.Items.Clear();
                cbLex.Items.Add("cânta"); cbLex.Items.Add("avea"); cbLex.Items.Add("profesor asociat");
            } else if (Lan.IsoName == "bg") {
                cbForm.Items.Clear();
                cbForm.Items.Add("[1] бор"); cbForm.Items.Add("[2] жена"); cbForm.Items.Add("[3] съм");
                cbForm.Items.Add("[4] връх"); cbForm.Items.Add("[5] звънец"); 
                cbForm.Items.Add("[6] медицинска сестра");

                cbCommand.Items.Clear();
                cbCommand.Items.Add("[1] ове"); cbCommand.Items.Add("[2] <B>и");
                cbCommand.Items.Add("[3] <BW>бях"); cbCommand.Items.Add("[4] <L3>ъ<R><S><R>ът");
                cbCommand.Items.Add("[5] <L><B><R1>и"); cbCommand.Items.Add("[6] <P>та");

                cbWord.Items.Clear();
                cbWord.Items.Add("[1] Бор"); cbWord.Items.Add("[2] министър"); cbWord.Items.Add("[3] връх");
                cbWord.Items.Add("[4] свят"); cbWord.Items.Add("[5] медицинска сестра");
                
                cbExp.Items.Clear();
				cbExp.Items.Add("[1] <E>/s+0 | ът/s+l | а/s+h | а/s+c | ове/pl+0 | овете/pl+d");
				cbExp.Items.Add("[2] <E>/s+0 | ът/s+l | а/s+h + <L><B><R> (и/pl+0 | ите/pl+d + е/v)");
				cbExp.Items.Add("[3] <E>/s+0 | <L3>ъ<R><S><R> (ът/s+l | а/s+h + а/c | ове/pl+0 | овете/pl+d)");
				cbExp.Items.Add("[4] <E>/s+0 |  a/c   + <L><B>е<R> (ът/s+l | а/s+h  | ове/pl+0  | овете/pl+d)");
				cbExp.Items.Add("[5] <E>/s+0 | <P>та/s+d | <B>и<P><B>и/pl+0 | <B>и<P><B>ите/pl+d)");

                cbLex.Items.Clear();
                cbLex.Items.Add("изглед");  cbLex.Items.Add("пиша");  cbLex.Items.Add("французин");
            
			} else { // English is default
				cbForm.Items.Clear();          cbForm.Items.Add("[1] table");
				cbForm.Items.Add("[2] accessory");  cbForm.Items.Add("[3] man");
				cbForm.Items.Add("[4] be"); cbForm.Items.Add("[5] stir");
				cbForm.Items.Add("[5] stop"); cbForm.Items.Add("[5] trig");
				cbForm.Items.Add("[6] knight commander");

				cbCommand.Items.Clear();
				cbCommand.Items.Add("[1] s");   cbCommand.Items.Add("[2] <B>ies");
				cbCommand.Items.Add("[3] <B3>woman"); cbCommand.Items.Add("[4] <BW>is");
				cbCommand.Items.Add("[5] <D>ed");  cbCommand.Items.Add("[6] s<P>s");

				
				cbWord.Items.Clear();
				cbWord.Items.Add("[1] artist"); cbWord.Items.Add("[2] love");
				cbWord.Items.Add("[2] help");
				cbWord.Items.Add("[3] stir");  cbWord.Items.Add("[3] stop"); cbWord.Items.Add("[3] trig");
				cbWord.Items.Add("[4] knight commander");

				cbExp.Items.Clear();
				cbExp.Items.Add("[1] <E>/s | s/p");
				cbExp.Items.Add("[2] <E>/Pr+1+s | <E>/Pr+2+s | s/Pr+3+s | <E>/Pr+1+p | <E>/Pr+2+p | <E>/Pr+3+p");
				cbExp.Items.Add("[3] <D>ed/Pret | <D>ed/PP");
				cbExp.Items.Add("[4] <E>/s | s<P>s/p");
			
			}
		}
		
		/// <summary>
		/// Rebuilds Lan and the examples only when the ISO name changes, so selecting the same
		/// language again keeps the current lists.
		/// </summary>
		private void lbLanguages_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (Lan == null || Lan.IsoName != (string)lbLanguages.SelectedItem) {
				Lan = new Language((string)lbLanguages.SelectedItem);
				if (Lan == null) { return; }
				UpdateExamplesForLan(Lan);
			}
		}

		/// <summary>
		/// Closes the documentation window created in the constructor together with this form.
		/// </summary>
		private void LabFlex_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			formDoc.Close();		
		}

    }
}
