/*
 * Holds the query matches over one text or one corpus and shows them as a concordance window.
 * AddData appends each match to TheItems as a group of four slots (query, list row, checked flag,
 * representative annotation) without showing it. RefreshConcordance later rebuilds the visible
 * rows from the checked groups, calling Compute to cut the left context, the match column and the
 * right context out of the source buffer. The filter commands remove visible rows and then
 * re-derive every checked flag by matching each remaining row's Tag reference back to its group,
 * so the exports, extractions and coloring that read TheItems follow what is on screen. When
 * formCorpus is non-null, a row's file is found through the corpus "_dir" folder and the row's
 * first column; otherwise formText supplies the single buffer.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace Nooj {
	/// <summary>
	/// MDI child of FormMain. Which constructor runs decides whether an instance serves a single
	/// text (formCorpus stays null) or a corpus.
	/// </summary>
	public class FormConcordance : System.Windows.Forms.Form {
		private System.Windows.Forms.Panel panel1;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.TextBox tbAfter;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbBefore;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Label lNbEntries;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem mExportConcordance;
		private System.Windows.Forms.MenuItem mExtract;
		private System.Windows.Forms.MenuItem mReport;
		private System.Windows.Forms.MenuItem mAnnotate;
		private System.Windows.Forms.SaveFileDialog saveFileDialogExtract;
		private System.Windows.Forms.MenuItem mFilter;
		private System.Windows.Forms.MenuItem mSelectAll;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.Label lQueryName;
		/// <summary>
		/// "Matches" box: when ticked, Compute puts the matched text into the match column.
		/// </summary>
		private System.Windows.Forms.CheckBox cbShowInput;
		/// <summary>
		/// "Outputs" box: when ticked, Compute appends the part of a result that follows '\0',
		/// which holds the representative annotation.
		/// </summary>
		private System.Windows.Forms.CheckBox cbShowOutput;
		private System.Windows.Forms.MenuItem mColorText;
		private System.Windows.Forms.MenuItem mFilterOut;
		private System.Windows.Forms.MenuItem mUnselectAll;
		private System.Windows.Forms.MenuItem mNExtract;
		/// <summary>
		/// Word-form scale: context widths count runs of letters, as judged by Language.IsLetter,
		/// rather than characters.
		/// </summary>
		private System.Windows.Forms.RadioButton rbTokens;
		/// <summary>
		/// Character scale. Every switch between the two radio buttons rescales the widths by 10 in
		/// rbCharacters_CheckedChanged.
		/// </summary>
		private System.Windows.Forms.RadioButton rbCharacters;
		private System.Windows.Forms.Button bReset;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private MenuItem mSyntacticTree;
		/// <summary>
		/// RefreshConcordance rebuilds these rows from TheItems. Each row's Tag is the same
		/// ArrayList object as the Tag of its stored group, and several methods find a row's group
		/// by comparing these references.
		/// </summary>
		public System.Windows.Forms.ListView lvConcordance;

		/// <summary>
		/// In corpus mode this is the corpus's own text form, which may be null. Methods that need
		/// a corpus buffer load the file themselves.
		/// </summary>
		public FormText formText;
		/// <summary>
		/// Non-null only when the form was built from a corpus. Almost every method branches on it
		/// to choose corpus or single-text behaviour.
		/// </summary>
		public FormCorpus formCorpus;
        private FormMain formMain;
		/// <summary>
		/// Created on demand by mSyntacticTree_Click. It is closed and set to null whenever the
		/// visible rows are rebuilt or filtered, because it addresses rows by their index.
		/// </summary>
		private FormSyntacticTree formSyntacticTree;

		/// <summary>
		/// Flat list with four slots per match: query string, ListViewItem, bool checked,
		/// representative annotation. Count/4 is the number of matches. Every loop over it steps by
		/// 4, relying on the order of the Add calls in AddData.
		/// </summary>
		public ArrayList TheItems;
		/// <summary>
		/// Language of the text or corpus. It selects the export encoding and is given to the
		/// column sorters.
		/// </summary>
		private Language Lan;
		/// <summary>
		/// When true, the columns are Text, After, Seq., Before. Subitem 1 then holds the right
		/// context and subitem 3 the left context.
		/// </summary>
		private bool NoojRightToLeft;
		private MenuItem miHideHapaxes;
		private MenuItem mGenerateParaphrases;
		private SaveFileDialog saveFileDialogConcordance;
		private SaveFileDialog saveFileDialogIndex;
		private MenuItem miExportConcordanceHtml;
		private SaveFileDialog saveFileDialogConcordanceHtml;

        /// <summary>
        /// Column sorters. A click on the "Before" column uses the inverse comparer; every other
        /// column uses the plain one.
        /// </summary>
        private FormAmbiguities.TokenItemComparer TheColumnAlphaSorter;
        private FormAmbiguities.TokenItemInvComparer TheColumnAlphaInvSorter;

		/// <summary>
		/// Disposes the designer container when called from Dispose(); the base class then releases
		/// the form itself.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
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
		private void InitializeComponent() {
            this.panel1 = new System.Windows.Forms.Panel();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.mSelectAll = new System.Windows.Forms.MenuItem();
            this.mUnselectAll = new System.Windows.Forms.MenuItem();
            this.mFilterOut = new System.Windows.Forms.MenuItem();
            this.mFilter = new System.Windows.Forms.MenuItem();
            this.miHideHapaxes = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.mColorText = new System.Windows.Forms.MenuItem();
            this.mAnnotate = new System.Windows.Forms.MenuItem();
            this.mSyntacticTree = new System.Windows.Forms.MenuItem();
            this.mGenerateParaphrases = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mExportConcordance = new System.Windows.Forms.MenuItem();
            this.miExportConcordanceHtml = new System.Windows.Forms.MenuItem();
            this.mNExtract = new System.Windows.Forms.MenuItem();
            this.mExtract = new System.Windows.Forms.MenuItem();
            this.mReport = new System.Windows.Forms.MenuItem();
            this.panel4 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.bReset = new System.Windows.Forms.Button();
            this.rbTokens = new System.Windows.Forms.RadioButton();
            this.rbCharacters = new System.Windows.Forms.RadioButton();
            this.cbShowOutput = new System.Windows.Forms.CheckBox();
            this.cbShowInput = new System.Windows.Forms.CheckBox();
            this.tbAfter = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbBefore = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.lQueryName = new System.Windows.Forms.Label();
            this.lNbEntries = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lvConcordance = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.saveFileDialogExtract = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialogConcordance = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialogIndex = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialogConcordanceHtml = new System.Windows.Forms.SaveFileDialog();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.ContextMenu = this.contextMenu1;
            this.panel1.Controls.Add(this.panel4);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(673, 55);
            this.panel1.TabIndex = 0;
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mSelectAll,
            this.mUnselectAll,
            this.mFilterOut,
            this.mFilter,
            this.miHideHapaxes,
            this.menuItem5,
            this.mColorText,
            this.mAnnotate,
            this.mSyntacticTree,
            this.mGenerateParaphrases,
            this.menuItem1,
            this.mExportConcordance,
            this.miExportConcordanceHtml,
            this.mNExtract,
            this.mExtract,
            this.mReport});
            // 
            // mSelectAll
            // 
            this.mSelectAll.Index = 0;
            this.mSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.mSelectAll.Text = "Select all";
            this.mSelectAll.Click += new System.EventHandler(this.mSelectAll_Click);
            // 
            // mUnselectAll
            // 
            this.mUnselectAll.Index = 1;
            this.mUnselectAll.Text = "Unselect all";
            this.mUnselectAll.Click += new System.EventHandler(this.mUnselectAll_Click);
            // 
            // mFilterOut
            // 
            this.mFilterOut.Index = 2;
            this.mFilterOut.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.mFilterOut.Text = "Filter out selected lines";
            this.mFilterOut.Click += new System.EventHandler(this.mFilterOut_Click);
            // 
            // mFilter
            // 
            this.mFilter.Index = 3;
            this.mFilter.Text = "Filter out unselected lines";
            this.mFilter.Click += new System.EventHandler(this.mFilterOutUnselected_Click);
            // 
            // miHideHapaxes
            // 
            this.miHideHapaxes.Index = 4;
            this.miHideHapaxes.Text = "Repeted segments only / Hide hapaxes";
            this.miHideHapaxes.Click += new System.EventHandler(this.miHideHapaxes_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 5;
            this.menuItem5.Text = "-";
            // 
            // mColorText
            // 
            this.mColorText.Index = 6;
            this.mColorText.Text = "Color matching sequences in text";
            this.mColorText.Click += new System.EventHandler(this.mColorText_Click);
            // 
            // mAnnotate
            // 
            this.mAnnotate.Index = 7;
            this.mAnnotate.Text = "Annotate Text (add/remove annotations)";
            this.mAnnotate.Click += new System.EventHandler(this.mAnnotate_Click);
            // 
            // mSyntacticTree
            // 
            this.mSyntacticTree.Index = 8;
            this.mSyntacticTree.Text = "Display Syntactic Analysis";
            this.mSyntacticTree.Click += new System.EventHandler(this.mSyntacticTree_Click);
            // 
            // mGenerateParaphrases
            // 
            this.mGenerateParaphrases.Index = 9;
            this.mGenerateParaphrases.Text = "Generate Paraphrases";
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 10;
            this.menuItem1.Text = "-";
            // 
            // mExportConcordance
            // 
            this.mExportConcordance.Index = 11;
            this.mExportConcordance.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.mExportConcordance.Text = "Export Concordance As Text File";
            this.mExportConcordance.Click += new System.EventHandler(this.mExportConcordance_Click);
            // 
            // miExportConcordanceHtml
            // 
            this.miExportConcordanceHtml.Index = 12;
            this.miExportConcordanceHtml.Text = "Export Concordance As Web Site";
            this.miExportConcordanceHtml.Click += new System.EventHandler(this.miExportConcordanceWeb_Click);
            // 
            // mNExtract
            // 
            this.mNExtract.Index = 13;
            this.mNExtract.Text = "Extract Non Matching Text Units";
            this.mNExtract.Click += new System.EventHandler(this.mNExtract_Click);
            // 
            // mExtract
            // 
            this.mExtract.Index = 14;
            this.mExtract.Text = "Extract Matching Text Units";
            this.mExtract.Click += new System.EventHandler(this.mExtract_Click);
            // 
            // mReport
            // 
            this.mReport.Index = 15;
            this.mReport.Text = "Statistical Analyses";
            this.mReport.Click += new System.EventHandler(this.mReport_Click);
            // 
            // panel4
            // 
            this.panel4.ContextMenu = this.contextMenu1;
            this.panel4.Controls.Add(this.label3);
            this.panel4.Controls.Add(this.bReset);
            this.panel4.Controls.Add(this.rbTokens);
            this.panel4.Controls.Add(this.rbCharacters);
            this.panel4.Controls.Add(this.cbShowOutput);
            this.panel4.Controls.Add(this.cbShowInput);
            this.panel4.Controls.Add(this.tbAfter);
            this.panel4.Controls.Add(this.label2);
            this.panel4.Controls.Add(this.tbBefore);
            this.panel4.Controls.Add(this.label1);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(673, 55);
            this.panel4.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(79, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(57, 16);
            this.label3.TabIndex = 15;
            this.label3.Text = "Display:";
            // 
            // bReset
            // 
            this.bReset.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bReset.Location = new System.Drawing.Point(8, 8);
            this.bReset.Name = "bReset";
            this.bReset.Size = new System.Drawing.Size(65, 24);
            this.bReset.TabIndex = 14;
            this.bReset.Text = "Reset";
            this.bReset.UseVisualStyleBackColor = true;
            this.bReset.Click += new System.EventHandler(this.bReset_Click);
            // 
            // rbTokens
            // 
            this.rbTokens.AutoSize = true;
            this.rbTokens.Checked = true;
            this.rbTokens.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbTokens.Location = new System.Drawing.Point(186, 28);
            this.rbTokens.Name = "rbTokens";
            this.rbTokens.Size = new System.Drawing.Size(91, 20);
            this.rbTokens.TabIndex = 13;
            this.rbTokens.TabStop = true;
            this.rbTokens.Text = "word forms";
            this.rbTokens.UseVisualStyleBackColor = true;
            // 
            // rbCharacters
            // 
            this.rbCharacters.AutoSize = true;
            this.rbCharacters.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbCharacters.Location = new System.Drawing.Point(186, 10);
            this.rbCharacters.Name = "rbCharacters";
            this.rbCharacters.Size = new System.Drawing.Size(89, 20);
            this.rbCharacters.TabIndex = 12;
            this.rbCharacters.Text = "characters";
            this.rbCharacters.UseVisualStyleBackColor = true;
            this.rbCharacters.CheckedChanged += new System.EventHandler(this.rbCharacters_CheckedChanged);
            // 
            // cbShowOutput
            // 
            this.cbShowOutput.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbShowOutput.Location = new System.Drawing.Point(588, 3);
            this.cbShowOutput.Name = "cbShowOutput";
            this.cbShowOutput.Size = new System.Drawing.Size(79, 37);
            this.cbShowOutput.TabIndex = 11;
            this.cbShowOutput.Text = "Outputs";
            this.cbShowOutput.CheckedChanged += new System.EventHandler(this.cbShowOutput_CheckedChanged);
            // 
            // cbShowInput
            // 
            this.cbShowInput.Checked = true;
            this.cbShowInput.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbShowInput.Location = new System.Drawing.Point(510, 3);
            this.cbShowInput.Name = "cbShowInput";
            this.cbShowInput.Size = new System.Drawing.Size(138, 37);
            this.cbShowInput.TabIndex = 10;
            this.cbShowInput.Text = "Matches";
            this.cbShowInput.CheckedChanged += new System.EventHandler(this.cbShowInput_CheckedChanged);
            // 
            // tbAfter
            // 
            this.tbAfter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbAfter.Location = new System.Drawing.Point(363, 9);
            this.tbAfter.Name = "tbAfter";
            this.tbAfter.Size = new System.Drawing.Size(46, 22);
            this.tbAfter.TabIndex = 8;
            this.tbAfter.Text = "5";
            this.tbAfter.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbAfter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbBefore_KeyPress);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(415, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 30);
            this.label2.TabIndex = 7;
            this.label2.Text = "after.  Display:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbBefore
            // 
            this.tbBefore.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbBefore.Location = new System.Drawing.Point(142, 9);
            this.tbBefore.Name = "tbBefore";
            this.tbBefore.Size = new System.Drawing.Size(38, 22);
            this.tbBefore.TabIndex = 6;
            this.tbBefore.Text = "5";
            this.tbBefore.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbBefore.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbBefore_KeyPress);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(281, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 34);
            this.label1.TabIndex = 5;
            this.label1.Text = "before, and";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.ContextMenu = this.contextMenu1;
            this.panel2.Controls.Add(this.panel6);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 358);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(673, 35);
            this.panel2.TabIndex = 14;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.lQueryName);
            this.panel6.Controls.Add(this.lNbEntries);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(673, 35);
            this.panel6.TabIndex = 10;
            // 
            // lQueryName
            // 
            this.lQueryName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lQueryName.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lQueryName.Location = new System.Drawing.Point(0, 0);
            this.lQueryName.Name = "lQueryName";
            this.lQueryName.Size = new System.Drawing.Size(337, 35);
            this.lQueryName.TabIndex = 15;
            this.lQueryName.Text = "Query";
            this.lQueryName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lNbEntries
            // 
            this.lNbEntries.ContextMenu = this.contextMenu1;
            this.lNbEntries.Dock = System.Windows.Forms.DockStyle.Right;
            this.lNbEntries.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lNbEntries.Location = new System.Drawing.Point(337, 0);
            this.lNbEntries.Name = "lNbEntries";
            this.lNbEntries.Size = new System.Drawing.Size(336, 35);
            this.lNbEntries.TabIndex = 14;
            this.lNbEntries.Text = "Stats";
            this.lNbEntries.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lvConcordance);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 55);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(673, 303);
            this.panel3.TabIndex = 15;
            // 
            // lvConcordance
            // 
            this.lvConcordance.AllowColumnReorder = true;
            this.lvConcordance.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvConcordance.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lvConcordance.ContextMenu = this.contextMenu1;
            this.lvConcordance.Cursor = System.Windows.Forms.Cursors.Cross;
            this.lvConcordance.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvConcordance.FullRowSelect = true;
            this.lvConcordance.HideSelection = false;
            this.lvConcordance.LabelWrap = false;
            this.lvConcordance.Location = new System.Drawing.Point(0, 0);
            this.lvConcordance.Name = "lvConcordance";
            this.lvConcordance.Size = new System.Drawing.Size(673, 304);
            this.lvConcordance.TabIndex = 1;
            this.lvConcordance.UseCompatibleStateImageBehavior = false;
            this.lvConcordance.View = System.Windows.Forms.View.Details;
            this.lvConcordance.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvConcordance_ColumnClick);
            this.lvConcordance.SelectedIndexChanged += new System.EventHandler(this.lvConcordance_SelectedIndexChanged);
            this.lvConcordance.DoubleClick += new System.EventHandler(this.lvConcordance_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Text";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Before";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Seq.";
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "After";
            // 
            // saveFileDialogExtract
            // 
            this.saveFileDialogExtract.DefaultExt = "txt";
            this.saveFileDialogExtract.Filter = "UTF-8 Text File (*.txt)|*.txt";
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "NooJ concordance (*.ncc)|*.ncc";
            this.openFileDialog.Title = "Open a concordance";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "NooJ concordance (*.ncc)|*.ncc";
            this.saveFileDialog.Title = "Save concordance";
            // 
            // saveFileDialogConcordance
            // 
            this.saveFileDialogConcordance.Filter = "Tab Separated Text|*.txt";
            // 
            // saveFileDialogIndex
            // 
            this.saveFileDialogIndex.Filter = "Text|*.txt";
            // 
            // saveFileDialogConcordanceHtml
            // 
            this.saveFileDialogConcordanceHtml.Filter = "Web Page|*.htm";
            // 
            // FormConcordance
            // 
            this.ClientSize = new System.Drawing.Size(673, 393);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(568, 240);
            this.Name = "FormConcordance";
            this.Text = "Concordance";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormConcordance_FormClosing);
            this.Enter += new System.EventHandler(this.FormConcordance_Enter);
            this.Leave += new System.EventHandler(this.FormConcordance_Leave);
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

		} // InitializeComponent
		#endregion

		/// <summary>
		/// Builds the concordance for a single text. TheItems starts empty, so no rows appear until
		/// AddData calls are followed by RefreshConcordance.
		/// </summary>
		public FormConcordance( FormText ft, FormMain fm ) {
			InitializeComponent();

            formMain = fm;
			MdiParent = fm;
			formText = ft;
			formCorpus = null;
			// The title keeps only the file-name part of the text form's title.
			Text = "Concordance for text: " + System.IO.Path.GetFileName(ft.Text);
			Lan = formText.MyText.Lan;
			formSyntacticTree = null;

			NoojRightToLeft = Lan.RightToLeft;
            // Font.Clone gives the list view its own copy of the preferred text font instead of
            // sharing the preference object.
            lvConcordance.Font = (Font)formMain.preferences.TFont.Clone();

			donotrefresh = false;

			// Chinese and Japanese force the character scale and disable the word-form button.
			// Checking rbCharacters fires rbCharacters_CheckedChanged, which multiplies before and
			// after by 10 (5 becomes 50). donotrefresh stops that handler from calling
			// RefreshConcordance while TheItems is still null, which would pop up the "Concordance
			// is empty" box.
			if ( ft.MyText.Lan.IsoName == "zh" || ft.MyText.Lan.IsoName == "ja" ) {	
				// force character scale
				if (!rbCharacters.Checked) {
					donotrefresh = true;
					rbCharacters.Checked = true;
					// The chained assignment unchecks rbTokens first and then disables it.
					rbTokens.Enabled = rbTokens.Checked = false;
					donotrefresh = false;
				}
			} else {
				// Right-to-left languages replace the designer columns with a mirrored order.
				// AddData and RefreshConcordance fill rows in this same order whenever
				// NoojRightToLeft is set.
				if ( ft.MyText.Lan.RightToLeft ) {
					lvConcordance.Columns.Clear();
					lvConcordance.Columns.Add("Text", -1, HorizontalAlignment.Right );
					lvConcordance.Columns.Add("After", -1, HorizontalAlignment.Right );
					lvConcordance.Columns.Add("Seq.", -1, HorizontalAlignment.Right );
					lvConcordance.Columns.Add("Before", -1, HorizontalAlignment.Left );
				} else {
					lvConcordance.RightToLeft = RightToLeft.No;
				}
			}
			TheColumnAlphaSorter = new FormAmbiguities.TokenItemComparer( ft.MyText.Lan );
            TheColumnAlphaInvSorter = new FormAmbiguities.TokenItemInvComparer(ft.MyText.Lan);
            // This is only the starting sort column; every column click sets it again.
            TheColumnAlphaSorter.CurrentColumn = 1;
			TheItems = new ArrayList();
		} // FormConcordance

		/// <summary>
		/// Builds the concordance for a corpus. formText is copied from the corpus form and may be
		/// null, so code needing a buffer loads each file from the corpus folder.
		/// </summary>
		public FormConcordance( FormCorpus fc, FormMain fm ) {
			InitializeComponent();

            formMain = fm;
			MdiParent = fm;
			formText = fc.formText;
			formCorpus = fc;
			Lan = formCorpus.Corpus.Lan;
			// The title keeps only the file-name part of the corpus form's title.
			Text = "Concordance for corpus: " + System.IO.Path.GetFileName(fc.Text);
			formSyntacticTree = null;

			donotrefresh = false;

			// Forces the character scale as the text constructor does. Here the right-to-left
			// column layout below is applied even for these languages, and the list view keeps its
			// designer font.
			if ( Lan.IsoName == "zh" || Lan.IsoName == "ja" ) {
				// force character scale
				if (!rbCharacters.Checked) {
					donotrefresh = true;
					rbCharacters.Checked = true;
					rbTokens.Enabled = rbTokens.Checked = false;
					donotrefresh = false;
				}
			}
            // The right-to-left flag comes from the corpus language and decides the column layout
            // and the subitem order used everywhere else.
            NoojRightToLeft = Lan.RightToLeft;
			if ( NoojRightToLeft ) {
				lvConcordance.Columns.Clear();
				lvConcordance.Columns.Add("Text", -1, HorizontalAlignment.Right );
				lvConcordance.Columns.Add("After", -1, HorizontalAlignment.Right );
				lvConcordance.Columns.Add("Seq.", -1, HorizontalAlignment.Right );
				lvConcordance.Columns.Add("Before", -1, HorizontalAlignment.Left );
			} else {
				lvConcordance.RightToLeft = RightToLeft.No;
			}
            TheColumnAlphaSorter = new FormAmbiguities.TokenItemComparer( fc.Corpus.Lan );
            TheColumnAlphaInvSorter = new FormAmbiguities.TokenItemInvComparer(fc.Corpus.Lan);
            TheColumnAlphaSorter.CurrentColumn = 1;
			TheItems = new ArrayList();
		} // FormConcordance

		/// <summary>
		/// Returns a same-length copy in which every control or whitespace character becomes a
		/// space and every double quote a single quote; for example "a\tb\"c" gives "a b'c". This
		/// keeps each displayed or exported row on one line and stops a context from adding fields
		/// to the tab-separated export.
		/// </summary>
		public string CleanupConcordanceString(string txt) {
			StringBuilder sb = new StringBuilder(txt);
            for (int kk = 0; kk < sb.Length; kk++)  {
                if (char.IsControl(sb[kk]) || char.IsWhiteSpace(sb[kk])) {
                    sb[kk] = ' ';
                } else if (sb[kk] == '\"') {
					sb[kk] = '\'';
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Appends one match as a four-slot group and returns true, or returns false without adding
		/// anything when the match counts as a duplicate. Nothing is shown until RefreshConcordance
		/// runs. The two absolute addresses index text.buffer; tunb goes into the Tag, where the
		/// annotate code skips values of 0 or less and the extract code treats -1 as "locate from
		/// the address".
		/// </summary>
		public bool AddData(Ntext text, string fname, Color c, int tunb, int tuAddress, int absolutebegaddress, int absoluteendaddress, ArrayList seqofannotations, bool onlyoneexample, string query) {
			// A null file name becomes "" so that the string comparisons with the Text column
			// below still work.
			if ( fname == null ) {
				fname = "";
			}
			string lcon, rcon, mseq;
			string realresult = text.buffer.Substring(absolutebegaddress, absoluteendaddress-absolutebegaddress);
            string representativeanno = "";
            if (seqofannotations != null)
            {
                // Index 1 of the sequence is the representative annotation. When present it joins
                // the compared result with "/"; for example "apples" and "<N>" give "apples/<N>".
                representativeanno = (String)seqofannotations[1];
                if (representativeanno != null && representativeanno != "")
                {
                    realresult += "/" + representativeanno;
                }
            }
            
            // for now, if onlyoneexample, if I find the same mseq, I don't do anything
			if ( onlyoneexample ) {
				for( int i=0; i<TheItems.Count; i+=4 ) { // query, lvi, checked, annotation
					ListViewItem ito = (ListViewItem) TheItems[i+1];
                    if (c == ito.ForeColor) {
                        if (realresult == ito.SubItems[2].Text)
                        { 
                            return false;
                        }
                    }
				}
			}
            
            // Uses the current scale and widths. These strings only serve the duplicate checks,
            // because RefreshConcordance computes the displayed contexts anew from the stored
            // addresses.
            Compute(rbCharacters.Checked, absolutebegaddress, absoluteendaddress, text.buffer, before, after, realresult,
                    out lcon, out mseq, out rcon);

			// if already in the concordance with the same color
			//  don't add
			int j = TheItems.Count-4; // item has 4 items: query, lvi, checked and annotation
			if ( j>=0 ) {
				ListViewItem prevlviitemptr = (ListViewItem)TheItems[1+j];
				if ( c == prevlviitemptr.ForeColor ) {
					String cfname = prevlviitemptr.SubItems[0].Text;
					// In the right-to-left layout the stored left and right contexts sit in
					// swapped subitems.
					String clcon = prevlviitemptr.SubItems[NoojRightToLeft ? 3 : 1].Text;
					String cmseq = prevlviitemptr.SubItems[2].Text;
					String crcon = prevlviitemptr.SubItems[NoojRightToLeft ? 1 : 3].Text;
					if ( cfname == fname && clcon == lcon && cmseq == mseq && crcon == rcon ) {
						return false; // we want to see something new!
					}
				}
			}

			ListViewItem lvi;
			// The subitem order matches the column headers set up by the constructors.
			if ( NoojRightToLeft ) {
				lvi = new ListViewItem(new string[] {fname, rcon, mseq,
														lcon} );
			} else {				
				lvi = new ListViewItem(new string[] {fname, lcon, mseq,
														rcon} );
			}

			// index in parent text, seq of annotations attached,
			//   absolute begin address, absolute end address
			ArrayList info = new ArrayList();

			// Tag layout is unit number, annotation sequence, absolute begin, absolute end. It is
			// read everywhere as info[0..3], and RefreshConcordance gives the displayed row this
			// same reference.
			info.Add(tunb);
			info.Add(seqofannotations);
			info.Add(absolutebegaddress);
			info.Add(absoluteendaddress);
			lvi.Tag = info;
			lvi.ForeColor = c;
			// The order of these four Adds fixes the offsets +0 to +3 that every other loop over
			// TheItems reads. New groups start checked, so they are displayed.
			TheItems.Add(query);
			TheItems.Add(lvi);
			TheItems.Add(true); // checked
            TheItems.Add(representativeanno);

			// don't show it yet!
			return true;
		}

		private void Compute(bool charactermode, int begaddr, int endaddr, String mytextbuffer, int before, int after, String realresult, out String lcon, out String mseq, out String rcon) 
		{
            lcon = mseq = rcon = "";
            String realresult2 = realresult;
			if ( charactermode ) {
				// extract left context
				if ( begaddr > before) {
					// Character mode takes up to `before` characters that end at begaddr. For
					// example, begaddr 10 with before 5 gives Substring(5, 5); begaddr 3 gives
					// Substring(0, 3).
					lcon = mytextbuffer.Substring(begaddr-before, before);
				} else {
					lcon = mytextbuffer.Substring(0, begaddr);
				}

				// extract right context
				if ( mytextbuffer.Length > endaddr+after ) {
					// Takes `after` characters when they fit and otherwise runs to the end of the
					// buffer. For example, length 100, endaddr 98 and after 5 give Substring(98,
					// 2).
					rcon = mytextbuffer.Substring(endaddr, after);
				} else {
					rcon = mytextbuffer.Substring(endaddr, mytextbuffer.Length-endaddr);
				}
			} else {
				// extract tokens
				//  go left
				int tmptoken = 0;
				// Word mode walks left from just before the match. It counts a word each time it
				// enters a run of letters and stops at the first non-letter once `before` words
				// are counted; that non-letter is kept. For "the big red dog" with the match at
				// "dog" (12) and before 2, the scan stops at index 3 and lcon is " big red ".
				bool inword = false;
				int j = begaddr-1;
				// j>0 leaves index 0 unexamined. A scan that runs out ends at 0 and takes the text
				// from the start of the buffer.
				for(; j>0; j--) {
					if ( Language.IsLetter(mytextbuffer[j]) ) {
						if ( !inword ) {
							tmptoken++;
						}
						inword = true;
					} else {
						if ( tmptoken >= before ) {
							break;
						} else if ( inword )
						  inword = false;
					}
				}
				// begaddr 0 makes j start at -1 and skip the loop. This clamp gives Substring a
				// valid start.
				if ( j<0 ) {
					j=0;
				}
				lcon = mytextbuffer.Substring(j, begaddr-j);
                
                // correct realresult (may be is just a delimiter!)
                if (begaddr == endaddr)
                {
                    // An empty match shows the letters that follow it instead. endaddr then moves
                    // past those letters so the right context starts after that word; endaddr is a
                    // value parameter, so the caller's value is unchanged.
                    realresult2 = "";
                    for (; endaddr < mytextbuffer.Length; endaddr++)
                    {
                        if (!Language.IsLetter(mytextbuffer[endaddr]))
                            break;
                        realresult2 += mytextbuffer[endaddr];
                    }
                }

				//   go right
				tmptoken = 0;
				// inword starts true, so the rest of a word running on from endaddr is not counted
				// as one of the `after` words. For " is big." with after 1: the space sets inword
				// false, "is" counts as 1, the next space stops the scan, and rcon is " is".
				inword = true;
				j = endaddr;
				for(; j<mytextbuffer.Length; j++) {
					if ( Language.IsLetter(mytextbuffer[j]) ) {
						if ( !inword ) {
							tmptoken++;
						}
						inword = true;
					} else {
						if ( tmptoken >= after ) {
							break;
						} else if ( inword )
						  inword = false;
					}
				}
				// The loop never goes past the buffer length, so this clamp never changes j.
				if ( j> mytextbuffer.Length ) {
					j = mytextbuffer.Length;
				}
				rcon = mytextbuffer.Substring(endaddr, j-endaddr);
			}
		
			// With Matches ticked, a result with no '\0', or with only a trailing '\0', is shown
			// whole; otherwise only the text before '\0' is shown, followed by "/" when Outputs is
			// also ticked. For "apples\0<N>": both boxes give "apples/<N>", Matches alone gives
			// "apples", Outputs alone gives "<N>".
			mseq = "";
			if ( cbShowInput.Checked ) {
				int m = realresult2.IndexOf('\0');
				if ( m == -1 || m == realresult2.Length-1 ) {
					mseq = realresult2;
				} else {
					mseq = realresult2.Substring(0, m);
					if ( cbShowOutput.Checked ) {
						mseq += "/";
					}
				}
			}
			if ( cbShowOutput.Checked ) {
				// Reads the original realresult, not realresult2. An empty match replaced by the
				// following word therefore still gets its output appended.
				int m = realresult.IndexOf('\0');
				if ( m != -1 ) {
					mseq += realresult.Substring(m+1);
				}
			}
		}

		/// <summary>
		/// Rebuilds the visible rows from the checked groups, in TheItems order, then restores and
		/// shows the window. It runs after any change to the scale, the widths, the checkboxes or
		/// the loaded data.
		/// </summary>
		public void RefreshConcordance() {
			lvConcordance.BeginUpdate();
			// Removing the sorter keeps rows in TheItems order. A sorter left in place would
			// reorder them as they are added.
			lvConcordance.Sorting = SortOrder.None;
			lvConcordance.ListViewItemSorter = null;
			lvConcordance.Items.Clear();
			// Clears the single-text coloring lists that mColorText_Click fills from this
			// concordance.
			if ( formText != null && formText.cs != null ) {
				formText.cs = formText.absbegaddresses = formText.absendaddresses = null;
			}

			// The tree view refers to rows by index, and those indexes are invalid once the list
			// is rebuilt.
			if ( formSyntacticTree != null ) {
				formSyntacticTree.Close();
				formSyntacticTree = null;
			}

            // Seeds the one-file cache with the corpus's open text. Rows from that file then reuse
            // its buffer instead of reloading it.
            string prevtext = null;
            string prevbuffer = null;
            if ( formCorpus != null && formCorpus.formText != null ) {
                prevtext = formCorpus.formText.FullName;
                prevbuffer = formCorpus.formText.MyText.buffer;
            }

            // EndUpdate balances the BeginUpdate above on this early exit.
            if ( TheItems == null || TheItems.Count == 0 ) {
				MessageBox.Show("Concordance is empty", "NooJ: No match");
				lvConcordance.EndUpdate();
				return;
			} else {
				// In about 7 of every 100 refreshes, drawn at random, a box also shows the number
				// of stored groups.
				Random rnd = new Random();
				if (rnd.Next(100) < 7) {
					MessageBox.Show((TheItems.Count / 4).ToString() + " matches.", "NooJ");
				}
			}

			for( int i=0; i<TheItems.Count; i+=4 ) { // query, lvi, checked, annotation
				ListViewItem itx = (ListViewItem) TheItems[i+1];
				bool checkedx = (bool) TheItems[i+2];
				string fname = itx.SubItems[0].Text;
				// Groups unchecked by a filter are not displayed; Reset checks them all again.
				if ( checkedx ) {
					// Tag = index in parent text, seq of annotations,
					//  absolute begin address, absolute end address
					ArrayList info = (ArrayList)itx.Tag;
					ArrayList ainfo = (ArrayList)info[1];
					// Each displayed group rewrites these menu states, so after the loop they
					// reflect the last displayed group. No annotation sequence disables both
					// items. An empty representative annotation allows only the tree. An
					// annotation starting with '<', '$' or ':' also enables annotating.
					if ( ainfo == null || ainfo.Count==0 ) {
						mAnnotate.Enabled = formMain.miConcordanceAnnotate.Enabled = false;
						mSyntacticTree.Enabled = formMain.miConcordanceSyntacticTree.Enabled = false;
					} else {
						string repr = (string)ainfo[1];
						if (repr == null || repr == "" ) {
							mAnnotate.Enabled = formMain.miConcordanceAnnotate.Enabled = false;
							mSyntacticTree.Enabled = formMain.miConcordanceSyntacticTree.Enabled = true;
						}
						else if ( repr[0] == '<' || repr[0] == '$' || repr[0] == ':' ) {
							mAnnotate.Enabled = formMain.miConcordanceAnnotate.Enabled = true;
							mSyntacticTree.Enabled = formMain.miConcordanceSyntacticTree.Enabled = true;
						} else {
							mAnnotate.Enabled = formMain.miConcordanceAnnotate.Enabled = false;
							mSyntacticTree.Enabled = formMain.miConcordanceSyntacticTree.Enabled = true;
						}
					}
					string mytextbuffer = null;
					if ( formCorpus != null ) {
						// A corpus row's file is the corpus path plus "_dir", combined with the
						// row's Text column. The cached buffer is reused while consecutive rows
						// name the same file.
						String newname = Path.Combine(formCorpus.FullName + "_dir", itx.SubItems[0].Text);
						if ( newname != prevtext ) {
							Ntext lmytext = Ntext.LoadJustBufferForCorpus(newname, formCorpus.Corpus.Lan);
							// If a text cannot be loaded, the refresh ends with only the rows
							// built so far.
							if ( lmytext == null ) {
								lvConcordance.EndUpdate();
								return;
							}
							mytextbuffer = lmytext.buffer;
							prevtext = newname;
							prevbuffer = mytextbuffer;
						} else {
							mytextbuffer = prevbuffer;
						}
					} else {
						mytextbuffer = formText.MyText.buffer;
					}

					int begaddr = (int)info[2]; // absolute begin address
					int endaddr = (int)info[3]; // absolute endaddress
					// Addresses past the end of the loaded buffer cannot be cut, so the refresh
					// stops with a sync error.
					if ( begaddr > mytextbuffer.Length || endaddr > mytextbuffer.Length ) {
						// definitely corrupt
						MessageBox.Show("Concordance is not synced with text", "NooJ Sync Error");
						lvConcordance.EndUpdate();
						return;
					}
					ArrayList seqofannotations = (ArrayList) ((ArrayList)itx.Tag)[1];
					String representativeannotation;
					if ( seqofannotations == null ) {
						representativeannotation = "";
					} else {
						representativeannotation = (string) seqofannotations[1];
					}
                    // Always joins text and annotation with '\0', unlike the "/" used in AddData,
                    // so that Compute picks the parts according to Matches and Outputs; for
                    // example "apples\0<N>".
                    String realresult = mytextbuffer.Substring(begaddr, endaddr-begaddr) + '\0' + representativeannotation;
                    String lcon, rcon, mseq;
					Compute(rbCharacters.Checked, begaddr, endaddr, mytextbuffer, before, after, realresult,
							out lcon, out mseq, out rcon);

					ListViewItem lvi;
					if ( NoojRightToLeft ) {
						lvi = new ListViewItem(new string[] {fname, CleanupConcordanceString(rcon), CleanupConcordanceString(mseq),
																CleanupConcordanceString(lcon)} );
					} else {
						lvi = new ListViewItem(new string[] {itx.SubItems[0].Text, CleanupConcordanceString(lcon), CleanupConcordanceString(mseq),
																CleanupConcordanceString(rcon)} );
					}
					// Only red, green and blue keep their colour; every other colour is displayed
					// as black.
					if ( itx.ForeColor == Color.Red || itx.ForeColor == Color.Green || itx.ForeColor == Color.Blue ) {
						lvi.ForeColor = itx.ForeColor;
					} else {
						lvi.ForeColor = Color.Black;
					}
					// The shared Tag reference is how the filters, the selection handler and the
					// query label find a row's group in TheItems.
					lvi.Tag = itx.Tag;
					lvConcordance.Items.Add(lvi);
				}
			}
			// A width of -2 asks the list view to size each column automatically. The EndUpdate
			// call sits inside this test.
			if ( lvConcordance.Columns.Count == 4 ) {
				lvConcordance.Columns[0].Width = -2;
				lvConcordance.Columns[1].Width = -2;
				lvConcordance.Columns[2].Width = -2;
				lvConcordance.Columns[3].Width = -2;
				lvConcordance.EndUpdate();
			}
			// Shows displayed rows over stored groups, for example "12/40".
			lNbEntries.Text = lvConcordance.Items.Count.ToString() + "/" + (TheItems.Count/4).ToString();
			WindowState = FormWindowState.Normal;
			Show();
		}

		/// <summary>
		/// Lets the user pick a .ncc file and appends its groups after any already held. The
		/// refresh runs inside a try, so data whose casts fail is reported as corrupted instead of
		/// escaping.
		/// </summary>
		public void LoadConcordance() {
			if ( openFileDialog.ShowDialog() != DialogResult.OK ) {
				return;
			}

			// load concordance
			ConcordanceData cd = ConcordanceData.Load(openFileDialog.FileName);
			if ( cd == null ) {
				MessageBox.Show("Cannot load concordance", "NooJ: file error");
				return;
			}
			// AddRange appends, so groups already in the window are kept alongside the loaded
			// ones.
			TheItems.AddRange(cd.TheItems);
			try {
				RefreshConcordance();
			} catch ( Exception ee ) {
				MessageBox.Show("Concordance data corrupted: " + ee.Message);
			}
		}
		/// <summary>
		/// Saves TheItems together with the full name of the owning corpus or text.
		/// </summary>
		public void SaveConcordance() {
			if ( saveFileDialog.ShowDialog() != DialogResult.OK ) {
				return;
			}

			ConcordanceData cd;
			if ( formCorpus != null ) {
				cd = new ConcordanceData( formCorpus.FullName, TheItems);
			} else {
				cd = new ConcordanceData( formText.FullName, TheItems);
			}
            cd.Save(saveFileDialog.FileName);
		}

		/// <summary>
		/// The sorter is chosen by header text, so it works in both column layouts: "Before" gets
		/// the inverse comparer and every other column the plain one.
		/// </summary>
		private void lvConcordance_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			if ( lvConcordance.Columns[e.Column].Text == "Before" ) {
				TheColumnAlphaInvSorter.CurrentColumn = e.Column;
				lvConcordance.ListViewItemSorter = TheColumnAlphaInvSorter;
			} else {
				TheColumnAlphaSorter.CurrentColumn = e.Column;
				lvConcordance.ListViewItemSorter = TheColumnAlphaSorter;
			}
            // Sorting reorders only the visible rows. The web export follows this order, while the
            // text export and the index read TheItems order.
            lvConcordance.Sort();
		}

		/// <summary>
		/// Shows the first selected row's match in its source text and points an open syntactic
		/// tree at that row.
		/// </summary>
		private void lvConcordance_DoubleClick(object sender, System.EventArgs e) {
			if ( lvConcordance.SelectedItems.Count == 0 ) {
				return;
			}
			ListViewItem lvi = lvConcordance.SelectedItems[0];
			// locate it in source text
			if ( formCorpus != null ) {
				// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
				ArrayList info = (ArrayList)lvi.Tag;
				String fname = lvi.SubItems[0].Text;
				String fullname = Path.Combine(formCorpus.FullName + "_dir", fname);
				Ntext mytext = null;
				// The corpus's open text form is reused when it already shows this file. Otherwise
				// the file is loaded and a new FormText replaces formCorpus.formText.
				if ( formCorpus.formText != null && (formCorpus.formText.FullName == fullname) ) {
					mytext = formCorpus.formText.MyText;
				} else {
					mytext = Ntext.LoadForCorpus(fullname, formCorpus.Corpus.Lan);
					formCorpus.formText = new FormText(formMain, formCorpus, fullname, mytext);
				}
				if ( mytext == null ) {
					return;
				}
				// The loaded text takes the corpus annotation list before the form is reset to it
				// and the match is located.
				mytext.annotations = formCorpus.Corpus.annotations;
				int begaddr = (int)info[2]; // absolutebeg
				int endaddr = (int)info[3];
				formCorpus.formText.ResetFormText(fullname, mytext, true);
				formCorpus.formText.LocateText(begaddr, endaddr);
				formCorpus.formText.Show();
				formCorpus.formText.rtbText.Focus();
			} else {
				// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
				ArrayList info = (ArrayList)lvi.Tag;
				int begaddr = (int)info[2]; // absolutebeg
				int endaddr = (int)info[3];
				formText.LocateText(begaddr, endaddr);
				formText.Show();
			}
			// The tree view follows the index of the first selected row.
			if ( formSyntacticTree != null ) {
				formSyntacticTree.concordanceIndex = lvConcordance.SelectedIndices[0];
				formSyntacticTree.Show();
				formSyntacticTree.Refresh();
			}
		}

		/// <summary>
		/// Context widths in characters or word forms, depending on rbCharacters. Both start at 5
		/// to match the text boxes and are multiplied or divided by 10 when the scale changes.
		/// </summary>
		private int before = 5;
		private int after = 5;

		/// <summary>
		/// Both width boxes share this handler. Only Enter acts, and both boxes are re-read each
		/// time before the rows are rebuilt.
		/// </summary>
		private void tbBefore_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			if ( e.KeyChar != '\r' ) {
				return;
			} 
			// Marking the key handled keeps Enter from reaching the text box.
			e.Handled = true;
			try {
				// Unparsable input falls back to 20 for the left width and 60 for the right width,
				// and the fallback is written back into the box.
				before = int.Parse(tbBefore.Text);
			} catch {
				before = 20;
				tbBefore.Text = "20";
			}
			try {
				after = int.Parse(tbAfter.Text);
			} catch {
				after = 60;
				tbAfter.Text = "60";
			}
			RefreshConcordance();
		} // tbBefore_KeyPress

		/// <summary>
		/// Shows the query that produced the first selected row. It finds that row's group by
		/// scanning TheItems for the row with the same Tag.
		/// </summary>
		private void lvConcordance_SelectedIndexChanged(object sender, System.EventArgs e) {
			if ( lvConcordance.SelectedItems.Count > 0 ) {
				ListViewItem lvi = lvConcordance.SelectedItems[0];
				// locate it in arraylist
				for( int i=0; i<TheItems.Count; i+=4 ) {
					ListViewItem it = (ListViewItem) TheItems[i+1];
					if ( it.Tag == lvi.Tag ) {
						lQueryName.Text = (String) TheItems[i];
						break;
					}
				}
			}
		}

		/// <summary>
		/// A checkbox change alters the match column produced by Compute, so the rows are rebuilt.
		/// </summary>
		private void cbShowOutput_CheckedChanged(object sender, System.EventArgs e) {
			RefreshConcordance();
		}

		private void cbShowInput_CheckedChanged(object sender, System.EventArgs e) {
			RefreshConcordance();
		}

		/// <summary>
		/// Checks every group again, which undoes all filters. It then re-reads both widths with
		/// the same 20/60 fallbacks and rebuilds the rows.
		/// </summary>
		private void Reset() {
			for( int i=0; i<TheItems.Count; i+=4 ) { // query, lvi, checked, annotation
				TheItems[i+2] = true; // checked
			}
			try {
				before = int.Parse(tbBefore.Text);
			} catch {
				before = 20;
				tbBefore.Text = "20";
			}
			try {
				after = int.Parse(tbAfter.Text);
			} catch {
				after = 60;
				tbAfter.Text = "60";
			}
			RefreshConcordance();
		}
		private void bReset_Click(object sender, System.EventArgs e) {
			Reset();
		} // bReset_Click()

		/// <summary>
		/// Selects every visible row. BeginUpdate and EndUpdate keep the list from redrawing once
		/// per row.
		/// </summary>
		public void SelectAllVisible()
		{
			lvConcordance.BeginUpdate();
			foreach (ListViewItem lvi in lvConcordance.Items) {
				lvi.Selected = true;
			}
			lvConcordance.EndUpdate();
			lvConcordance.Focus();
		}

		public void mSelectAll_Click(object sender, System.EventArgs e)
		{
			SelectAllVisible();
		}

		/// <summary>
		/// Deselects the selected rows and gives the list focus so the context menu keeps acting on
		/// it.
		/// </summary>
		public void mUnselectAll_Click(object sender, System.EventArgs e) 
		{
			foreach (ListViewItem lvi in lvConcordance.SelectedItems) {
				lvi.Selected = false;
			}
			lvConcordance.Focus();
		}

		/// <summary>
		/// Keeps only the selected rows. Rows are removed while iterating a copy of the collection.
		/// Every group is then unchecked and re-checked only if a remaining row shares its Tag,
		/// which keeps TheItems in step with the screen. The cost grows with rows times groups.
		/// </summary>
		public void mFilterOutUnselected_Click(object sender, System.EventArgs e) {
			foreach (ListViewItem lvi in new ArrayList(lvConcordance.Items)) {
				if (!lvi.Selected) {
					lvi.Remove();
				}
			}
			for( int i=0; i<TheItems.Count; i+=4 ) {
				TheItems[i+2] = false; // unchecked
			}
			foreach (ListViewItem lvi2 in lvConcordance.Items) {
				for( int i=0; i<TheItems.Count; i+=4 ) {
					ListViewItem lvi1 = (ListViewItem) TheItems[i+1];
					if ( lvi1.Tag == lvi2.Tag ) { // locate it in Items and check it
						TheItems[i+2] = true;
						break;
					}
				}
			}
			// Row indexes have shifted, so the tree view is closed.
			if ( formSyntacticTree != null ) {
				formSyntacticTree.Close();
				formSyntacticTree = null;
			}
			// Updates the displayed/total count, for example "3/40".
			lNbEntries.Text = lvConcordance.Items.Count.ToString() + "/" + (TheItems.Count/4).ToString();
		}
		/// <summary>
		/// Mirror of mFilterOutUnselected_Click that removes the selected rows instead of the
		/// unselected ones.
		/// </summary>
		public void mFilterOut_Click(object sender, System.EventArgs e) {
			foreach (ListViewItem lvi in new ArrayList(lvConcordance.Items)) {
				if (lvi.Selected) {
					lvi.Remove();
				}
			}
			for( int i=0; i<TheItems.Count; i+=4 ) {
				TheItems[i+2] = false; // unchecked
			}
			foreach (ListViewItem lvi2 in lvConcordance.Items) {
				for( int i=0; i<TheItems.Count; i+=4 ) {
					ListViewItem lvi1 = (ListViewItem) TheItems[i+1];
					if ( lvi1.Tag == lvi2.Tag ) { // locate it in Items and check it
						TheItems[i+2] = true;
						break;
					}
				}
			}
			if ( formSyntacticTree != null ) {
				formSyntacticTree.Close();
				formSyntacticTree = null;
			}
			lNbEntries.Text = lvConcordance.Items.Count.ToString() + "/" + (TheItems.Count/4).ToString();
		}

		/// <summary>
		/// Hands the checked groups' colours and addresses to the owning text or corpus for
		/// coloring. For a corpus the lists also carry file names and the open text form is hidden.
		/// For a single text, PartialColorText applies them and the text is shown. IsColored is set
		/// only when at least one group is checked.
		/// </summary>
		public void mColorText_Click(object sender, System.EventArgs e) {
			if ( formCorpus != null ) {
				if ( formCorpus.formText != null ) {
					formCorpus.formText.Hide();
				}
				// Fresh lists each time, so earlier coloring requests are replaced rather than
				// extended.
				formCorpus.fnames = new ArrayList();
				formCorpus.cs = new ArrayList();
				formCorpus.absbegaddresses = new ArrayList();
				formCorpus.absendaddresses = new ArrayList();
				for (int i = 0; i < TheItems.Count; i += 4) {
					ListViewItem lvi = (ListViewItem)TheItems[i + 1];
					if ((bool)TheItems[i + 2]) {
						// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
						ArrayList info = (ArrayList)lvi.Tag;
						int absoluteaddress = (int)info[2]; // absolutebeg
						int absoluteendaddress = (int)info[3];
						formCorpus.fnames.Add(lvi.SubItems[0].Text);
						formCorpus.cs.Add(lvi.ForeColor);
						formCorpus.absbegaddresses.Add(absoluteaddress);
						formCorpus.absendaddresses.Add(absoluteendaddress);
						formCorpus.IsColored = true;
					}
				}
			} else {
				formText.cs = new ArrayList();
				formText.absbegaddresses = new ArrayList();
				formText.absendaddresses = new ArrayList();
				for (int i = 0; i < TheItems.Count; i += 4) {
					ListViewItem lvi = (ListViewItem)TheItems[i + 1];
					// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
					if ((bool)TheItems[i + 2]) {
						ArrayList info = (ArrayList)lvi.Tag;
						int absoluteaddress = (int)info[2]; // absolutebeg
						int absoluteendaddress = (int)info[3];
						formText.cs.Add(lvi.ForeColor);
						formText.absbegaddresses.Add(absoluteaddress);
						formText.absendaddresses.Add(absoluteendaddress);
						formText.IsColored = true;
					}
				}
				formText.PartialColorText(true);
				formText.Show();
				formText.Focus();
			}
		} // mColorText_Click

		/// <summary>
		/// Writes each text unit that contains at least one checked match once, in unit order,
		/// between "&lt;TU&gt;" and "&lt;/TU&gt;" lines. The StreamWriter default encoding, UTF-8,
		/// matches the dialog filter.
		/// </summary>
		public void mExtract_Click(object sender, System.EventArgs e) {
			if ( saveFileDialogExtract.ShowDialog() != DialogResult.OK ) {
				return;
			}
			StreamWriter sw = null;
			try {
				// If the file cannot be opened, the exception message is shown, then, because sw
				// stays null, the generic message, and the method returns.
				sw = new StreamWriter(saveFileDialogExtract.FileName, false);
			} catch ( Exception ee ) {
				MessageBox.Show("Cannot create sub-corpus " + saveFileDialogExtract.FileName + "\r" + ee.Message, "NooJ: cannot extract matching text units");
			}
			if ( sw == null ) {
				MessageBox.Show("Cannot create sub-corpus " + saveFileDialogExtract.FileName, "NooJ: cannot extract matching text units");
				return;
			}
			bool[] arr = null;
			if ( formCorpus != null ) {
				string corpusdir = formCorpus.FullName + "_dir";
				// Maps each corpus file's full path to a flag array indexed by text-unit number
				// and sized one past the unit address table.
				Hashtable ht = new Hashtable();
				string lasttext = null;
				Ntext mytext = null;
				for (int j = 0; j < TheItems.Count; j += 4) {
					if ((bool)TheItems[j + 2]) {
						ListViewItem lvi = (ListViewItem)TheItems[j + 1];
						ArrayList info = (ArrayList)lvi.Tag;
						string txtname = lvi.SubItems[0].Text;
						string fullname = Path.Combine(corpusdir, txtname);
						Ntext parenttext;
						// Only the last loaded text is cached, so rows grouped by file avoid
						// repeated loads.
						if (fullname == lasttext) {
							parenttext = mytext;
						} else {
							parenttext = Ntext.LoadForCorpus(fullname, formCorpus.Corpus.Lan);
							lasttext = fullname;
							mytext = parenttext;
							// formCorpus.formText is pointed at each newly loaded file because
							// rows without a stored unit number call LocateTextUnit on it below.
							if (formCorpus.formText == null) {
								formCorpus.formText = new FormText(formMain, formCorpus, fullname, parenttext);
							} else {
								formCorpus.formText.ResetFormText(fullname, parenttext, true);
							}
						}
						// A file that cannot be loaded stops the extraction and closes the partial
						// output without a message.
						if (parenttext == null) {
							sw.Close();
							return;
						}
						int absoluteaddress = (int)info[2];
						int absoluteendaddress = (int)info[3];
						if (!ht.Contains(fullname)) {
							ht.Add(fullname, new bool[parenttext.mft.tuAddresses.Length + 1]);
						}
						arr = (bool[])ht[fullname];
						int index = (int)info[0];
						// -1 in info[0] means no unit number was stored, so the unit is found from
						// the begin address.
						if (index == -1) // cache
						{
							index = formCorpus.formText.LocateTextUnit(absoluteaddress);
						}
						arr[index] = true;
					}
				}

				lasttext = null;
				mytext = null;
				// The second pass loads each flagged file again. Files come out in Hashtable
				// enumeration order, which need not be corpus order.
				foreach (string key in ht.Keys) {
					Ntext parenttext;
					if (key == lasttext) {
						parenttext = mytext;
					} else {
						parenttext = Ntext.LoadForCorpus(key, formCorpus.Corpus.Lan);
						lasttext = key;
						mytext = parenttext;
					}
					arr = (bool[])ht[key];
					// Unit numbers start at 1; slot 0 of the flag array is never written out.
					for (int j = 1; j < parenttext.mft.tuAddresses.Length; j++) {
						if (!arr[j]) {
							continue;
						}
						sw.WriteLine("<TU>");
						sw.WriteLine(parenttext.buffer.Substring(parenttext.mft.tuAddresses[j], parenttext.mft.tuLengths[j]));
						sw.WriteLine("</TU>\n");
					}
				}
			} else {
				// A single text needs just one flag array for its units.
				arr = new bool[formText.MyText.mft.tuAddresses.Length + 1];
				for (int j = 0; j < TheItems.Count; j += 4) {
					if ((bool)TheItems[j + 2]) {
						ArrayList info = (ArrayList)((ListViewItem)TheItems[j + 1]).Tag;
						int absoluteaddress = (int)info[2];
						int absoluteendaddress = (int)info[3];
						int index = (int)info[0];
						if (index == -1) {
							index = formText.LocateTextUnit(absoluteaddress);
						}
						arr[index] = true;
					}
				}
				for (int j = 1; j < formText.MyText.mft.tuAddresses.Length; j++) {
					if (!arr[j]) {
						continue;
					}
					sw.WriteLine("<TU>");
					sw.WriteLine(formText.MyText.buffer.Substring(formText.MyText.mft.tuAddresses[j], formText.MyText.mft.tuLengths[j]));
					sw.WriteLine("</TU>\n");
				}
			}
			sw.Close();
			MessageBox.Show("Success: matching text units' corpus saved as " + saveFileDialogExtract.FileName, "NooJ Export Matching Text Units");
		}

		/// <summary>
		/// Same as mExtract_Click, but writes every unit with no checked match. Corpus files with
		/// no checked match at all get no flag array, so none of their units are written.
		/// </summary>
		public void mNExtract_Click(object sender, System.EventArgs e) {
			if ( saveFileDialogExtract.ShowDialog() != DialogResult.OK ) {
				return;
			}
			StreamWriter sw = null;
			try {
				sw = new StreamWriter(saveFileDialogExtract.FileName, false);
			} catch ( Exception ee ) {
				MessageBox.Show("Cannot create sub-corpus " + saveFileDialogExtract.FileName + "\r" + ee.Message, "NooJ: cannot extract non-matching text units");
			}
			if ( sw == null ) {
				MessageBox.Show("Cannot create sub-corpus " + saveFileDialogExtract.FileName, "NooJ: cannot extract non-matching text units");
				return;
			}
			bool[] arr = null;
			if ( formCorpus != null ) {
				string corpusdir = formCorpus.FullName + "_dir";
				Hashtable ht = new Hashtable();
				string lasttext = null;
				Ntext mytext = null;
				for (int j = 0; j < TheItems.Count; j += 4) {
					if ((bool)TheItems[j + 2]) {
						ListViewItem lvi = (ListViewItem)TheItems[j + 1];
						ArrayList info = (ArrayList)lvi.Tag;
						string txtname = lvi.SubItems[0].Text;
						string fullname = Path.Combine(corpusdir, txtname);
						Ntext parenttext;
						if (fullname == lasttext) {
							parenttext = mytext;
						} else {
							parenttext = Ntext.LoadForCorpus(fullname, formCorpus.Corpus.Lan);
							lasttext = fullname;
							mytext = parenttext;
							if (formCorpus.formText == null) {
								formCorpus.formText = new FormText(formMain, formCorpus, fullname, parenttext);
							} else {
								formCorpus.formText.ResetFormText(fullname, parenttext, true);
							}
						}
						if (parenttext == null) {
							sw.Close();
							return;
						}
						int absoluteaddress = (int)info[2];
						int absoluteendaddress = (int)info[3];
						if (!ht.Contains(fullname)) {
							ht.Add(fullname, new bool[parenttext.mft.tuAddresses.Length + 1]);
						}
						arr = (bool[])ht[fullname];
						int index = (int)info[0];
						if (index == -1) // cache
						{
							index = formCorpus.formText.LocateTextUnit(absoluteaddress);
						}
						arr[index] = true;
					}
				}

				lasttext = null;
				mytext = null;
				foreach (string key in ht.Keys) {
					Ntext parenttext;
					if (key == lasttext) {
						parenttext = mytext;
					} else {
						parenttext = Ntext.LoadForCorpus(key, formCorpus.Corpus.Lan);
						lasttext = key;
						mytext = parenttext;
					}
					arr = (bool[])ht[key];
					for (int j = 1; j < parenttext.mft.tuAddresses.Length; j++) {
						if (arr[j]) {
							continue;
						}
						sw.WriteLine("<TU>");
						sw.WriteLine(parenttext.buffer.Substring(parenttext.mft.tuAddresses[j], parenttext.mft.tuLengths[j]));
						sw.WriteLine("</TU>\n");
					}
				}
			} else {
				arr = new bool[formText.MyText.mft.tuAddresses.Length + 1];
				for (int j = 0; j < TheItems.Count; j += 4) {
					if ((bool)TheItems[j + 2]) {
						ArrayList info = (ArrayList)((ListViewItem)TheItems[j + 1]).Tag;
						int absoluteaddress = (int)info[2];
						int absoluteendaddress = (int)info[3];
						int index = (int)info[0];
						if (index == -1) {
							index = formText.LocateTextUnit(absoluteaddress);
						}
						arr[index] = true;
					}
				}
				for (int j = 1; j < formText.MyText.mft.tuAddresses.Length; j++) {
					if (arr[j]) {
						continue;
					}
					sw.WriteLine("<TU>");
					sw.WriteLine(formText.MyText.buffer.Substring(formText.MyText.mft.tuAddresses[j], formText.MyText.mft.tuLengths[j]));
					sw.WriteLine("</TU>\n");
				}
			}
			sw.Close();
			MessageBox.Show("Success: non-matching text units' corpus saved as " + saveFileDialogExtract.FileName, "NooJ Export Non-Matching Text Units");
		}

		/// <summary>
		/// Opens the statistics window over this concordance and its text or corpus.
		/// </summary>
		public void mReport_Click(object sender, System.EventArgs e) {
			FormStats fs = new FormStats(formMain, formText, formCorpus, this);
			fs.Show();
		}

		/// <summary>
		/// Applies the annotation commands of each visible row to the text or corpus. A row's
		/// annotation sequence holds the representative annotation at index 1 and, from index 4 on,
		/// triples of begin position, command and end position; a position divided by 100 is an
		/// offset from the start of the row's text unit. Zero-length triples filter existing
		/// annotations, and longer ones add new ones. A final box reports both counts.
		/// </summary>
		public void mAnnotate_Click(object sender, System.EventArgs e)
		{
			// check coherence
			lvConcordance.SelectedItems.Clear();
			int previousLine;
			int currentLine;
			// The selection was just cleared, so a conflict is marked only by the two rows
			// selected here. Conflicting zero-length commands stop everything before any change is
			// made.
			if ( ! CheckDisambConsistency(out previousLine, out currentLine) ) {
				lvConcordance.Items[previousLine].Selected = true;
				lvConcordance.Items[currentLine].Selected = true;
				MessageBox.Show("There are incompatible disambiguation commands", "NooJ");
				return;
			}
			int nbadded = 0;
			int nbremoved = 0;
			ArrayList mainannotations;
			if ( formCorpus != null ) {
				mainannotations = formCorpus.Corpus.annotations;
			} else {
				mainannotations = formText.MyText.annotations;
			}

			// Every exit from the loop below goes through the cursor restore at the end.
			Cursor prevCursor = Cursor;
			
			Cursor = Cursors.WaitCursor;
			Refresh();

			// Cache of the last loaded corpus text, seeded from the open text form.
			string prevtext = null;
			Ntext prevntext = null;
			if ( formCorpus != null && formCorpus.formText != null ) {
				prevtext = formCorpus.formText.FullName;
				prevntext = formCorpus.formText.MyText;
			}
			
			Engine engine = null;
			// Works on the visible rows, so filtered-out rows are not annotated.
			foreach (ListViewItem itx in lvConcordance.Items) {
				// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
				ArrayList info = (ArrayList)itx.Tag;
				int tunb = (int)info[0];
				// Rows without a text unit number (0 or less) have no positions to map and are
				// skipped.
				if (tunb <= 0) {
					continue;
				}
				if ( formCorpus != null ) {
					string corpusdir = formCorpus.FullName + "_dir";
					engine = formCorpus.engine;
					string fname = itx.SubItems[0].Text;
 					string fullname = Path.Combine(corpusdir, fname);
					Ntext mytext;
					if ( fullname == prevtext ) { 
						mytext = prevntext;
					} else {
						mytext = Ntext.LoadForCorpus(fullname, formCorpus.Corpus.Lan);
						prevtext = fullname;
						prevntext = mytext;
					}
					// A corpus file that fails to load stops the whole run; changes already made
					// to earlier rows remain.
					if ( mytext == null ) {
						break;
					}

					// The annotation count before this row supplies the first part of the XREF
					// labels below.
					int startnbannotations = formCorpus.Corpus.annotations.Count;
					ArrayList seqofannotations = (ArrayList)info[1];
					if ( seqofannotations != null ) {
						string annotation = (string) seqofannotations[1];
						// Four slots or fewer means there are no triples. In a corpus, a
						// representative annotation not starting with '<' is also refused. Either
						// case stops annotating; earlier rows keep their changes.
						if (seqofannotations.Count <= 4 ) {
							MessageBox.Show("Output \"" + annotation + "\" is not a proper annotation command", "NooJ stopped annotating the corpus");
							break;
						}	
						if ( annotation[0] != '<' ) {
							MessageBox.Show("Output \"" + (string)seqofannotations[1] + "\" is not a proper annotation command", "NooJ stopped annotating the corpus");
							break;
						}
						// Pass one handles zero-length triples. Position 1250 in a unit starting
						// at 400 gives offset 412. If MoveBegAddressOutOfSpaces moves it to 413,
						// the stored form becomes (413-400)*100 = 1300.
						for (int i = 4; i < seqofannotations.Count; i+=3) {
							int globalbegposition = (int)seqofannotations[i];
							int localbegposition = (globalbegposition / 100) + mytext.mft.tuAddresses[tunb]; 
							bool moved = engine.MoveBegAddressOutOfSpaces(mytext.buffer, mytext.XmlNodes != null, ref localbegposition);
							int localbegposition2 = globalbegposition;
							if ( moved ) {
								localbegposition2 = (localbegposition - mytext.mft.tuAddresses[tunb]) * 100;
							}
							string dis = (string)seqofannotations[i+1];
							
							int globalendposition = (int)seqofannotations[i+2];
							int absoluteendposition = (globalendposition / 100) + mytext.mft.tuAddresses[tunb];
							if (globalbegposition == globalendposition) {
								bool checked1;
							    int rem1 = mytext.mft.FilterTransitions(formCorpus.Corpus.annotations, tunb, localbegposition2, dis, out checked1);
								// Orphans are cleaned only when something was removed, and
								// cross-references only when FilterTransitions reports checked1.
								if ( rem1 > 0 ) {
									rem1 += mytext.mft.RemoveOrphans(tunb);
								}
								if ( checked1 ) {
									rem1 += mytext.mft.FilterInconsistentXrefs(mainannotations, tunb);
								}
								nbremoved += rem1;
							}
						}

						// count the number of disambiguations
						int k = 0;
						// k ends as the number of commands mentioning XREF. Every such command in
						// this row then gets the same label.
						for (int i = 4; i < seqofannotations.Count; i+=3) {
							string dis = (string)seqofannotations[i+1];
							if ( dis != null && dis.IndexOf("XREF") != -1) {
								k++;
							}
						}

						for (int i = 4; i < seqofannotations.Count; i+=3) {
							int globalbegposition = (int)seqofannotations[i];
							int localbegposition = (globalbegposition / 100) + mytext.mft.tuAddresses[tunb]; 
							bool moved = engine.MoveBegAddressOutOfSpaces(mytext.buffer, formCorpus.Corpus.XmlNodes != null, ref localbegposition);
							int localbegposition2 = globalbegposition;
							if ( moved ) {
								localbegposition2 = (localbegposition - mytext.mft.tuAddresses[tunb]) * 100;
							}
							string dis = (string)seqofannotations[i+1];
							
							int globalendposition = (int)seqofannotations[i+2];
							int absoluteendposition = (globalendposition / 100) + mytext.mft.tuAddresses[tunb];
							// Pass three adds each non-empty span. XREF becomes "XREF=" +
							// annotation count + "." + k; with 57 annotations before the row and 2
							// XREF commands this gives "XREF=57.2".
							if (globalbegposition < globalendposition) {
								if (formCorpus.Corpus.hPhrases == null) {
									formCorpus.Corpus.hPhrases = new Hashtable();
								}
								string result = Dictionary.CleanupText(mytext.buffer.Substring(localbegposition, absoluteendposition - localbegposition), false);
								if ( dis != null && dis.IndexOf("XREF") != -1 ) {
									dis = dis.Replace("XREF", "XREF=" + startnbannotations.ToString() + "." + k.ToString());
								}
								dis = Dictionary.CleanUpDoubleQuotesInInfo(dis);
								// A command that is not lexical on its own is tried as
								// "span,SYNTAX,command". If that is not lexical either, the span
								// is recorded with INVALIDANNOTATION.
								if ( ! Dictionary.IsALexicalAnnotation(dis) ) {
									String newres = result + ",SYNTAX," + dis;
									if ( Dictionary.IsALexicalAnnotation(newres) ) {
										engine.AddSyntaxToCorpus(mainannotations, mytext.aColors, formCorpus.Corpus.hPhrases, newres, mytext.mft, tunb, localbegposition2, globalendposition, false);
									} else {
										engine.AddSyntaxToCorpus(mainannotations, mytext.aColors, formCorpus.Corpus.hPhrases, result + ",INVALIDANNOTATION", mytext.mft, tunb, localbegposition2, globalendposition, false);
									}
								} else {
									engine.AddLexemeToCorpus(mainannotations, formCorpus.Corpus.hPhrases, result + "," + dis, mytext.mft, tunb, localbegposition2, globalendposition);
								}
								nbadded++;
							}
						}
					}
					// Each corpus row's text is saved right after the row is processed.
					mytext.SaveForCorpus(fullname);


				} else {
					// Single-text branch. It uses formText's engine, annotation list and buffer in
					// place of the corpus ones.
					engine = formText.engine;
					int startnbannotations = formText.MyText.annotations.Count;
					ArrayList seqofannotations = (ArrayList)info[1];
					if ( seqofannotations != null ) {
						string annotation = (string)seqofannotations[1];
						if ( seqofannotations.Count <= 4 ) {
							MessageBox.Show("Output \"" + annotation + "\" is not a proper annotation command", "NooJ stopped annotating the text");
							break;
						}
						// A single text also accepts a representative annotation starting with
						// ':'.
						if ( annotation[0] != '<' && annotation[0] != ':' ) {
							MessageBox.Show("Output \"" + (string)seqofannotations[1] + "\" is not a proper annotation command", "NooJ stopped annotating the text");
							break;
						}

						for (int i = 4; i < seqofannotations.Count; i += 3) {
							int globalbegposition = (int)seqofannotations[i];
							int localbegposition = (globalbegposition / 100) + formText.MyText.mft.tuAddresses[tunb];

							int globalendposition = (int)seqofannotations[i + 2];
							int localendposition = globalendposition / 100 + formText.MyText.mft.tuAddresses[tunb];

							// This branch compares offsets after dividing by 100, so two positions
							// within the same hundred count as zero-length. The begin address is
							// moved out of spaces only for these.
							if ( localbegposition == localendposition ) {
								bool moved = engine.MoveBegAddressOutOfSpaces(formText.MyText.buffer, formText.MyText.XmlNodes != null, ref localbegposition);
								int localbegposition2 = globalbegposition;
								if ( moved ) {
									localbegposition2 = (localbegposition - formText.MyText.mft.tuAddresses[tunb]) * 100;
								}

								string dis = (string)seqofannotations[i + 1];

								bool checked1;
								int rem1 = formText.MyText.mft.FilterTransitions(formText.MyText.annotations, tunb, localbegposition2, dis, out checked1);
								if ( rem1 > 0 ) {
									rem1 += formText.MyText.mft.RemoveOrphans(tunb);
								}
								if ( checked1 ) {
									rem1 += formText.MyText.mft.FilterInconsistentXrefs(mainannotations, tunb);
								}
								nbremoved += rem1;
							}
						}

						// count the number of disambiguations
						int k = 0;
						for (int i = 4; i < seqofannotations.Count; i += 3) {
							string dis = (string)seqofannotations[i + 1];
							if ( dis != null && dis.IndexOf("XREF") != -1) {
								k++;
							}
						}

						// Same as the corpus pass three, except that every span goes through
						// AddLexemeToText, with ",SYNTAX," inserted when the command is not
						// lexical.
						for (int i = 4; i < seqofannotations.Count; i += 3) {
							int globalbegposition = (int)seqofannotations[i];
							int localbegposition = globalbegposition / 100 + formText.MyText.mft.tuAddresses[tunb]; 
							bool moved = engine.MoveBegAddressOutOfSpaces(formText.MyText.buffer, formText.MyText.XmlNodes != null, ref localbegposition);
							int localbegposition2 = globalbegposition;
							if ( moved ) {
								localbegposition2 = (localbegposition - formText.MyText.mft.tuAddresses[tunb]) * 100;
							}

							string dis = (string)seqofannotations[i + 1];

							int globalendposition = (int)seqofannotations[i + 2];
							int absoluteendposition = globalendposition / 100 + formText.MyText.mft.tuAddresses[tunb];
							if (localbegposition < absoluteendposition ) {
								if (formText.MyText.hPhrases == null) {
									formText.MyText.hPhrases = new Hashtable();
								}
								string result = Dictionary.CleanupText(formText.MyText.buffer.Substring(localbegposition, absoluteendposition - localbegposition), false);
								if ( dis != null && dis.IndexOf("XREF") != -1 ) {
									dis = dis.Replace("XREF", "XREF=" + startnbannotations.ToString() + "." + k.ToString());
								}
								dis = Dictionary.CleanUpDoubleQuotesInInfo(dis);
								if ( ! Dictionary.IsALexicalAnnotation(dis) ) {
									engine.AddLexemeToText(mainannotations, formText.MyText.hPhrases, result + ",SYNTAX," + dis, formText.MyText.mft, tunb, localbegposition2, globalendposition);
								} else {
									engine.AddLexemeToText(mainannotations, formText.MyText.hPhrases, result + "," + dis, formText.MyText.mft, tunb, localbegposition2, globalendposition);
								}
								nbadded++;
							}
						}
					}
				}
			}
			MessageBox.Show(nbadded.ToString() + " annotations were added; " + nbremoved.ToString() + " annotations were removed", "NooJ: text was annotated");
			// Only when something changed: a corpus is marked modified, its open text's cbMft box
			// is unticked and its views are updated; a single text updates its statistics and is
			// marked modified.
			if ( nbadded > 0 || nbremoved > 0 ) {
				if ( formCorpus != null ) {
					if ( formCorpus.formText != null ) {
						formCorpus.formText.cbMft.Checked = false;
					}
					formCorpus.Modified = true;
					formCorpus.UpdateTitle();
					formCorpus.UpdateStats();
					formCorpus.UpdateResults();
				} else {
					formText.UpdateStats();
					formText.Modify();
				}
			}
			Cursor = prevCursor;
			Refresh();
		}

		/// <summary>
		/// filters holds six slots per entry: file, unit, begin, end, command, row. Returns the row
		/// of an entry with the same file, unit and positions but a different command, or -1.
		/// Identical repeats are not conflicts.
		/// </summary>
		private int DisambFilteralreadyThereIncompatible(ArrayList filters, string fname, int tunb, int absolutebegaddressL, int absoluteendaddressL, string soutput)
		{
			for (int i = 0; i < filters.Count; i+=6) {
				string fname1 = (string) filters[i];
				if ( fname != fname1 ) {
					continue;
				}
				int tunb1 = (int) filters[i+1];
				if ( tunb != tunb1 ) {
					continue;
				}
				int absolutebegaddressL1 = (int) filters[i+2];
				if ( absolutebegaddressL != absolutebegaddressL1 ) {
					continue;
				}
				int absoluteendaddressL1 = (int) filters[i+3];
				if ( absoluteendaddressL1 != absoluteendaddressL ) {
					continue;
				}
				string soutput1 = (string) filters[i+4];
				// For example, an earlier entry ("", 3, 1200, 1200, "<N>", 5) and a new "<V>" at
				// the same place return 5.
				if ( soutput != soutput1 ) {
					return (int) filters[i+5];
				}
			}
			return -1;
		}

		/* Check if all disambiguations are consistent
		      and give corresponding lines if not
		 */
		public bool CheckDisambConsistency(out int previousLine, out int currentLine)
		{
			// Returns false at the first zero-length command that conflicts with an earlier one at
			// the same file, unit and positions. previousLine is then the earlier row and
			// currentLine this row, which is also selected.
			previousLine = currentLine = -1;
			ArrayList mainannotations;
			if ( formCorpus != null ) {
				mainannotations = formCorpus.Corpus.annotations;
			} else {
				mainannotations = formText.MyText.annotations; 
			}
			ArrayList filters = new ArrayList();

			foreach (ListViewItem itx in lvConcordance.Items) {
				// The counter advances before any skip, so it always equals the row's index in the
				// list.
				currentLine++;
				String fname;
				// In single-text mode every row has file "", so only the unit and the positions
				// tell entries apart.
				if ( formCorpus != null ) {
					fname = itx.SubItems[0].Text;
				} else {
					fname = "";
				}
				// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
				ArrayList info = (ArrayList)itx.Tag;
				int tunb = (int)info[0];
				if (tunb <= 0) {
					continue;
				}
				ArrayList seqofannotations = (ArrayList)info[1];
				if ( seqofannotations != null ) {
					string annotation = (string)seqofannotations[1];
					// A row with no triples, or whose representative annotation does not start
					// with '<', ends the scan. The method then returns true for the rows checked
					// so far.
					if (seqofannotations.Count <= 4 ) {
						break;
					}
					if ( annotation[0] != '<' ) {
						break;
					}
					for (int i = 4; i < seqofannotations.Count; i+=3) {
						int globalbegposition = (int)seqofannotations[i];
						string dis = (string)seqofannotations[i+1];
						int globalendposition = (int)seqofannotations[i+2];
						// Only zero-length triples are disambiguation filters; spans that add
						// annotations cannot conflict here.
						if (globalbegposition != globalendposition) {
							continue;
						}

						previousLine = DisambFilteralreadyThereIncompatible(filters, fname, tunb, globalbegposition, globalendposition, dis);
						if ( previousLine != -1 ) {
							itx.Selected = true;
							return false;
						}

						// Six slots, in the order DisambFilteralreadyThereIncompatible reads them.
						filters.Add(fname);
						filters.Add(tunb);
						filters.Add(globalbegposition);
						filters.Add(globalendposition);
						filters.Add(dis);
						filters.Add(currentLine);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the checked groups in TheItems order as tab-separated lines: file name (corpus
		/// only), left context, match, right context.
		/// </summary>
		public void ExportConcordance() {
			if ( saveFileDialogConcordance.ShowDialog() != DialogResult.OK ) {
				return;
			}
			StreamWriter sw = null;
			try {
				// English, French, Italian and "sp" use Encoding.Default; every other language
				// gets the StreamWriter default, UTF-8.
				if (
                   String.Compare(Lan.IsoName, "en") == 0 ||
                   String.Compare(Lan.IsoName, "fr") == 0 ||
                   String.Compare(Lan.IsoName, "it") == 0 ||
                   String.Compare(Lan.IsoName, "sp") == 0
                ) {
					sw = new StreamWriter(saveFileDialogConcordance.FileName, false, Encoding.Default);
				} else {
					sw = new StreamWriter(saveFileDialogConcordance.FileName, false);
				}
			} catch ( Exception ee ) {
				if ( sw != null ) {
					sw.Close();
				}
                MessageBox.Show("Cannot create concordance file " + saveFileDialogConcordance.FileName + "\r" + ee.Message, "NooJ: cannot export concordance entries");
				return;
			}
			if ( sw == null ) {
				MessageBox.Show("Cannot create concordance file " + saveFileDialogConcordance.FileName, "NooJ: cannot export concordance entries");
				return;
			}
			if ( formCorpus != null ) {
				String corpusdir = formCorpus.FullName + "_dir";
				string prevtext = null;
				Ntext prevntext = null;

				for( int i=0; i<TheItems.Count; i+=4 ) { // query, lvi, checked, annotation
					if ( (bool)TheItems[i+2] == true ) {
						ListViewItem itx = (ListViewItem) TheItems[i+1]; // fields of a row

						string fname = itx.SubItems[0].Text;
						String newname = Path.Combine(corpusdir, fname);
						Ntext mytext;
						if ( newname == prevtext ) { 
							mytext = prevntext;
						} else {
							mytext = Ntext.LoadJustBufferForCorpus(newname, formCorpus.Corpus.Lan);
							prevtext = newname;
							prevntext = mytext;
						}
						// If a text cannot be loaded, the error is written into the output file
						// itself before the file is closed.
						if ( mytext == null ) {
							sw.WriteLine("Error: cannot load text " + fname + ".");
							sw.Close();
							return;
						}
						sw.Write(fname + "\t");

						String mytextbuffer = mytext.buffer;
						// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
						ArrayList info = (ArrayList)itx.Tag;
						int begaddr = (int)info[2]; // absolutebeg
						int endaddr = (int)info[3]; // absolute endaddress
                        ArrayList seqofannotations = (ArrayList) ((ArrayList)itx.Tag)[1];
                        String representativeannotation;
                        if (seqofannotations == null)
                        {
                            representativeannotation = "";
                        }
                        else {
                            representativeannotation = (string) seqofannotations[1];
                        }
                        String lcon, rcon, mseq;
                        String realresult = mytextbuffer.Substring(begaddr, endaddr - begaddr);
						// The output is passed to Compute only when Outputs is ticked.
						if ( cbShowOutput.Checked ) {
                            realresult = realresult + "\0" + representativeannotation;
						}
						Compute(rbCharacters.Checked, begaddr, endaddr, mytextbuffer, before, after, realresult,
								out lcon, out mseq, out rcon);
						// Each context is omitted when its width is 0. In this corpus branch the
						// tab after the left context goes with it, so such a file has one column
						// fewer.
						if ( before > 0 ) {
							sw.Write(CleanupConcordanceString(lcon) + "\t");
						}
						sw.Write(CleanupConcordanceString(mseq) + "\t");
						if ( after > 0 ) {
							sw.Write(CleanupConcordanceString(rcon));
						}
						sw.Write("\n");
					}
				}
				sw.Close();
			} else {
				for( int i=0; i<TheItems.Count; i+=4 ) { // query, lvi, checked, annotation
					if ( (bool)TheItems[i+2] == true ) {
						ListViewItem itx = (ListViewItem) TheItems[i+1];
						string mytextbuffer = formText.MyText.buffer;

						// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
						ArrayList info = (ArrayList)itx.Tag;
						int begaddr = (int)info[2]; // absolutebeg
						int endaddr = (int)info[3]; // absolute endaddress
						ArrayList seqofannotations = (ArrayList) ((ArrayList)itx.Tag)[1];
						String representativeannotation;
						if ( seqofannotations == null ) {
							representativeannotation = "";
						} else {
							representativeannotation = (string) seqofannotations[1];
						}
						String lcon, rcon, mseq;
						String realresult = mytextbuffer.Substring(begaddr, endaddr - begaddr);
						if ( cbShowOutput.Checked ) {
							realresult = realresult + "\0" + representativeannotation;
						}
						Compute(rbCharacters.Checked, begaddr, endaddr, mytextbuffer, before, after, realresult,
								out lcon, out mseq, out rcon);

						// Here the tab is written even when before is 0, so every line keeps the
						// same number of columns.
						if ( before > 0 ) {
							sw.Write(CleanupConcordanceString(lcon));
						}
						sw.Write("\t");
                        sw.Write(CleanupConcordanceString(mseq) + "\t");
						if ( after > 0 ) {
                            sw.Write(CleanupConcordanceString(rcon));
						}
						sw.Write("\n");
					}
				}
				sw.Close();
			}

			MessageBox.Show("Success: concordance saved as " + saveFileDialogConcordance.FileName, "NooJ Export Concordance");
		}

        /// <summary>
        /// Returns the opening HTML up to &lt;body&gt;. The title is HTML-encoded and UTF-8 is
        /// declared, matching the StreamWriter default.
        /// </summary>
        private string html_header(string title)
        {
            return
"<!doctype html public \"-//W3C//DTD HTML 4.0 Transitional//EN\">\n" +
"<html>\n" +
"<head>\n" +
"<title>" + System.Net.WebUtility.HtmlEncode(title) + "</title>\n" +
"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"></head>\n" +
"<body>\n";
        }

        /// <summary>
        /// Closes the body and html elements opened by html_header.
        /// </summary>
        private String html_trailer()
        {
            return
"</body>\n" +
"</html>";
        }

		/// <summary>
		/// Writes an index page at the chosen path and, next to it, pages concord1.htm,
		/// concord2.htm and so on, one per run of consecutive visible rows sharing a key. The key
		/// is the matched text, or the representative annotation when Outputs is ticked. Rows are
		/// taken in on-screen order, so after sorting on Seq. the rows "cat", "cat", "dog" give two
		/// pages.
		/// </summary>
		public void ExportConcordanceAsWebSite() {
            if ( saveFileDialogConcordanceHtml.ShowDialog() != DialogResult.OK ) {
				return;
			}
			StreamWriter sw = null;
            StreamWriter sw1 = null;

			try {
                // The index header is written inside the try, so a failure there is reported like
                // a failed open.
                sw = new StreamWriter(saveFileDialogConcordanceHtml.FileName, false);
                sw.WriteLine(html_header("NooJ Concordance's Index"));
			} catch ( Exception ee ) {
                MessageBox.Show("Cannot create concordance site " + saveFileDialogConcordanceHtml.FileName + "\r" + ee.Message, "NooJ: cannot export concordance entries");
				return;
			}
			if ( sw == null ) {
                MessageBox.Show("Cannot create concordance site " + saveFileDialogConcordanceHtml.FileName, "NooJ: cannot export concordance entries");
				return;
			}

            // Pages are created in the same folder as the index page.
            String dname = Path.GetDirectoryName(saveFileDialogConcordanceHtml.FileName);
            String pageprefix = Path.Combine(dname, "concord");
            int nind = 0;

			if ( formCorpus != null ) {
				String corpusdir = formCorpus.FullName + "_dir";
				string prevtext = null;
				Ntext prevntext = null;
                string prevkey = null;
				foreach(ListViewItem itx in lvConcordance.Items) {
					string fname1 = itx.SubItems[0].Text;
					String newname = Path.Combine(corpusdir, fname1);
					Ntext mytext;
					if ( newname == prevtext ) { 
						mytext = prevntext;
					} else {
						mytext = Ntext.LoadJustBufferForCorpus(newname, formCorpus.Corpus.Lan);
						prevtext = newname;
						prevntext = mytext;
					}
					// A load failure is written into the index page, and both open writers are
					// closed.
					if ( mytext == null ) {
                        sw.WriteLine("Error: cannot load text " + System.Net.WebUtility.HtmlEncode(fname1) + ".");
						sw.Close();
						if ( sw1 != null ) {
							sw1.Close();
						}
						return;
					}

					String mytextbuffer = mytext.buffer;
					// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
					ArrayList info = (ArrayList)itx.Tag;
					int begaddr = (int)info[2]; // absolutebeg
					int endaddr = (int)info[3]; // absolute endaddress
                    String realresult = mytextbuffer.Substring(begaddr, endaddr-begaddr);
                    ArrayList seqofannotations = (ArrayList) ((ArrayList)itx.Tag)[1];
                    String representativeannotation;
                    if ( seqofannotations == null ) {
                        representativeannotation = "";
                    } else {
                        representativeannotation = (string) seqofannotations[1];
                    }
                    String realresultplaintext, realresultwithamb;
					if ( cbShowOutput.Checked ) {
                        realresultplaintext = representativeannotation;
                        realresultwithamb = realresult + "\0" + representativeannotation;
					} else {
                        realresultplaintext = realresult;
                        realresultwithamb = realresult;
					}
                    String lcon, rcon, mseq;
                    Compute(rbCharacters.Checked, begaddr, endaddr, mytextbuffer, before, after, realresultwithamb,
                            out lcon, out mseq, out rcon);
                    // A new key closes the previous page, opens the next numbered one, and links
                    // the index to it by its full path.
                    if (realresultplaintext != prevkey)
                    {   // a new page
                        if (sw1 != null) {
                            sw1.Close();
                        }
                        nind++;
                        String newfname = pageprefix + nind.ToString() + ".htm";
                        sw1 = new StreamWriter(newfname);
                        sw1.WriteLine(html_header("Concordance for \"" + realresultplaintext + "\""));
                        

                        sw.WriteLine("<p><a href=\"" + System.Net.WebUtility.HtmlEncode(newfname) + "\">" + System.Net.WebUtility.HtmlEncode(realresultplaintext) + "</a></p>");
                        prevkey = realresultplaintext;
                    } 
                    // If the first key is null (a null representative annotation with Outputs
                    // ticked), it equals the initial prevkey, so no page was opened; this line
                    // opens concord0.htm without a header.
                    if ( sw1 == null ) 
                        sw1 = new StreamWriter(pageprefix + nind.ToString() + ".htm");
                    
					sw1.Write("<p>");
                    // write filename
                    sw1.Write("(<i>" + System.Net.WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(fname1)) + "</i>) ");
                    if ( before > 0 ) {
						sw1.Write(System.Net.WebUtility.HtmlEncode(CleanupConcordanceString(lcon)) + "\t");
					}
                    // The bold part is always the plain matched text; the match column from
                    // Compute is not used here.
                    sw1.Write("<b>" + System.Net.WebUtility.HtmlEncode(CleanupConcordanceString(realresult)) + "</b>\t");
                    if ( after > 0 ) {
						sw1.Write(System.Net.WebUtility.HtmlEncode(CleanupConcordanceString(rcon)));
					}
                    sw1.Write("</p>");
				}
                // Closes the last page, and then the index, each with the HTML trailer.
                if (sw1 != null) {
                    sw1.WriteLine(html_trailer());
                    sw1.Close();
                }
                sw.WriteLine(html_trailer());
				sw.Close();
			} else {
                // Single-text branch: the same paging, without the italic file names and without
                // the null-key guard.
                String prevkey = null;
                foreach(ListViewItem itx in lvConcordance.Items) {
                    String mytextbuffer = formText.MyText.buffer;

					// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
					ArrayList info = (ArrayList)itx.Tag;
					int begaddr = (int)info[2]; // absolutebeg
					int endaddr = (int)info[3]; // absolute endaddress
                        
                    String realresult = mytextbuffer.Substring(begaddr, endaddr-begaddr);
                    ArrayList seqofannotations = (ArrayList) ((ArrayList)itx.Tag)[1];
                    String representativeannotation;
                    if (seqofannotations == null)
                    {
                        representativeannotation = "";
                    }
                    else {
                        representativeannotation = (string) seqofannotations[1];
                    }
                    String realresultplaintext, realresultwithamb;
					if (cbShowOutput.Checked) {
                        realresultplaintext = representativeannotation;
                        realresultwithamb = realresult + "\0" + representativeannotation;
					} else {
                        realresultplaintext = realresult;
                        realresultwithamb = realresult;
					}
                    String lcon, rcon, mseq;
                    Compute(rbCharacters.Checked, begaddr, endaddr, mytextbuffer, before, after, realresultwithamb,
                            out lcon, out mseq, out rcon);

                    if (realresultplaintext != prevkey)
                    {   // a new page
                        if (sw1 != null) {
                            sw1.Close();
                        }
                        nind++;
                        String newfname = pageprefix + nind.ToString() + ".htm";
                        sw1 = new StreamWriter(newfname);
                        sw1.WriteLine(html_header("Concordance for \"" + realresultplaintext + "\""));

                        sw.WriteLine("<p><a href=\"" + System.Net.WebUtility.HtmlEncode(newfname) + "\">" + System.Net.WebUtility.HtmlEncode(realresultplaintext) + "</a></p>");
                        prevkey = realresultplaintext;
                    } 
                    // insert display line in concord files

					sw1.Write("<p>");
                    if ( before > 0 ) {
						sw1.Write(System.Net.WebUtility.HtmlEncode(CleanupConcordanceString(lcon)));
					}
                    sw1.Write("\t");
					sw1.Write("<b>" + System.Net.WebUtility.HtmlEncode(CleanupConcordanceString(realresult)) + "</b>\t");
                    if ( after > 0 ) {
						sw1.Write(System.Net.WebUtility.HtmlEncode(CleanupConcordanceString(rcon)));
					}
					sw1.Write("</p>");
				}
                if (sw1 != null) {
                    sw1.WriteLine(html_trailer());
                    sw1.Close();
                }
                sw.WriteLine(html_trailer());
				sw.Close();
            }

			MessageBox.Show("Success: concordance saved as " + saveFileDialogConcordanceHtml.FileName, "NooJ Export Concordance");
		}

        private void mExportConcordance_Click(object sender, System.EventArgs e) {
            ExportConcordance();
        }
        private void miExportConcordanceWeb_Click(object sender, System.EventArgs e)
        {
            ExportConcordanceAsWebSite();
        }

        /// <summary>
        /// Writes an alphabetical index of the checked matches. For a corpus there is one line per
        /// distinct match column listing the files that contain it; for a single text, one line per
        /// distinct match column listing the begin offsets.
        /// </summary>
        public void ExportIndex()
        {
			if ( saveFileDialogIndex.ShowDialog() != DialogResult.OK ) {
				return;
			}
			StreamWriter sw = null;
			try {
				sw = new StreamWriter(saveFileDialogIndex.FileName, false);
			} catch ( Exception ee ) {
				MessageBox.Show("Cannot create index file " + saveFileDialogIndex.FileName + "\r" + ee.Message, "NooJ: cannot export index entries");
				return;
			}
			if ( sw == null ) {
				MessageBox.Show("Cannot create index file " + saveFileDialogIndex.FileName, "NooJ: cannot export index entries");
				return;
			}
			if ( formCorpus != null ) {
				String corpusdir = formCorpus.FullName + "_dir";
                // Three parallel lists: match column, file name, begin address. They are kept in
                // step by every swap below.
                ArrayList[] ar = {new ArrayList(), new ArrayList(), new ArrayList()}; // seq, fname, page absdress
				string prevtext = null;
				Ntext prevntext = null;
				for( int i=0; i<TheItems.Count; i+=4 ) { // query, lvi, checked, annotation
					if ( (bool)TheItems[i+2] == true ) {
						ListViewItem itx = (ListViewItem) TheItems[i+1];
						// builkd text name
						string fname = itx.SubItems[0].Text;
						String newname = Path.Combine(corpusdir, fname);
						Ntext mytext;
						if ( newname == prevtext ) { 
							mytext = prevntext;
						} else {
							mytext = Ntext.LoadJustBufferForCorpus(newname, formCorpus.Corpus.Lan);
							prevtext = newname;
							prevntext = mytext;
						}
						if ( mytext == null ) {
							sw.Close();
							return;
						}
						String mytextbuffer = mytext.buffer;

						// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
						ArrayList info = (ArrayList)itx.Tag;
						int begaddr = (int)info[2]; // absolutebeg
						int endaddr = (int)info[3]; // absolute endaddress
						ArrayList seqofannotations = (ArrayList) ((ArrayList)itx.Tag)[1];
						String representativeannotation;
						if ( seqofannotations == null ) {
							representativeannotation = "";
						} else {
							representativeannotation = (string) seqofannotations[1];
						}
                        String realresult = mytextbuffer.Substring(begaddr, endaddr-begaddr);
                        // With Outputs ticked the annotation is joined with "/", not '\0'. With
                        // Matches also ticked the key is, for example, "apples/<N>"; with Matches
                        // unticked the key is empty, because Compute finds no '\0' to split.
                        if ( cbShowOutput.Checked ) {
                            realresult = realresult + "/" + representativeannotation;
						} 
						String lcon, rcon, mseq;
						Compute(rbCharacters.Checked, begaddr, endaddr, mytextbuffer, before, after, realresult,
								out lcon, out mseq, out rcon);
                        ar[0].Add(mseq);
                        ar[1].Add(itx.SubItems[0].Text);
                        ar[2].Add(begaddr);

					}
				}
                
                // sort arrays
                for (int i=0; i<ar[0].Count-1; i++) {
                    // Exchange sort on the keys with String.CompareTo, which is culture-sensitive,
                    // swapping the file and address lists in step. The cost is quadratic in the
                    // number of entries.
                    for (int j=i+1; j<ar[0].Count; j++) {
                        String ari = (String) ar[0][i];
                        String arj = (String) ar[0][j];
                        if (arj.CompareTo(ari) < 0) {
                            String tmps = ari;
                            ar[0][i] = arj;
                            ar[0][j] = tmps;
                            //
                            String tmpst = (String) ar[1][i];
                            ar[1][i] = ar[1][j];
                            ar[1][j] = tmpst;

                            int tmpi = (int) ar[2][i];
                            ar[2][i] = ar[2][j];
                            ar[2][j] = tmpi;
                        }
                    }
                }
                // sort files inside sequences
                for (int i=0; i<ar[0].Count-1; i++) {
                    // Second pass that orders file names within equal keys; these keys sit
                    // together after the first pass.
                    for (int j=i+1; j<ar[0].Count; j++) {
                        String ari = (String) ar[0][i];
                        String arj = (String) ar[0][j];
                        if (arj == ari) {
                            String fnamei = (String) ar[1][i];
                            String fnamej = (String) ar[1][j];
                            if (fnamej.CompareTo(fnamei) < 0) {
                                String tmps = ari;
                                ar[0][i] = arj;
                                ar[0][j] = tmps;
                            
                                String tmpst = fnamei;
                                ar[1][i] = fnamej;
                                ar[1][j] = tmpst;

                                int tmpi = (int)ar[2][i];
                                ar[2][i] = ar[2][j];
                                ar[2][j] = tmpi;
                            }
                        }
                    }
                }
                // display
                String prevseq = "";
                String prevtxtname = "";
                // One line per key, for example "\ncat, a.txt, b.txt". A file repeated next to
                // itself under the same key is listed once.
                for(int i=0; i<ar[0].Count; i++) {
                    String seq = (String) ar[0][i];
                    String txtname = (String) ar[1][i];
                    int arad = (int) ar[2][i];
                    // Same key and same file as the previous entry: nothing is written.
                    if ( seq == prevseq && txtname == prevtxtname ) {

                    } else {
                        if ( seq != prevseq) {
                            sw.Write("\n" + seq + ", " + txtname);
                            prevtxtname = txtname;
                            prevseq = seq;
                        } else {
                            if (txtname != prevtxtname) {
                                sw.Write(", " + txtname);
                                prevtxtname = txtname;
                            }
                        }
                    }
                }
                sw.Write("\n");
				sw.Close();
			} else {
                // Single text: keys and begin offsets only, sorted the same way.
                ArrayList ar = new ArrayList();
                ArrayList addr = new ArrayList();
				for( int i=0; i<TheItems.Count; i+=4 ) { // query, lvi, checked, annotation
					if ( (bool)TheItems[i+2] == true ) {
						ListViewItem itx = (ListViewItem) TheItems[i+1];
						String mytextbuffer = formText.MyText.buffer;

						// Tag = index in parent text, seq of annotations, absolute begin address, absolute end address
						ArrayList info = (ArrayList)itx.Tag;
						int begaddr = (int)info[2]; // absolutebeg
						int endaddr = (int)info[3]; // absolute endaddress
						ArrayList seqofannotations = (ArrayList) ((ArrayList)itx.Tag)[1];
						String representativeannotation;
						if ( seqofannotations == null ) {
							representativeannotation = "";
						} else {
							representativeannotation = (string) seqofannotations[1];
						}
						String realresult = mytextbuffer.Substring(begaddr, endaddr-begaddr);
						if ( cbShowOutput.Checked ) {
							realresult = realresult + "/" + representativeannotation;
						} 
						String lcon, rcon, mseq;
						Compute(rbCharacters.Checked, begaddr, endaddr, mytextbuffer, before, after, realresult,
								out lcon, out mseq, out rcon);
                        ar.Add(mseq);
                        addr.Add(begaddr);
					}
				}
                
                // sort arrays
                for (int i=0; i<ar.Count-1; i++) {
                    // Same exchange sort, moving the offsets with their keys.
                    for (int j=i+1; j<ar.Count; j++) {
                        String ari = (String) ar[i];
                        String arj = (String) ar[j];
                        if (arj.CompareTo(ari) < 0) {
                            String tmps = ari;
                            ar[i] = arj;
                            ar[j] = tmps;

                            int tmpi = (int)addr[i];
                            addr[i] = addr[j];
                            addr[j] = tmpi;
                        }
                    }
                }
				// Writes lines such as "\ncat, 120, 455". A key's offsets appear in the order the
				// sort left them, not necessarily ascending.
				String prevseq = "";
                for(int i=0; i<ar.Count; i++) {
					String seq = (String)ar[i];
					int addri = (int)addr[i];
					if (seq != prevseq) {
						sw.Write("\n" + seq + ", " + addri.ToString());
						prevseq = seq;
					} else {
						sw.Write(", " + addri.ToString());
					}
				}
                // The output starts with a newline before the first key and also ends with one.
                sw.Write("\n");
				sw.Close();
			}
			MessageBox.Show("Success: index saved as " + saveFileDialogIndex.FileName, "NooJ Export Index");
		}
        private void mExportIndex_Click(object sender, System.EventArgs e) {
            ExportIndex();
        }
		/// <summary>
		/// Opens the syntactic tree view at the first row, reusing one that is already open. With
		/// no rows, it closes any open view instead.
		/// </summary>
		public void mSyntacticTree_Click(object sender, System.EventArgs e)
		{
			if ( lvConcordance.Items.Count == 0 ) {
				MessageBox.Show("There is no concordance entry to analyze", "NooJ");
				if ( formSyntacticTree != null ) {
					formSyntacticTree.Close();
				}
				formSyntacticTree = null;
				return;
			} 
			if ( formSyntacticTree == null ) {
				formSyntacticTree = new FormSyntacticTree(formMain, this);
			}
			formSyntacticTree.concordanceIndex = 0;
			formSyntacticTree.Show();
			formSyntacticTree.Refresh();
		}

		/// <summary>
		/// Returns true when no other visible row has the same match column text. A reference
		/// comparison skips the row itself.
		/// </summary>
		private bool OnlyOne(ListViewItem item) {
			string orig = item.SubItems[2].Text;
			foreach(ListViewItem lvi in lvConcordance.Items) {
				if (Object.ReferenceEquals(item, lvi)) {
					continue;
				}
				if ( orig == lvi.SubItems[2].Text ) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Removes rows whose match text occurs only once among the visible rows, then re-derives
		/// the checked flags as the filter commands do. Rows "cat", "cat", "dog" leave the two
		/// "cat" rows. Removing a unique row never changes whether another row is unique, so one
		/// pass is enough.
		/// </summary>
		public void miHideHapaxes_Click(object sender, System.EventArgs e) {
			foreach (ListViewItem lvi in new ArrayList(lvConcordance.Items)) {
				if ( ! OnlyOne(lvi) ) {
					continue;
				}
				lvi.Remove();
			}
			for( int i=0; i<TheItems.Count; i+=4 ) {
				TheItems[i+2] = false; // unchecked
			}
			foreach (ListViewItem lvi2 in lvConcordance.Items) {
				for( int i=0; i<TheItems.Count; i+=4 ) {
					ListViewItem lvi1 = (ListViewItem) TheItems[i+1];
					if ( lvi1.Tag == lvi2.Tag ) { // locate it in Items and check it
						TheItems[i+2] = true;
						break;
					}
				}
			}
			if ( formSyntacticTree != null ) {
				formSyntacticTree.Close();
				formSyntacticTree = null;
			}
			lNbEntries.Text = lvConcordance.Items.Count.ToString() + "/" + (TheItems.Count/4).ToString();
		}

		/// <summary>
		/// The main window's concordance menu is visible only while this form has focus.
		/// </summary>
		private void FormConcordance_Enter(object sender, System.EventArgs e) {
            formMain.ConcordanceMenu.Visible = true;
		}

		private void FormConcordance_Leave(object sender, System.EventArgs e) {
            formMain.ConcordanceMenu.Visible = false;
		}

		/// <summary>
		/// Fires on both checking and unchecking rbCharacters. Switching to characters multiplies
		/// the widths by 10; switching back divides them by 10 with integer division. So 5 words
		/// become 50 characters, and 7 characters become 0 words.
		/// </summary>
		private void rbCharacters_CheckedChanged(object sender, System.EventArgs e) {
			if ( rbCharacters.Checked ) {
				tbBefore.Text = (before*10).ToString();
				tbAfter.Text = (after*10).ToString();
			} else {
				tbBefore.Text = (before/10).ToString();
				tbAfter.Text = (after/10).ToString();
			}
			// The widths are read back from the boxes just written, so the fields and the boxes
			// agree.
			before = int.Parse(tbBefore.Text);
			after = int.Parse(tbAfter.Text);
			// The constructors set donotrefresh while they force the character scale.
			if ( donotrefresh ) {
				return;
			}
			RefreshConcordance();
		}

		/// <summary>
		/// True only while a constructor forces the scale. It keeps rbCharacters_CheckedChanged
		/// from rebuilding rows.
		/// </summary>
		private bool donotrefresh;

		/// <summary>
		/// Always discards TheItems and closes the tree view. The form really closes only when its
		/// text or corpus form is being closed. Otherwise closing is cancelled and the window is
		/// hidden with no groups left, so a later refresh reports an empty concordance.
		/// </summary>
		private void FormConcordance_FormClosing(object sender, FormClosingEventArgs e) {
			TheItems = new ArrayList();
			if ( formSyntacticTree != null ) {
				formSyntacticTree.Close();
				formSyntacticTree = null;
			}

            if (formText != null && formText.BeingClosed == true) {
                e.Cancel = false;
                return;
            } else if (formCorpus != null && formCorpus.BeingClosed == true) {
                e.Cancel = false;
                return;
            }
            e.Cancel = true;
            this.Hide();

            return;
		}
    } // class FormConcordance
} // namespace Nooj
