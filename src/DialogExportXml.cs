/*
 * Lets the user choose which annotations to export as XML tags, then writes one text, or every
 * text of a corpus, to ".xml.txt" files. Each constructor ties the dialog to either a text window
 * or a corpus window. The Export button parses the chosen tags, works out output paths from
 * project mode, and calls ExportXmlAnnotations once per text. Closing only hides the dialog unless
 * its owning window is itself being closed, so the same instance can be shown again.
 */
using System.Collections;
using System.Windows.Forms;
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;

namespace Nooj
{
    public class DialogExportXml : System.Windows.Forms.Form
    {
        public ComboBox cbXmlAnnotations;
        Button bOk;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        FormMain formMain;
        FormText formText;
        RadioButton rbAllSyntax;
        RadioButton rbList;
        CheckBox cbOnly;
        RichTextBox richTextBox1;
        /// <summary>
        /// After construction exactly one of formText and formCorpus is non-null; bOk_Click checks
        /// formCorpus first.
        /// </summary>
        FormCorpus formCorpus;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogExportXml));
            this.cbXmlAnnotations = new System.Windows.Forms.ComboBox();
            this.bOk = new System.Windows.Forms.Button();
            this.rbAllSyntax = new System.Windows.Forms.RadioButton();
            this.rbList = new System.Windows.Forms.RadioButton();
            this.cbOnly = new System.Windows.Forms.CheckBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // cbXmlAnnotations
            // 
            this.cbXmlAnnotations.Enabled = false;
            this.cbXmlAnnotations.Items.AddRange(new object[] {
            "<header> <title> <p>",
            "<N>",
            "<SENTENCE> <NP>",
            "<TIMEX> <ENAMEX>",
            "",
            "<TRANS+FR>"});
            this.cbXmlAnnotations.Location = new System.Drawing.Point(41, 224);
            this.cbXmlAnnotations.Name = "cbXmlAnnotations";
            this.cbXmlAnnotations.Size = new System.Drawing.Size(440, 33);
            this.cbXmlAnnotations.TabIndex = 18;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(379, 274);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(102, 51);
            this.bOk.TabIndex = 19;
            this.bOk.Text = "Export";
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // rbAllSyntax
            // 
            this.rbAllSyntax.Checked = true;
            this.rbAllSyntax.Location = new System.Drawing.Point(12, 164);
            this.rbAllSyntax.Name = "rbAllSyntax";
            this.rbAllSyntax.Size = new System.Drawing.Size(248, 24);
            this.rbAllSyntax.TabIndex = 20;
            this.rbAllSyntax.TabStop = true;
            this.rbAllSyntax.Text = "Tag all syntactic annotations";
            this.rbAllSyntax.CheckedChanged += new System.EventHandler(this.rbAllSyntax_CheckedChanged);
            // 
            // rbList
            // 
            this.rbList.Location = new System.Drawing.Point(12, 194);
            this.rbList.Name = "rbList";
            this.rbList.Size = new System.Drawing.Size(445, 24);
            this.rbList.TabIndex = 21;
            this.rbList.Text = "Tag only following annotations (click down arrow for examples)";
            this.rbList.CheckedChanged += new System.EventHandler(this.rbAllSyntax_CheckedChanged);
            // 
            // cbOnly
            // 
            this.cbOnly.Location = new System.Drawing.Point(12, 263);
            this.cbOnly.Name = "cbOnly";
            this.cbOnly.Size = new System.Drawing.Size(361, 62);
            this.cbOnly.TabIndex = 22;
            this.cbOnly.Text = "Export Annotated Text Only (ignore non-annotated text)";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(8, 8);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(473, 150);
            this.richTextBox1.TabIndex = 23;
            this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
            // 
            // DialogExportXml
            // 
            this.ClientSize = new System.Drawing.Size(493, 335);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.cbOnly);
            this.Controls.Add(this.rbList);
            this.Controls.Add(this.rbAllSyntax);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.cbXmlAnnotations);
            this.MinimumSize = new System.Drawing.Size(489, 266);
            this.Name = "DialogExportXml";
            this.Text = "Export annotations as XML tags";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DialogExportXml_Closing);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public DialogExportXml(FormText ft, FormMain fm)
            : base()
        {
            InitializeComponent();
            formMain = fm;
            formText = ft;
            formCorpus = null;
            //--------------------------------
            this.Text = "Export " + Path.GetFileNameWithoutExtension(formText.FullName);
            // Clone gives the combo box its own Font instance instead of the object held in
            // preferences.
            this.cbXmlAnnotations.Font = (Font) formMain.preferences.DFont.Clone();
        }

        public DialogExportXml(FormCorpus fc, FormMain fm)
            : base()
        {
            InitializeComponent();
            formMain = fm;
            formText = null;
            formCorpus = fc;
            //--------------------------------
            this.Text = "Export " + Path.GetFileNameWithoutExtension(formCorpus.FullName);
            this.cbXmlAnnotations.Font = (Font)formMain.preferences.DFont.Clone();
        }

        public void ExportXmlAnnotations(string xmlFileName, Ntext text, ArrayList annotations, string[] xmlannotations, bool forSingleText, bool filterout, Language Lan)
        {
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(xmlFileName);
            }
            catch (Exception e)
            {
                if (sw != null)
                {
                    sw.Close();
                }
                MessageBox.Show(e.Message, "NooJ: cannot create file " + xmlFileName);
                return;
            }
            if (sw == null)
            {
                MessageBox.Show("NooJ: cannot create file " + xmlFileName);
                return;
            }
            int index_in_buffer = 0; int i;
            // Text units are numbered from 1 to nbOfTextUnits inclusive, and tuAddresses and
            // tuLengths give each unit's offset and length in buffer. For example, if unit 1
            // starts at 10 with length 5, characters 0 to 9 are copied raw, characters 10 to 14 go
            // to BuildXmlTaggedText, and index_in_buffer becomes 15.
            for (i = 1; i <= text.nbOfTextUnits; i++)
            {
                // The gap before a unit is copied only when it is non-empty and filterout is off.
                if (index_in_buffer < text.mft.tuAddresses[i] && !filterout)
                {
                    sw.Write(text.buffer.Substring(index_in_buffer, text.mft.tuAddresses[i] - index_in_buffer));
                }
                string st = text.buffer.Substring(text.mft.tuAddresses[i], text.mft.tuLengths[i]);
                index_in_buffer = text.mft.tuAddresses[i] + text.mft.tuLengths[i];
                text.BuildXmlTaggedText(st, 0, filterout, sw, i, annotations, xmlannotations, Lan, false);
            }
            // Copies whatever follows the last text unit, unless only annotated text is wanted.
            if (!filterout)
            {
                sw.Write(text.buffer.Substring(index_in_buffer));
            }
            sw.Close();
            // Corpus exports pass false so that bOk_Click shows one summary message instead of one
            // message per file.
            if (forSingleText)
            {
                MessageBox.Show("Success: text has been exported into file " + xmlFileName, "NooJ");
            }
        }

        private void bOk_Click(object sender, System.EventArgs e)
        {
            // Get user input --------------------------------------
            string[] xmlannotations;
            // In this mode the single tag "<SYNTAX>" stands for all syntactic annotations.
            if (rbAllSyntax.Checked)
            {
                xmlannotations = new string[1];
                xmlannotations[0] = "<SYNTAX>";
            }
            else
            {
                ArrayList list = new ArrayList();
                // Collects each "<...>" span from the combo text, so "<SENTENCE> <NP>" yields
                // "<SENTENCE>" and "<NP>". Text outside brackets is ignored, and a '<' with no
                // closing '>' is dropped. Adding j moves i onto the '>', and the loop increment
                // then steps past it.
                for (int i = 0; i < cbXmlAnnotations.Text.Length; i++ )
                {
                    if (cbXmlAnnotations.Text[i] == '<')
                    {
                        int j = 0;
                        while (i + j < cbXmlAnnotations.Text.Length && cbXmlAnnotations.Text[i + j] != '>')
                        {
                            j++;
                        }
                        if (i + j < cbXmlAnnotations.Text.Length)
                        {
                            list.Add(cbXmlAnnotations.Text.Substring(i, j + 1));
                        }
                        i += j;
                    }
                }
                if (list.Count == 0)
                {
                    xmlannotations = null;
                }
                else
                {
                    xmlannotations = new string[list.Count];
                    list.CopyTo(xmlannotations);
                }
                if (xmlannotations == null || xmlannotations.Length == 0)
                {
                    MessageBox.Show("You need to enter annotations as XML tags, e.g. <DATE> or <NP>", "NooJ: no tag to export");
                    return;
                }
                // A bare "<TRANS>" is rejected because it needs a field, as in "<TRANS+FR>".
                for (int i = 0; i < xmlannotations.Length; i++ )
                {
                    if (xmlannotations[i] == "<TRANS>")
                    {
                        MessageBox.Show("Special annotation <TRANS> requires a text field, e.g. <TRANS+FR> or <TRANS+PREDICATE>", "NooJ: no text field to use for translation");
                        return;
                    }
                }
            }
            if (formCorpus != null)
            {
                Language Lan = formCorpus.Corpus.Lan;
                //----------------
                string xmlDirName = formCorpus.FullName + "_dir";
                string folder;
                // In project mode output goes to the directory part of projectDir, otherwise next
                // to the corpus file. Either way each text produces its base name plus ".xml.txt".
                if (formMain.projectMode)
                {
                    folder = Path.GetDirectoryName(formMain.projectDir);
                }
                else
                {
                    folder = Path.GetDirectoryName(formCorpus.FullName);
                }
                foreach (string file in formCorpus.Corpus.ListOfFileTexts)
                {
                    Ntext text = Ntext.LoadForCorpus(Path.Combine(xmlDirName, file), formCorpus.Corpus.Lan);
                    // A text that fails to load is skipped without any message.
                    if (text != null)
                    {
                        string xmlFileName = Path.Combine(folder, Path.GetFileNameWithoutExtension(file) + ".xml.txt");
                        //-------------------------------
                        ExportXmlAnnotations(xmlFileName, text, formCorpus.Corpus.annotations, xmlannotations, false, cbOnly.Checked, Lan);
                    }
                }
                // This message is shown even when some texts were skipped.
                MessageBox.Show("Success: all annotated corpus files have been exported into folder " + folder, "NooJ");
            }
            else if (formText != null)
            {
                string xmlFileName = null;
                if (formMain.projectMode)
                {
                    xmlFileName = Path.Combine(Path.GetDirectoryName(formMain.projectDir), Path.GetFileNameWithoutExtension(formText.FullName) + ".xml.txt");
                }
                else
                {
                    // Outside project mode the original extension is kept, so "a.not" becomes
                    // "a.not.xml.txt". In project mode the extension is stripped first.
                    xmlFileName = formText.FullName + ".xml.txt";
                }
                ExportXmlAnnotations(xmlFileName, formText.MyText, formText.MyText.annotations, xmlannotations, true, cbOnly.Checked, formText.MyText.Lan);
            }
            // Hides the dialog rather than closing it so it can be reused; validation failures
            // above return early and leave it open.
            this.Hide();
        }

        private void DialogExportXml_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When the owning window is closing, the close is allowed to proceed so the dialog is
            // really closed along with it.
            if (formText != null && formText.BeingClosed)
            {
                e.Cancel = false;
                return;
            }
            if (formCorpus != null && formCorpus.BeingClosed)
            {
                e.Cancel = false;
                return;
            }
            //-----------------------------------------------------
            // When user asks "X" window, hide it --------------
            e.Cancel = true;
            this.Hide();
        }

        private void rbAllSyntax_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both radio buttons share this handler, so the tag list is editable only while "Tag
            // only following annotations" is selected.
            cbXmlAnnotations.Enabled = !rbAllSyntax.Checked;
        }
    }
}
