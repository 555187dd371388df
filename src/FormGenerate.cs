/*
 * Generates the sequences recognised by a grammar's Main graph, writes them to a dictionary file
 * beside the grammar, and then reports the result and opens it in a dictionary window. The button
 * passes this form to formMain.LaunchGenerate. Generate and ReactivateOps share dicname, fstname,
 * lan and originalTime, so ReactivateOps always reports on the most recent Generate run. When
 * exploration is on, the grammar's compiled .sft file is reused or rebuilt; otherwise the grammar
 * is compiled in memory. Closing the window only hides it, unless the grammar form that owns it is
 * closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Nooj
{
    public class FormGenerate : System.Windows.Forms.Form
    {
        public FormMain formMain;
        public FormGrammar formGrammar;
        public string CurrentGraph;
        public Engine engine;
        private System.ComponentModel.IContainer components;
        System.Windows.Forms.Label lTime;
        System.Windows.Forms.TextBox tbTime;
        System.Windows.Forms.Button bGenerate;
        System.Windows.Forms.CheckBox cbExplore;
        System.Windows.Forms.NotifyIcon notifyIcon1;
        System.Windows.Forms.CheckBox cbStop;
        System.Windows.Forms.Label lfullname;
        System.Windows.Forms.CheckBox cbSymbols;
        /// <summary>
        /// dicname is the output .dic path, or null when the last run produced nothing to report.
        /// fstname is the .sft path, or "" when exploration was off.
        /// </summary>
        string dicname, fstname;
        Language lan;

        public FormGenerate(FormMain fm, FormGrammar fg)
            : base()
        {
            InitializeComponent();
            this.MdiParent = fm;
            this.formMain = fm;
            this.formGrammar = fg;
            lfullname.Text = fg.FullName;
            engine = new Engine(fg.Lan);
        }
        /// <summary>
        /// Set at the start of Generate; ReactivateOps measures the elapsed run time from it.
        /// </summary>
        DateTime originalTime;

        /// <summary>
        /// Disables the button so a second run cannot start while one is in progress.
        /// </summary>
        public void DeactivateOps()
        {
            bGenerate.Enabled = false;
        }
        public void ReactivateOps()
        {
            // Generate clears dicname when it stops on an error it has already reported.
            if (dicname == null) { bGenerate.Enabled = true; return; }
            // Ticks count 100 ns units, so dividing by 10,000,000 gives whole seconds, truncated:
            // 25,000,000 ticks gives 2 s.
            long seconds = (DateTime.Now.Ticks - originalTime.Ticks) / 10000000;
            MessageBox.Show("Sequences generated (in " + seconds + "s.) stored in file:" + dicname, "Success");
            bGenerate.Enabled = true;
            long len = new FileInfo(dicname).Length;
            // Files of 10,000,000 bytes or more are not opened in a window. The size is reported
            // in whole megabytes: 23,500,000 bytes shows as 23.
            if (len < 10000000)
            {
                FormDictionary f = new FormDictionary(formMain, lan.IsoName);
                f.LoadFromFile(dicname);
                f.Label.Text = LabDico.Count(f.rtbText) + " entries.";
                // In the demo version, the .sft file read or written during exploration is deleted
                // once the result is loaded.
                if (formMain.DemoVersion)
                    if (fstname != "")
                        if (File.Exists(fstname))
                            File.Delete(fstname);
                f.Show();
            }
            else MessageBox.Show("Resulting File is too large to be loaded in RAM (" + (len / 1000000) + " Mbytes).", "Success");

        }
        private void bGenerate_Click(object sender, System.EventArgs e)
        {
            formMain.LaunchGenerate(this);
        }
        public void Generate()
        {
            // DateTime.MaxValue means no time limit unless cbStop is checked.
            DateTime deadline = DateTime.MaxValue;
            originalTime = DateTime.Now;
            dicname = null;

            if (cbStop.Checked)
            {
                try
                {
                    // A non-numeric or overflowing value stops before generating, so that the
                    // limit is not silently dropped.
                    int seconds = int.Parse(tbTime.Text);
                    deadline = DateTime.Now;
                    deadline = deadline.AddSeconds(seconds);
                }
                catch
                {
                    MessageBox.Show("Invalid time limit: " + tbTime.Text, "NooJ");
                    return;
                }
            }
            // The checkboxes reach GenerateParaphrases as 1 (on) or -1 (off).
            int exploregraphs = -1;
            if (cbExplore.Checked)
                exploregraphs = 1;
            int symbols = -1;
            if (cbSymbols.Checked)
                symbols = 1;
            Grammar grammar = formGrammar.Grammar;
            if (grammar == null)
            {
                MessageBox.Show("Cannot load grammar = gname", "NooJ: problem with grammar");
                return;
            }
            Gram minigraph = null;
            fstname = "";
            if (cbExplore.Checked)
            {
                Grammar agrammar = null;
                // For a grammar dir/name.ext, the compiled file is dir/name.sft. It is reused when
                // its UTC write time is the same as or later than the grammar's. Otherwise the
                // grammar is optimised and saved over it.
                fstname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(formGrammar.FullName), System.IO.Path.GetFileNameWithoutExtension(formGrammar.FullName) + ".sft");
                if (File.Exists(fstname))
                {
                    DateTime dtfst = File.GetLastWriteTimeUtc(fstname);
                    DateTime dtgram = File.GetLastWriteTimeUtc(formGrammar.FullName);
                    if (DateTime.Compare(dtfst, dtgram) >= 0)
                    {
                        string message;
                        agrammar = Grammar.LoadFSTGrammar(fstname, engine, grammar.GramType, false, grammar.ILanguage, out message);
                        // Each early return in this method leaves dicname null, so ReactivateOps
                        // only re-enables the button.
                        if (message != null) { MessageBox.Show("Cannot load optimized grammar " + fstname + ": " + message); return; }
                        grammar = agrammar;
                    }
                    else
                    {
                        grammar.OptimizeGrammar();
                        string message;
                        grammar.SaveFSTGrammar(fstname, true, out message);
                        if (message != null) { MessageBox.Show("Cannot save optimized grammar " + fstname + ": " + message); return; }
                    }
                }
                else
                {
                    grammar.OptimizeGrammar();
                    string message;
                    grammar.SaveFSTGrammar(fstname, true, out message);
                    if (message != null) { MessageBox.Show("Cannot save optimized grammar " + fstname + ": " + message); return; }
                }
                minigraph = (Gram)grammar.Grams["Main"];
            }
            else
            {
                // Without exploration, the grammar is compiled in place; a non-null string is the
                // error to show.
                string errorMessage = grammar.CompileAndComputeFirst(engine, false);
                if (errorMessage != null)
                {
                    MessageBox.Show(errorMessage, "Cannot compile grammar.");
                    return;
                }
                minigraph = (Gram)grammar.Grams["Main"];
            }
            // Both branches converge here, so this one check covers a Main graph missing after
            // either loading or compiling.
            if (minigraph == null)
            {
                MessageBox.Show("Cannot find the Main graph");
                return;
            }

            lan = new Language(grammar.ILanguage);
            minigraph.missingsome = false;
            int nlines = 0;
            // dicname is assigned only after every check has passed. The output for dir/name.ext
            // is dir/name_gen.dic, overwritten if it exists.
            dicname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(formGrammar.FullName), System.IO.Path.GetFileNameWithoutExtension(formGrammar.FullName) + "_gen.dic");
            StreamWriter sw = new StreamWriter(dicname);
            // The language header comes first, followed by three '#' comment lines, before any
            // generated entries.
            sw.Write(FormDictionary.BuildHeader(formGrammar.Lan.IsoName));
            sw.Write("#\n");
            sw.Write("# Dictionary generated automatically\n");
            sw.Write("#\n");
            try
            {
                // Sequences are written straight to sw as they are produced; the deadline bounds
                // how long generation runs.
                minigraph.GenerateParaphrases(formMain, exploregraphs, symbols, grammar.Grams, deadline, grammar.GramType, lan, false, sw, ref nlines);
                sw.Close();
            }
            catch (Exception ee)
            {
                // On failure the writer is still closed, and dicname is cleared so the partial
                // file is neither reported nor loaded.
                sw.Close();
                dicname = null;
                MessageBox.Show("Cannot generate language: " + ee.Message, "System Error");
                return;
            }
        }
        private void FormGenerate_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Closing is cancelled and the window hidden, so it keeps its settings for reuse; it
            // closes only when its grammar form is being closed.
            if (formGrammar != null) if (formGrammar.BeingClosed == true) { e.Cancel = false; return; }
            e.Cancel = true;
            this.Hide();
        }

        private void tbText_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Enter starts generation just as the button does.
            if (e.KeyChar == '\r') bGenerate_Click(sender, e);
        }

        private void cbStop_CheckedChanged(object sender, System.EventArgs e)
        {
            // The seconds box and its label are editable only while the time limit is checked.
            lTime.Enabled = cbStop.Checked;
            tbTime.Enabled = cbStop.Checked;
        }

        private void FormGenerate_FormClosing_1(object sender, FormClosingEventArgs e)
        {
            if (formGrammar != null) if (formGrammar.BeingClosed == true) { e.Cancel = false; return; }
            e.Cancel = true;
            this.Hide();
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
        /// Layout defaults: exploration and symbols start checked, and the time limit starts off
        /// with 5 seconds preset.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bGenerate = new System.Windows.Forms.Button();
            this.lTime = new System.Windows.Forms.Label();
            this.tbTime = new System.Windows.Forms.TextBox();
            this.cbExplore = new System.Windows.Forms.CheckBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.cbStop = new System.Windows.Forms.CheckBox();
            this.lfullname = new System.Windows.Forms.Label();
            this.cbSymbols = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // bGenerate
            // 
            this.bGenerate.Location = new System.Drawing.Point(136, 136);
            this.bGenerate.Margin = new System.Windows.Forms.Padding(4);
            this.bGenerate.Name = "bGenerate";
            this.bGenerate.Size = new System.Drawing.Size(251, 48);
            this.bGenerate.TabIndex = 8;
            this.bGenerate.Text = "Generate Language";
            this.bGenerate.UseVisualStyleBackColor = true;
            this.bGenerate.Click += new System.EventHandler(this.bGenerate_Click);
            // 
            // lTime
            // 
            this.lTime.AutoSize = true;
            this.lTime.Enabled = false;
            this.lTime.Location = new System.Drawing.Point(191, 109);
            this.lTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lTime.Name = "lTime";
            this.lTime.Size = new System.Drawing.Size(61, 17);
            this.lTime.TabIndex = 3;
            this.lTime.Text = "seconds";
            // 
            // tbTime
            // 
            this.tbTime.Enabled = false;
            this.tbTime.Location = new System.Drawing.Point(117, 106);
            this.tbTime.Margin = new System.Windows.Forms.Padding(4);
            this.tbTime.Name = "tbTime";
            this.tbTime.Size = new System.Drawing.Size(53, 22);
            this.tbTime.TabIndex = 2;
            this.tbTime.Text = "5";
            this.tbTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // cbExplore
            // 
            this.cbExplore.AutoSize = true;
            this.cbExplore.Checked = true;
            this.cbExplore.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbExplore.Location = new System.Drawing.Point(13, 49);
            this.cbExplore.Margin = new System.Windows.Forms.Padding(4);
            this.cbExplore.Name = "cbExplore";
            this.cbExplore.Size = new System.Drawing.Size(200, 21);
            this.cbExplore.TabIndex = 9;
            this.cbExplore.Text = "Explore Embedded Graphs";
            this.cbExplore.UseVisualStyleBackColor = true;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            // 
            // cbStop
            // 
            this.cbStop.AutoSize = true;
            this.cbStop.Location = new System.Drawing.Point(13, 107);
            this.cbStop.Margin = new System.Windows.Forms.Padding(4);
            this.cbStop.Name = "cbStop";
            this.cbStop.Size = new System.Drawing.Size(96, 21);
            this.cbStop.TabIndex = 10;
            this.cbStop.Text = "Stop after:";
            this.cbStop.UseVisualStyleBackColor = true;
            this.cbStop.CheckedChanged += new System.EventHandler(this.cbStop_CheckedChanged);
            // 
            // lfullname
            // 
            this.lfullname.AutoSize = true;
            this.lfullname.Location = new System.Drawing.Point(10, 18);
            this.lfullname.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lfullname.Name = "lfullname";
            this.lfullname.Size = new System.Drawing.Size(0, 17);
            this.lfullname.TabIndex = 11;
            // 
            // cbSymbols
            // 
            this.cbSymbols.AutoSize = true;
            this.cbSymbols.Checked = true;
            this.cbSymbols.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSymbols.Location = new System.Drawing.Point(13, 78);
            this.cbSymbols.Margin = new System.Windows.Forms.Padding(4);
            this.cbSymbols.Name = "cbSymbols";
            this.cbSymbols.Size = new System.Drawing.Size(239, 21);
            this.cbSymbols.TabIndex = 12;
            this.cbSymbols.Text = "Produce sequences with symbols";
            this.cbSymbols.UseVisualStyleBackColor = true;
            // 
            // FormGenerate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 197);
            this.Controls.Add(this.cbSymbols);
            this.Controls.Add(this.lfullname);
            this.Controls.Add(this.cbStop);
            this.Controls.Add(this.bGenerate);
            this.Controls.Add(this.cbExplore);
            this.Controls.Add(this.tbTime);
            this.Controls.Add(this.lTime);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximumSize = new System.Drawing.Size(682, 244);
            this.MinimumSize = new System.Drawing.Size(415, 244);
            this.Name = "FormGenerate";
            this.Text = "Generation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormGenerate_FormClosing_1);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
