/*
 * Shows the distinct ambiguity sequences of one text or of a corpus, each with its frequency, and
 * sends the chosen occurrences to a concordance window. The constructor used sets which source is
 * active: formText or formCorpus, with the other left null. ComputeTheData asks formMain to build
 * the ambiguity table, and FillInTheTokens copies that table into the list view, keeping each flat
 * location list in the item's Tag. Selecting a row fills the analysis combo box, and a colored
 * locate button reads the Tag to feed the concordance. Closing only hides the form unless its
 * owner is itself closing.
 */
namespace Nooj
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    public class FormAmbiguities : Form
    {
        private FormMain formMain;
        private FormText formText;
        private FormCorpus formCorpus;
        private FormConcordance formConcordance;
        private Language Lan;
        /// <summary>
        /// The three sorters are created once and swapped into lvAmbiguities.ListViewItemSorter by
        /// lvAmbiguities_ColumnClick.
        /// </summary>
        private ColumnNDescSorter TheColumnNDescSorter;
        private TokenItemComparer TheColumnAlphaSorter;
        private TokenItemInvComparer TheColumnAlphaInvSorter;
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Button bLocateBold;
        private Button bLocateB;
        private Button bLocateG;
        private Button bLocateR;
        private Label label1;
        private Panel panel3;
        private Label label2;
        private ListView lvAmbiguities;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        /// <summary>
        /// Tracks which comparer the next click on the Annotations column uses: true picks the
        /// forward comparer, false the reversed-string one. A click on Freq resets it to true.
        /// </summary>
        private bool tok_asc = true;
        private ComboBox cbAnalysis;
        private CheckBox cbOnlyCat;

        /// <summary>
        /// Text owner: formCorpus stays null, and bLocate_Click and cbOnlyCat_CheckedChanged test
        /// that to choose the text branch. The font is cloned so the list view gets its own Font
        /// object, not the preferences instance.
        /// </summary>
        public FormAmbiguities(FormMain fm, FormText ft, Language ln)
        {
            this.InitializeComponent();
            this.formMain = fm;
            this.MdiParent = fm;
            this.formText = ft;
            this.Lan = ln;
            this.lvAmbiguities.Font = (System.Drawing.Font) formMain.preferences.DFont.Clone();
            this.TheColumnNDescSorter = new ColumnNDescSorter();
            TheColumnAlphaSorter = new TokenItemComparer(Lan);
            TheColumnAlphaInvSorter = new TokenItemInvComparer(Lan);
            TheColumnAlphaSorter.CurrentColumn = 1;
        }

        /// <summary>
        /// Corpus owner: formText stays null, so a non-null formCorpus marks corpus mode everywhere
        /// else in the class.
        /// </summary>
        public FormAmbiguities(FormMain fm, FormCorpus fc, Language ln)
        {
            this.InitializeComponent();
            this.formMain = fm;
            this.MdiParent = fm;
            this.formCorpus = fc;
            this.Lan = ln;
            this.lvAmbiguities.Font = (System.Drawing.Font) formMain.preferences.DFont.Clone();
            this.TheColumnNDescSorter = new ColumnNDescSorter();
            TheColumnAlphaSorter = new TokenItemComparer(Lan);
            TheColumnAlphaInvSorter = new TokenItemInvComparer(Lan);
            TheColumnAlphaSorter.CurrentColumn = 1;
        }
        /// <summary>
        /// isacorpus must match the constructor used, because the field for the other owner is
        /// null.
        /// </summary>
        public void ComputeTheData(bool isacorpus)
        {
            if (isacorpus)
                formMain.ComputeAmbiguities(formCorpus);
            else
                formMain.ComputeAmbiguities(formText);
        }

        #region Token list

        /// <summary>
        /// For each parsed symbol, this finds the first comma and takes the run of uppercase
        /// letters right after it as the category, which it writes as "&lt;CAT&gt; ". Trace:
        /// "&lt;flies,N+p&gt;" has its comma at index 6, and the run is "N" (q=1), so the output is
        /// "&lt;N&gt; ". A symbol with no comma, or with no uppercase letter right after the comma,
        /// is appended unchanged and with no trailing space.
        /// </summary>
        private string KeepOnlyCategory(string tokens)
        {
            string[] parse_tokens = Dictionary.ParseSequenceOfSymbols(tokens);
            StringBuilder res = new StringBuilder();
            foreach (string s in parse_tokens)
            {
                int comma = s.IndexOf(',');
                if (comma == -1)
                    res.Append(s);
                else
                {
                    comma++;
                    int q = 0;
                    while ((comma + q < s.Length) && Char.IsUpper(s[comma + q])) q++;
                    if (q == 0)
                        res.Append(s);
                    else
                    {
                        string category = s.Substring(comma, q);
                        res.Append("<" + category + "> ");
                    }
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// The sorter is cleared before refilling so the list view does not re-sort on every Add.
        /// It is also not restored afterwards, so the rows appear in hashtable order until a column
        /// header is clicked.
        /// </summary>
        public void FillInTheTokens(bool isacorpus)
        {
            lvAmbiguities.BeginUpdate();
            lvAmbiguities.Items.Clear();
            lvAmbiguities.ListViewItemSorter = null;
            lvAmbiguities.Sorting = SortOrder.None;
            if (isacorpus)
            {
                Hashtable hAmbiguities = formCorpus.Corpus.hAmbiguities;
                foreach (string tokens in hAmbiguities.Keys)
                {
                    ArrayList locationlist = (ArrayList)hAmbiguities[tokens];
                    // A corpus location list holds four entries per occurrence: begin address, end
                    // address, file name and unit. With integer division, 12 entries give a
                    // frequency of 3.
                    int c = locationlist.Count / 4;
                    ListViewItem item;
                    if (cbOnlyCat.Checked)
                        item = new ListViewItem(new string[] { c.ToString(), KeepOnlyCategory(tokens) });
                    else
                        item = new ListViewItem(new string[] { c.ToString(), tokens });
                    item.Tag = locationlist;
                    lvAmbiguities.Items.Add(item);
                }
            }
            else
            {
                Hashtable hAmbiguities = formText.MyText.hAmbiguities;
                foreach (string tokens in hAmbiguities.Keys)
                {
                    ArrayList locationlist = (ArrayList)hAmbiguities[tokens];
                    // A text location list holds three entries per occurrence: begin address, end
                    // address and unit. So 12 entries give a frequency of 4.
                    int c = locationlist.Count / 3;
                    ListViewItem item;
                    if (cbOnlyCat.Checked)
                        item = new ListViewItem(new string[] { c.ToString(), KeepOnlyCategory(tokens) });
                    else
                        item = new ListViewItem(new string[] { c.ToString(), tokens });
                    item.Tag = locationlist;
                    lvAmbiguities.Items.Add(item);
                }
            }
            this.label1.Text = lvAmbiguities.Items.Count.ToString() + " different types of ambiguities";
            // A width of -2 sizes the column to its header, and -1 sizes it to its longest item.
            lvAmbiguities.Columns[0].Width = -2;
            lvAmbiguities.Columns[1].Width = -1;
            lvAmbiguities.EndUpdate();
        }
        #endregion


        #region Event handler

        private void lvAmbiguities_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvAmbiguities.SelectedItems.Count == 0) return; // No cell selection
            // The text shown in column 1 is parsed. When "Display Only Categories" is checked,
            // that text is the "<CAT> " form, so the combo box gets category-only analyses.
            string[] seqofannot = Dictionary.ParseSequenceOfSymbols(lvAmbiguities.SelectedItems[0].SubItems[1].Text); // Current selected cell
            cbAnalysis.Items.Clear();
            foreach (string s in seqofannot)
            {
                cbAnalysis.Items.Add(s);
            }
            // The first analysis is preselected so that bLocate_Click has a value in
            // cbAnalysis.Text.
            cbAnalysis.SelectedIndex = 0;
        }

        private void lvAmbiguities_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The test uses the header text, so renaming the "Freq" header in InitializeComponent
            // changes which sorter this branch picks.
            if (lvAmbiguities.Columns[e.Column].Text == "Freq")
            {
                this.TheColumnNDescSorter.CurrentColumn = e.Column;
                this.lvAmbiguities.ListViewItemSorter = this.TheColumnNDescSorter;
                tok_asc = true;
            }
            else
            {
                if (tok_asc == true)
                {
                    this.TheColumnAlphaSorter.CurrentColumn = e.Column;
                    this.lvAmbiguities.ListViewItemSorter = this.TheColumnAlphaSorter;
                    tok_asc = false;
                }
                else
                {
                    this.TheColumnAlphaInvSorter.CurrentColumn = e.Column;
                    this.lvAmbiguities.ListViewItemSorter = this.TheColumnAlphaInvSorter;
                    tok_asc = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the annotation list in a fixed order: unit number, analysis, begin address, end
        /// address.
        /// </summary>
        private ArrayList computeseqofannotations(int tunb, int absolutebegaddress, int absoluteendaddress, string analysis)
        {
            ArrayList seqofannotations = new ArrayList();
            seqofannotations.Add(tunb);
            seqofannotations.Add(analysis);
            seqofannotations.Add(absolutebegaddress);
            seqofannotations.Add(absoluteendaddress);
            return seqofannotations;
        }

        /// <summary>
        /// All four locate buttons share this handler. The clicked button's BackColor becomes the
        /// color of the concordance entries.
        /// </summary>
        private void bLocate_Click(object sender, EventArgs e)
        {
            if (lvAmbiguities.SelectedItems.Count == 0)
            {
                MessageBox.Show("Select at least one ambiguity", "NooJ: no selection");
                return;
            }
            string analysis = cbAnalysis.Text;
            if (analysis == "") return;
            // Only an analysis wrapped in angle brackets is located, whether typed or selected.
            // Any other text returns silently.
            if (analysis[0] != '<') return;
            if (analysis[analysis.Length - 1] != '>') return;
            Color c = ((Button)sender).BackColor;
            if (this.formCorpus != null)
            {
                if (this.formCorpus.formConcordance == null)
                    this.formCorpus.formConcordance = new FormConcordance(this.formCorpus, formMain);
                this.formConcordance = formCorpus.formConcordance;
                // A new TheItems list means the concordance shows only the occurrences added by
                // this click.
                formConcordance.TheItems = new ArrayList();
                foreach (ListViewItem li in lvAmbiguities.SelectedItems)
                {
                    // Each corpus file is loaded once per selected row. Only the location entries
                    // whose stored file name equals that file are added with the loaded text.
                    foreach (string filename in formCorpus.Corpus.ListOfFileTexts)
                    {
                        Ntext thetext = Ntext.LoadForCorpus(Path.Combine(formCorpus.FullName + "_dir", filename), formCorpus.Corpus.Lan);
                        ArrayList locationlist = (ArrayList)li.Tag;
                        // The step of 4 matches the corpus entry layout used in FillInTheTokens.
                        // The file name is at k+2 and the unit is at k+3.
                        for (int k = 0; k < locationlist.Count; k += 4) // Unit identifier
                        {
                            int absolutebegaddress = (int)locationlist[k];
                            int absoluteendaddress = (int)locationlist[k + 1];
                            ArrayList seqofannotations;
                            if ((string)locationlist[k + 2] == filename) // Match document
                            {
                                int thetu = (int)locationlist[k + 3];
                                seqofannotations = computeseqofannotations(thetu, absolutebegaddress, absoluteendaddress, analysis);
                                formConcordance.AddData(thetext, filename, c, thetu, 0, absolutebegaddress, absoluteendaddress, seqofannotations,
                                     false, "Selected Tokens");
                            }
                        }
                    }
                }
            }
            else
            {
                // created yet ? If not, create it
                if (this.formText.formConcordance == null)
                    this.formText.formConcordance = new FormConcordance(this.formText, formMain);
                this.formConcordance = formText.formConcordance;
                formConcordance.TheItems = new ArrayList();
                foreach (ListViewItem li in lvAmbiguities.SelectedItems)
                {
                    ArrayList locationlist = (ArrayList)li.Tag;
                    // The step of 3 matches the text entry layout. The unit is at k+2, and the
                    // annotation list gets 0 as its unit number here, while the corpus branch
                    // passes thetu.
                    for (int k = 0; k < locationlist.Count; k += 3) // Unit identifier
                    {
                        int absolutebegaddress = (int)locationlist[k];
                        int absoluteendaddress = (int)locationlist[k + 1];
                        ArrayList seqofannotations;
                        int thetu = (int)locationlist[k + 2];
                        seqofannotations = computeseqofannotations(0, absolutebegaddress, absoluteendaddress, analysis);
                        formConcordance.AddData(formText.MyText, null, c, thetu, 0, absolutebegaddress, absoluteendaddress, seqofannotations, false, "Selected Tokens");
                    }
                }

            }
            // Finish to feed the data in the concordance table, refresh it now
            formConcordance.RefreshConcordance();
            // The selection is cleared after the concordance is fed, so the next locate needs a
            // fresh selection.
            lvAmbiguities.SelectedItems.Clear();
        }

        /// <summary>
        /// Cancelling the close and hiding the form keeps this instance alive to be shown again.
        /// The close goes through only when the owning text or corpus form has BeingClosed set.
        /// </summary>
        private void FormAmbiguities_FormClosing(object sender, FormClosingEventArgs e)
        {
            if ((this.formText != null) && (this.formText.BeingClosed == true)) { e.Cancel = false; return; }
            if ((this.formCorpus != null) && (this.formCorpus.BeingClosed == true)) { e.Cancel = false; return; }
            e.Cancel = true;
            this.Hide();
        }

        private void cbOnlyCat_CheckedChanged(object sender, EventArgs e)
        {
            // The table is refilled from the current owner, so toggling the checkbox switches
            // between full annotations and category-only labels.
            this.FillInTheTokens(this.formCorpus != null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout for the form. panel3 holds the analysis combo box and the count label, panel1
        /// holds the checkbox and the four locate buttons, and the list view fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbOnlyCat = new System.Windows.Forms.CheckBox();
            this.bLocateBold = new System.Windows.Forms.Button();
            this.bLocateB = new System.Windows.Forms.Button();
            this.bLocateG = new System.Windows.Forms.Button();
            this.bLocateR = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.cbAnalysis = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lvAmbiguities = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cbOnlyCat);
            this.panel1.Controls.Add(this.bLocateBold);
            this.panel1.Controls.Add(this.bLocateB);
            this.panel1.Controls.Add(this.bLocateG);
            this.panel1.Controls.Add(this.bLocateR);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 273);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(365, 35);
            this.panel1.TabIndex = 0;
            // 
            // cbOnlyCat
            // 
            this.cbOnlyCat.AutoSize = true;
            this.cbOnlyCat.Location = new System.Drawing.Point(12, 9);
            this.cbOnlyCat.Name = "cbOnlyCat";
            this.cbOnlyCat.Size = new System.Drawing.Size(137, 17);
            this.cbOnlyCat.TabIndex = 23;
            this.cbOnlyCat.Text = "Display Only Categories";
            this.cbOnlyCat.UseVisualStyleBackColor = true;
            this.cbOnlyCat.CheckedChanged += new System.EventHandler(this.cbOnlyCat_CheckedChanged);
            // 
            // bLocateBold
            // 
            this.bLocateBold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bLocateBold.BackColor = System.Drawing.Color.LightGray;
            this.bLocateBold.Location = new System.Drawing.Point(334, 6);
            this.bLocateBold.Name = "bLocateBold";
            this.bLocateBold.Size = new System.Drawing.Size(20, 21);
            this.bLocateBold.TabIndex = 21;
            this.bLocateBold.Text = "J";
            this.bLocateBold.UseVisualStyleBackColor = false;
            this.bLocateBold.Click += new System.EventHandler(this.bLocate_Click);
            // 
            // bLocateB
            // 
            this.bLocateB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bLocateB.BackColor = System.Drawing.Color.Blue;
            this.bLocateB.Location = new System.Drawing.Point(314, 6);
            this.bLocateB.Name = "bLocateB";
            this.bLocateB.Size = new System.Drawing.Size(20, 21);
            this.bLocateB.TabIndex = 20;
            this.bLocateB.Text = "o";
            this.bLocateB.UseVisualStyleBackColor = false;
            this.bLocateB.Click += new System.EventHandler(this.bLocate_Click);
            // 
            // bLocateG
            // 
            this.bLocateG.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bLocateG.BackColor = System.Drawing.Color.Green;
            this.bLocateG.Location = new System.Drawing.Point(294, 6);
            this.bLocateG.Name = "bLocateG";
            this.bLocateG.Size = new System.Drawing.Size(20, 21);
            this.bLocateG.TabIndex = 19;
            this.bLocateG.Text = "o";
            this.bLocateG.UseVisualStyleBackColor = false;
            this.bLocateG.Click += new System.EventHandler(this.bLocate_Click);
            // 
            // bLocateR
            // 
            this.bLocateR.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bLocateR.BackColor = System.Drawing.Color.Red;
            this.bLocateR.Location = new System.Drawing.Point(274, 6);
            this.bLocateR.Name = "bLocateR";
            this.bLocateR.Size = new System.Drawing.Size(20, 21);
            this.bLocateR.TabIndex = 18;
            this.bLocateR.Text = "N";
            this.bLocateR.UseVisualStyleBackColor = false;
            this.bLocateR.Click += new System.EventHandler(this.bLocate_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
            this.label1.Location = new System.Drawing.Point(12, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 15);
            this.label1.TabIndex = 22;
            this.label1.Text = "label1";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.cbAnalysis);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(365, 51);
            this.panel3.TabIndex = 2;
            // 
            // cbAnalysis
            // 
            this.cbAnalysis.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbAnalysis.FormattingEnabled = true;
            this.cbAnalysis.Location = new System.Drawing.Point(107, 12);
            this.cbAnalysis.Name = "cbAnalysis";
            this.cbAnalysis.Size = new System.Drawing.Size(246, 21);
            this.cbAnalysis.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(12, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 15);
            this.label2.TabIndex = 0;
            this.label2.Text = "Select Analysis:";
            // 
            // lvAmbiguities
            // 
            this.lvAmbiguities.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvAmbiguities.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvAmbiguities.FullRowSelect = true;
            this.lvAmbiguities.Location = new System.Drawing.Point(0, 51);
            this.lvAmbiguities.Name = "lvAmbiguities";
            this.lvAmbiguities.Size = new System.Drawing.Size(365, 222);
            this.lvAmbiguities.TabIndex = 3;
            this.lvAmbiguities.UseCompatibleStateImageBehavior = false;
            this.lvAmbiguities.View = System.Windows.Forms.View.Details;
            this.lvAmbiguities.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvAmbiguities_ColumnClick);
            this.lvAmbiguities.SelectedIndexChanged += new System.EventHandler(this.lvAmbiguities_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Freq";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Annotations";
            // 
            // FormAmbiguities
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(365, 308);
            this.Controls.Add(this.lvAmbiguities);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(381, 171);
            this.Name = "FormAmbiguities";
            this.Text = "Ambiguities";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAmbiguities_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Compares the text of CurrentColumn case-sensitively, using the language's CultureInfo.
        /// </summary>
        public class TokenItemComparer : System.Collections.IComparer
        {
            public int CurrentColumn = 0;

            private Language Language;

            public TokenItemComparer(Language lan) {
                Language = lan;
                CurrentColumn = 1;
            }

            public int Compare(object x, object y)
            {
                return String.Compare(((ListViewItem)x).SubItems[CurrentColumn].Text,
                        ((ListViewItem)y).SubItems[CurrentColumn].Text, false, Language.CultureInfo);
            }
        }

        /// <summary>
        /// Compares the column texts after reversing them, so rows are ordered by how their
        /// annotations end. Trace: "ab" and "ba" become "ba" and "ab", so "ba" sorts first.
        /// </summary>
        public class TokenItemInvComparer : System.Collections.IComparer
        {
            public int CurrentColumn = 0;

            private Language Language;
            /// <summary>
            /// These two buffers are reused on every call. Setting Length to 0 empties them before
            /// each reversal.
            /// </summary>
            private StringBuilder tmp1, tmp2;
            public TokenItemInvComparer(Language lan) {
                Language = lan;
                CurrentColumn = 1;
                tmp1= new StringBuilder();
                tmp2 = new StringBuilder();
            }
            public int Compare(object x, object y)
            {
                string x1 = ((ListViewItem)x).SubItems[CurrentColumn].Text;
                string y1 = ((ListViewItem)y).SubItems[CurrentColumn].Text;
                tmp1.Length = 0;
                tmp2.Length = 0;
                for (int s = x1.Length - 1; s >= 0; s--)
                    tmp1.Append(x1[s]);
                for (int s = y1.Length - 1; s >= 0; s--)
                    tmp2.Append(y1[s]);
                return String.Compare(tmp1.ToString(), tmp2.ToString(), false, Language.CultureInfo);
            }
        }
    }
}
