/*
 * Shows the syntactic annotation of one concordance entry as a drawn tree, with navigation between
 * entries. Each repaint of the options panel runs ResetEntry. ResetEntry reads the selected
 * list-view item and splits its '#'-delimited annotation into tokens. It filters those tokens for
 * structural or parse-tree mode, and Parse builds an STree from them recursively. Layout then runs
 * in a fixed order: depth, the static line height, Y positions, widths, and finally X positions,
 * which use the static cursor currentleftposition. Painting the tree panel draws every node, then
 * joins leaves that share an XREF value with coloured bridges.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
namespace Nooj
{
	public class FormSyntacticTree : System.Windows.Forms.Form
	{
		/// <summary>
		/// Supplies the MDI parent and the preference fonts: TFont for the sentence label, DFont
		/// for the tree.
		/// </summary>
		private FormMain formMain;
		/// <summary>
		/// Source of entries: each lvConcordance item's Tag is an ArrayList whose element 1 is an
		/// ArrayList holding the annotation string at index 1.
		/// </summary>
		private FormConcordance formConcordance;
		/// <summary>
		/// Consulted only when closing: if either form is itself closing, this form really closes;
		/// otherwise it only hides.
		/// </summary>
		private FormText formText;
		private FormCorpus formCorpus;

		/// <summary>
		/// Zero-based index into lvConcordance.Items; tbUnitNumber shows it one-based.
		/// </summary>
		public  int concordanceIndex;
		/// <summary>
		/// Root built by the last ResetEntry; while it is null, panel1_Paint draws nothing.
		/// </summary>
		private STree tree;
		/// <summary>
		/// Token array and cursor shared by ParseSyntacticAnalysis and every recursive Parse call,
		/// so a caller resumes where its child stopped.
		/// </summary>
		private string[] tokens;
		private int itokens;
		/// <summary>
		/// When false, structural mode drops tokens that start with '$'.
		/// </summary>
		private bool displayVariables;
		private System.Windows.Forms.Panel pOptions;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel pBackground;
		private System.Windows.Forms.Panel panel1;	
		private System.Windows.Forms.Button bPrev;
		private System.Windows.Forms.Button bNext;
		private System.Windows.Forms.Label lConcEntries;
		private System.Windows.Forms.TextBox tbUnitNumber;
		private System.Windows.Forms.CheckBox cbDisplayAll;
        private System.Windows.Forms.RadioButton rbStructuralTree;
		private System.Windows.Forms.RadioButton rbDerivationTree;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FormSyntacticTree(FormMain fm, FormConcordance fc)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// InitializeComponent must run first, because panel1 only exists after it. The font is
			// cloned so ResetEntry can dispose it without disposing the preference font.
			formMain = fm;
			MdiParent = fm;

			formConcordance = fc;
			concordanceIndex = 0;

			formText = fc.formText;
			formCorpus = fc.formCorpus;

			panel1.Font = (Font) fm.preferences.DFont.Clone();
		}

		/// <summary>
		/// Examples: "NP&gt;" and a bare "&gt;" return true, "&lt;NP&gt;" returns false, and null
		/// or "" return false.
		/// </summary>
		private bool isAClosingStructure(string token)
		{                       
			if (token == null) return false;
			if (token == "") return false;
			if (token[0] == '<') return false; 
			if (token[token.Length-1] == '>') return true;
			return false;
		}

		/// <summary>
		/// Parses one structure starting at the next opening token ("&lt;" without a trailing
		/// '&gt;') and returns its node. It leaves itokens on this structure's closing token, so
		/// the caller's increment steps past it.
		/// </summary>
		private STree Parse()
		{
			string token = null;
			STree node;

			// Tokens before the first opening "<xxx" are skipped.
			while (itokens < tokens.Length)
			{
				token = tokens[itokens];
				if ( (token.Length!=0) &&
					(token[0] == '<') &&
					(token[token.Length-1]!='>'))
					break;
				itokens++;
			}

			// The leading '<' is stripped to form the node label.
			node = new STree(token.Substring(1), panel1);
			itokens++; // We skip the '<xxx'.


			// A structure that closes immediately gets an "X" placeholder child, so it still
			// counts as an internal node when laid out and drawn.
			if (isAClosingStructure(tokens[itokens]))
			{
				// This structure has no children.
				node.AddChild(new STree("X", panel1));
			}
			else while (itokens<tokens.Length)
				 {
					 if (tokens[itokens] != null && tokens[itokens] != "")
					 {
						 // Lexical symbols are tested first, so they become leaves even if they
						 // would match a later prefix rule.
						 if (Dictionary.IsALexicalSymbol(tokens[itokens]))
							 node.AddChild(new STree(tokens[itokens], panel1));
						 else if ((tokens[itokens][0]=='<')&&
							 (tokens[itokens][tokens[itokens].Length-1]=='>'))
							 // there should not be an empty structure but it happens.
						 {}
						 else if (tokens[itokens][0]=='<')
							 node.AddChild(Parse());
						 else if (tokens[itokens][0]=='$')
							 node.AddChild(new STree(tokens[itokens], panel1));
						 else node.Label = node.Label+tokens[itokens];
					 }
					 // A nested Parse returns with itokens on its own closing token, so this
					 // increment moves past it.
					 itokens++;
					 // Stops at the end of the tokens or when the next token closes this node.
					 if ((itokens >= tokens.Length)||(isAClosingStructure(tokens[itokens])))
						 break;
				 }

			if ((itokens < tokens.Length)&&(isAClosingStructure(tokens[itokens])))
				node.Label = node.Label+tokens[itokens].Substring(0, tokens[itokens].Length-1);
			return node;
		}

		/// <summary>
		/// Returns null when the buffer holds no '#', or when filtering leaves no tokens.
		/// </summary>
		private STree ParseSyntacticAnalysis(string buffer, bool derivationtree)
		{
			ArrayList toks;
			char[] DELIMITERS = {'#'};
			int i;

			tokens = buffer.Split(DELIMITERS);
			if ((tokens == null)||(tokens.Length < 2))
				return null;

			toks = new ArrayList();

			// Parse-tree mode maps ':' to ">" and ":X" to "<X", and keeps only "<...>" tokens
			// longer than two characters, all inside a "<Main" root. Example: "#:NP#<x>#:#"
			// becomes "<Main", "<NP", "<x>", ">", ">".
			if (derivationtree)
			{
				toks.Add("<Main");
				for (i = 0; i < tokens.Length; i++)
				{
					if (tokens[i] == ":")
						toks.Add(">");
					else if ((tokens[i].Length > 1) && (tokens[i][0] == ':'))
						toks.Add("<" + tokens[i].Substring(1,tokens[i].Length-1));		            
					else if ((tokens[i].Length > 2) && 
						(tokens[i][0] == '<') && 
						(tokens[i][tokens[i].Length - 1] == '>'))
						toks.Add(tokens[i]);
				}
				toks.Add(">");
			}
			else
			{
				// Structural mode drops empty tokens and tokens starting with ':'.
				for (i = 0; i < tokens.Length; i++)
				{
					if (tokens[i].Length == 0) continue;
					if (tokens[i][0] == ':') continue;
					if ((!displayVariables) && (tokens[i][0] == '$')) continue;
					toks.Add(tokens[i]);
				}
			}

			// This wraps the tokens in a synthetic root when the first one does not open a
			// structure, so Parse always finds an opening token. If every token was filtered out,
			// there is no structure.
			if (toks.Count == 0)
				return null;
			if (((string) toks[0] != null) && ((string) toks[0] != "") && (((string) toks[0])[0] != '<'))
			{
				toks.Insert(0, "<NOSTRUCTURE");
				toks.Add(">");
			}

			// Convert the ArrayList 'toks' into the string[] 'tokens'
			tokens = new string[toks.Count];
			toks.CopyTo(tokens);

			// Parse reads from the cursor, so it must restart at zero for the new array.
			itokens = 0;
			return Parse();
		}

		/// <summary>
		/// Draws one XREF link. nb selects the style by nb % 3: 1 is solid red, 2 is green with an
		/// 8/8 dash, 3 is blue with an 8/2 dash. The horizontal rung sits 10*nb pixels below the
		/// leaf baseline, so successive bridges do not overlap.
		/// </summary>
		private void DrawBridge(Graphics g, int xsource, int xdest, int nb, bool dispLexeme)
		{
			Pen p;
			float[] dashValues = {8,2};

			switch (nb % 3)
			{
				case 0: p = new Pen (Color.Blue);
					dashValues[0] = 8; dashValues[1] = 2; p.DashPattern = dashValues; break;
				case 1: p = new Pen (Color.Red); break;
				default: p = new Pen (Color.Green); dashValues[0] = 8; dashValues[1] = 8; p.DashPattern = dashValues; break;
			}
			// Baseline two lines above the panel's bottom edge.
			int ypos = panel1.Height - 2*STree.LINE;
			if (dispLexeme)
			{
				g.DrawLine(p, xsource, ypos + 10*nb, xdest, ypos + 10*nb);
				g.DrawLine(p, xsource, ypos + 10*nb, xsource, ypos);
				g.DrawLine(p, xdest, ypos + 10*nb, xdest, ypos);
			}
			else
			{
				g.DrawLine(p, xsource, ypos + 10*nb, xdest, ypos + 10*nb);
				// Without lexeme boxes the leaves are shorter, so the risers stop 2*LINE higher.
				g.DrawLine(p, xsource, ypos + 10*nb, xsource, ypos - 2*STree.LINE);
				g.DrawLine(p, xdest, ypos + 10*nb, xdest, ypos - 2*STree.LINE);
			}
			p.Dispose();
		}

		private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			if (tree == null) return;

			Hashtable bridges = new Hashtable();
			// Draw fills bridges as XREF value → list of leaf centre x values, in drawing order.
			tree.Draw(e.Graphics, cbDisplayAll.Checked, bridges);
			if (bridges.Count > 0)
			{
				int ibridge = 1;
				foreach (string key in bridges.Keys)
				{
					ArrayList pos = (ArrayList) bridges[key];
					int pos0 = (int) pos[0];
					// Consecutive positions are chained: [40, 120, 300] draws 40→120 and 120→300,
					// both in the same style.
					for (int i = 1; i < pos.Count; i++)
					{
						int pos1 = (int) pos[i];
						DrawBridge(g, pos0, pos1, ibridge, cbDisplayAll.Checked);
						pos0 = pos1;
					}
					ibridge++;
				}
			}
		}

		/// <summary>
		/// Rebuilds the tree for the current entry and sizes panel1 to fit. g is used only to
		/// measure text.
		/// </summary>
		private void ResetEntry(Graphics g)
		{
			lConcEntries.Text = "Concordance Entry / "+formConcordance.lvConcordance.Items.Count;
			tbUnitNumber.Text = ""+(concordanceIndex+1);
			ListViewItem lvi = formConcordance.lvConcordance.Items[concordanceIndex];
			ArrayList seqofannotations = (ArrayList) ((ArrayList) lvi.Tag)[1];

			// Only the text before the first '/' of the analysis column is shown in label1.
			string analysis = lvi.SubItems[2].Text;
			if (analysis.IndexOf('/') != -1)
				analysis = analysis.Substring(0, analysis.IndexOf('/'));
			string analysisTags = (string) seqofannotations[1];
			// The clone of the previous pass is released; the font label1 inherits is not its own.
			Font oldFont = label1.Font;
			label1.Font= (Font)formMain.preferences.TFont.Clone(); 
			if (oldFont != pOptions.Font) oldFont.Dispose();
			label1.Text = analysis;
            tree = ParseSyntacticAnalysis(analysisTags, rbDerivationTree.Checked);
			if (tree == null)
			{
				// No structure: the form hides and panel1 keeps its previous size.
				Hide();
				MessageBox.Show("There is no structural information in the concordance", "NooJ");
				return;
			}

			oldFont = panel1.Font;
			panel1.Font =  (Font) formMain.preferences.DFont.Clone();
			oldFont.Dispose();
			// The depth of the tree determines the height of this panel.
			int depth = tree.ComputeDepth();

			// LINE must be set before the Y positions are computed and before drawing, because
			// both use it.
			STree.LINE = (int) g.MeasureString("m", panel1.Font).Height;
			int height = STree.LINE*depth*5;
			tree.ComputeYPosition(height, STree.LINE*5);

			int margin = (int) g.MeasureString("MM", panel1.Font).Width;
			// The static cursor must be reset before ComputeXPosition. Widths must be computed
			// first, because X placement reads them.
			STree.currentleftposition = margin;
			tree.ComputeWidth(g, panel1.Font, cbDisplayAll.Checked);
			tree.ComputeXPosition(margin);
			// After layout, the cursor equals the right edge of the last leaf plus one margin.
			int width = STree.currentleftposition;
			panel1.Size = new Size(width, height);
			label1.Size = new Size(width, label1.Height);
		}

		/// <summary>
		/// Every repaint of the options bar rebuilds and lays out the tree, so navigation handlers
		/// only need to refresh pOptions.
		/// </summary>
		private void pOptions_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			ResetEntry(e.Graphics);
			panel1.Refresh();
		}

		private void FormSyntacticTree_FormClosing(object sender, FormClosingEventArgs e)
		{
			if ((formText != null) && formText.BeingClosed)
			{
				e.Cancel = false;
				return;
			}

			if ((formCorpus != null) && formCorpus.BeingClosed)
			{
				e.Cancel = false;
				return;
			}

			// Hiding instead of closing keeps this instance and its index for reuse.
			e.Cancel = true;
			Hide();
		}

		private void bNext_Click(object sender, System.EventArgs e)
		{
			concordanceIndex++;
			// Clamps at the last entry instead of wrapping.
			if (concordanceIndex >= formConcordance.lvConcordance.Items.Count)
				concordanceIndex = formConcordance.lvConcordance.Items.Count-1;
			pOptions.Refresh();
		}

		private void bPrev_Click(object sender, System.EventArgs e)
		{
			concordanceIndex--;
			if (concordanceIndex < 0)
				concordanceIndex = 0;
			pOptions.Refresh();
		}

		private void tbUnitNumber_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Acts only on Enter. Text that does not parse selects the first entry. Out-of-range
			// values are clamped: "0" gives index 0, and "999" with 10 entries gives index 9.
			if (e.KeyChar != '\r') return;
			try 
			{
				concordanceIndex = Int32.Parse(tbUnitNumber.Text)-1;
			}
			catch
			{
				concordanceIndex = 0;
			}
			if (concordanceIndex <0)
				concordanceIndex = 0;
			if (concordanceIndex >= formConcordance.lvConcordance.Items.Count)
				concordanceIndex = formConcordance.lvConcordance.Items.Count-1;
			pOptions.Refresh();
		}

		private void cbDisplayAll_CheckedChanged(object sender, System.EventArgs e)
		{
			pOptions.Refresh();
		}

        private void rbStructuralTree_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both radio buttons sit in pOptions, so switching to either one unchecks
            // rbStructuralTree. This handler therefore covers both choices.
            pOptions.Refresh();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here.
			if( disposing )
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
            this.pOptions = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.rbStructuralTree = new System.Windows.Forms.RadioButton();
            this.rbDerivationTree = new System.Windows.Forms.RadioButton();
            this.cbDisplayAll = new System.Windows.Forms.CheckBox();
            this.bPrev = new System.Windows.Forms.Button();
            this.bNext = new System.Windows.Forms.Button();
            this.lConcEntries = new System.Windows.Forms.Label();
            this.tbUnitNumber = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pBackground = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pOptions.SuspendLayout();
            this.pBackground.SuspendLayout();
            this.SuspendLayout();
            // 
            // pOptions
            // 
            this.pOptions.Controls.Add(this.label2);
            this.pOptions.Controls.Add(this.rbStructuralTree);
            this.pOptions.Controls.Add(this.rbDerivationTree);
            this.pOptions.Controls.Add(this.cbDisplayAll);
            this.pOptions.Controls.Add(this.bPrev);
            this.pOptions.Controls.Add(this.bNext);
            this.pOptions.Controls.Add(this.lConcEntries);
            this.pOptions.Controls.Add(this.tbUnitNumber);
            this.pOptions.Controls.Add(this.label1);
            this.pOptions.Dock = System.Windows.Forms.DockStyle.Top;
            this.pOptions.Location = new System.Drawing.Point(0, 0);
            this.pOptions.Name = "pOptions";
            this.pOptions.Size = new System.Drawing.Size(658, 115);
            this.pOptions.TabIndex = 0;
            this.pOptions.Paint += new System.Windows.Forms.PaintEventHandler(this.pOptions_Paint);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "Display:";
            // 
            // rbStructuralTree
            // 
            this.rbStructuralTree.AutoSize = true;
            this.rbStructuralTree.Checked = true;
            this.rbStructuralTree.Location = new System.Drawing.Point(62, 40);
            this.rbStructuralTree.Name = "rbStructuralTree";
            this.rbStructuralTree.Size = new System.Drawing.Size(95, 17);
            this.rbStructuralTree.TabIndex = 21;
            this.rbStructuralTree.TabStop = true;
            this.rbStructuralTree.Text = "Structural Tree";
            this.rbStructuralTree.UseVisualStyleBackColor = true;
            this.rbStructuralTree.CheckedChanged += new System.EventHandler(this.rbStructuralTree_CheckedChanged);
            // 
            // rbDerivationTree
            // 
            this.rbDerivationTree.AutoSize = true;
            this.rbDerivationTree.Location = new System.Drawing.Point(163, 40);
            this.rbDerivationTree.Name = "rbDerivationTree";
            this.rbDerivationTree.Size = new System.Drawing.Size(77, 17);
            this.rbDerivationTree.TabIndex = 20;
            this.rbDerivationTree.Text = "Parse Tree";
            this.rbDerivationTree.UseVisualStyleBackColor = true;
            // 
            // cbDisplayAll
            // 
            this.cbDisplayAll.AutoSize = true;
            this.cbDisplayAll.Checked = true;
            this.cbDisplayAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbDisplayAll.Location = new System.Drawing.Point(62, 63);
            this.cbDisplayAll.Name = "cbDisplayAll";
            this.cbDisplayAll.Size = new System.Drawing.Size(208, 17);
            this.cbDisplayAll.TabIndex = 19;
            this.cbDisplayAll.Text = "Lexeme, Lemma, Linguistic Information";
            this.cbDisplayAll.UseVisualStyleBackColor = true;
            this.cbDisplayAll.CheckedChanged += new System.EventHandler(this.cbDisplayAll_CheckedChanged);
            // 
            // bPrev
            // 
            this.bPrev.Location = new System.Drawing.Point(12, 12);
            this.bPrev.Name = "bPrev";
            this.bPrev.Size = new System.Drawing.Size(19, 23);
            this.bPrev.TabIndex = 18;
            this.bPrev.Text = "-";
            this.bPrev.UseVisualStyleBackColor = true;
            this.bPrev.Click += new System.EventHandler(this.bPrev_Click);
            // 
            // bNext
            // 
            this.bNext.Location = new System.Drawing.Point(75, 12);
            this.bNext.Name = "bNext";
            this.bNext.Size = new System.Drawing.Size(19, 23);
            this.bNext.TabIndex = 17;
            this.bNext.Text = "+";
            this.bNext.UseVisualStyleBackColor = true;
            this.bNext.Click += new System.EventHandler(this.bNext_Click);
            // 
            // lConcEntries
            // 
            this.lConcEntries.AutoSize = true;
            this.lConcEntries.Location = new System.Drawing.Point(102, 16);
            this.lConcEntries.Name = "lConcEntries";
            this.lConcEntries.Size = new System.Drawing.Size(98, 13);
            this.lConcEntries.TabIndex = 16;
            this.lConcEntries.Text = "Concordance Entry";
            this.lConcEntries.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbUnitNumber
            // 
            this.tbUnitNumber.Enabled = true;
            this.tbUnitNumber.Location = new System.Drawing.Point(36, 13);
            this.tbUnitNumber.Name = "tbUnitNumber";
            this.tbUnitNumber.Size = new System.Drawing.Size(33, 20);
            this.tbUnitNumber.TabIndex = 15;
            this.tbUnitNumber.Text = "1";
            this.tbUnitNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUnitNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbUnitNumber_KeyPress);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 89);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(658, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pBackground
            // 
            this.pBackground.AutoScroll = true;
            this.pBackground.Controls.Add(this.panel1);
            this.pBackground.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pBackground.Location = new System.Drawing.Point(0, 115);
            this.pBackground.Name = "pBackground";
            this.pBackground.Size = new System.Drawing.Size(658, 436);
            this.pBackground.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(200, 100);
            this.panel1.TabIndex = 0;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // FormSyntacticTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(658, 551);
            this.Controls.Add(this.pBackground);
            this.Controls.Add(this.pOptions);
            this.Name = "FormSyntacticTree";
            this.Text = "Syntactic Analysis";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSyntacticTree_FormClosing);
            this.pOptions.ResumeLayout(false);
            this.pOptions.PerformLayout();
            this.pBackground.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}

	//---------------------------------------------------------------------

	public class STree
	{
		public  string Label;
		/// <summary>
		/// Null for leaves. AddChild creates the list lazily, and the layout and draw methods use
		/// the null test to tell leaves from internal nodes.
		/// </summary>
		private ArrayList Children;

		// Width of the node. depth of the node.
		private int depth, width;
		// Middle position of the node if it is a leaf,
		// Average of children middle position otherwise.
		private int position;
		/// <summary>
		/// Top-left corner; -1 until layout, and Draw skips nodes still at -1.
		/// </summary>
		private int X, Y;
		/// <summary>
		/// Text line height shared by all nodes; ResetEntry sets it before layout.
		/// </summary>
		public  static int LINE;

		private Panel panel;
		private Brush bbrush;
		private Brush fbrush;
		private Brush rbrush;
		private Pen pen;
		private Pen fpen;
		private Font font;
		private Font boldFont;
		private Font largeFont;
		/// <summary>
		/// Next free x for a leaf during ComputeXPosition; it advances by the leaf width plus the
		/// margin.
		/// </summary>
		public  static int currentleftposition;
		private bool displayVariables;

		/// <summary>
		/// Fonts are derived from the panel's font at construction time; largeFont is bold at three
		/// times the size.
		/// </summary>
		public STree(string label, Panel panel1)
		{
			Label = label;
			Children = null;
			X = Y = -1;
			bbrush = new SolidBrush(Color.Black);
			fbrush = new SolidBrush(Color.Blue);
            rbrush = new SolidBrush(Color.Red);
			pen = new Pen(bbrush);
			fpen = new Pen(fbrush);
			panel = panel1;
			font = new Font(panel.Font, FontStyle.Regular);
			boldFont = new Font(panel.Font, FontStyle.Bold);
			largeFont = new Font(panel.Font.FontFamily, (float)(font.Size*3), FontStyle.Bold);
		}

		public void AddChild(STree c)
		{
			if (Children == null)
				Children = new ArrayList();
			Children.Add(c);
		}

		/// <summary>
		/// A leaf has depth 1, and an internal node has 1 + the maximum child depth. Y placement
		/// depends on this value.
		/// </summary>
		public int ComputeDepth()
		{
			if (Children == null)
				depth = 1;
			else
			{
				int max = 0;
				foreach (object childobj in Children)
				{
					if (childobj != null)
					{
						STree child = (STree) childobj;
						int d = child.ComputeDepth();
						if (d > max)
							max = d;
					}
				}
				depth = max+1;
			}
			return depth;
		}

		/// <summary>
		/// Leaves are placed left to right in tree order at the cursor. A parent is centred on the
		/// average of its children's centres. Example: margin 20, cursor 20, leaf widths 30 and 50:
		/// the leaves centre at 35 and 95, the cursor ends at 140, and the parent centre is 65.
		/// </summary>
		public void ComputeXPosition(int margin)
		{
			if (Children == null)
			{
				X = currentleftposition;
				currentleftposition += width+margin;
				position = X + width/2;
			}
			else
			{
				int pos = 0;
				for (int i = 0; i < Children.Count; i++)
				{
					STree child = (STree) Children[i];
					if (child != null)
					{
						child.ComputeXPosition(margin);
						pos += child.position;
					}
				}
				position = pos / Children.Count;
				X = position - width/2;
			}
		}

		public void ComputeYPosition(int panelheight, int height)
		{
			// Leaves (depth 1) sit lowest; each extra level is one height higher.
			Y = panelheight-depth*height;
			if (Children != null)
				foreach (object childobj in Children)
				{
					if (childobj != null)
					{
						STree child = (STree) childobj;
						child.ComputeYPosition(panelheight, height);
					}
				}
		}

		/// <summary>
		/// Leaves starting with '$' are measured by raw label. In lexeme mode, other leaves take
		/// the widest of entry, lemma and category plus features; otherwise they take the entry, or
		/// the lemma when the entry is empty. Internal nodes are measured by their own label only.
		/// </summary>
		public void ComputeWidth(Graphics g, Font f, bool dispLexeme)
		{
			if (Children == null)
			{
				if (Label[0] == '$')
				{
					width = (int) g.MeasureString(Label, f).Width;
				}
				else
				{
					string entry, lemma, category;
					string[] lexSyms;
					Dictionary.ParseLexemeSymbol(Label, out entry, out lemma, out category, out lexSyms);
					if (dispLexeme)
					{
						width = (int) g.MeasureString(entry, f).Width;
						int temp1 = (int) g.MeasureString(lemma, f).Width;
						if (temp1 > width)
							width = temp1;
						int temp2 = (int) g.MeasureString(category+Dictionary.GetRidOfSpecialFeatures(lexSyms), f).Width;
						if (temp2 > width)
							width = temp2;
					}
					else if (entry == "")
						width = (int) g.MeasureString(lemma, f).Width;
					else
						width = (int) g.MeasureString(entry, f).Width;
				}
			}
			else
			{
				width = (int) g.MeasureString(Label, f).Width;
				foreach (object childobj in Children)
				{
					if (childobj != null)
					{
						STree child = (STree) childobj;
						child.ComputeWidth(g, f, dispLexeme);
					}
				}
			}
		}

		/// <summary>
		/// In lexeme mode the box spans Y−LINE/2 to Y+3LINE; otherwise it spans Y−LINE/2 to Y+LINE.
		/// The Draw edges end at the box top.
		/// </summary>
		public void DrawLeaf(Graphics g, bool dispLexeme, Brush brush, Pen pen, string entry, string lemma, string category, string information)
		{
			if (dispLexeme)
			{
				// "WF" leaves show only the entry and lemma, without a category line.
				if (information == "WF")
					if (entry != lemma)
					{
						g.DrawString(entry, font, brush, X, Y + LINE/3);
						g.DrawString(lemma, font, brush, X, Y + LINE*2 - LINE/3);
					}
					else			
						g.DrawString(entry, font, brush, X, Y + LINE);
				else if ((entry != lemma)&&(entry != "")&&(lemma != "SYNTAX"))
				{
					g.DrawString(entry, font, brush, X, Y);
					g.DrawString(lemma, font, brush, X, Y + LINE);
					g.DrawString(category + information, font, brush, X, Y + 2*LINE);
				}
				else
				{
					if (entry != "")
						g.DrawString(entry, font, brush, X, Y + LINE/3);
					else if (lemma != "SYNTAX")
						g.DrawString(lemma, font, brush, X, Y + LINE/3);
					g.DrawString(category + information, font, brush, X, Y + 2*LINE - LINE/3);
				}

				g.DrawLine(pen, X, Y - LINE/2, X + width, Y - LINE/2);
				g.DrawLine(pen, X, Y + 3*LINE, X + width, Y + 3*LINE);
				g.DrawLine(pen, X, Y + 3*LINE, X, Y - LINE/2);
				g.DrawLine(pen, X + width, Y + 3*LINE, X + width, Y - LINE/2);
			}
			else
			{
				if (entry == "")
					g.DrawString(lemma, font, brush, X, Y);
				else
					g.DrawString(entry, font, brush, X, Y);
				g.DrawLine(pen, X, Y - LINE/2, X + width, Y - LINE/2);
				g.DrawLine(pen, X, Y + LINE, X + width, Y + LINE);
				g.DrawLine(pen, X, Y + LINE, X, Y - LINE/2);
				g.DrawLine(pen, X + width, Y + LINE, X + width, Y - LINE/2);
			}
		}

		/// <summary>
		/// Draws the first character large, with the rest as a subscript below it, offset by half
		/// the width of "(".
		/// </summary>
		public void DrawLeafVariable(Graphics g, Brush brush, string label)
		{
			g.DrawString(label[0]+"", largeFont, brush, X, Y);
			if (label.Length > 1)
			{
				int w0 = (int) g.MeasureString("(", largeFont).Width;
				int h0 = (int) g.MeasureString("(", largeFont).Height;
				g.DrawString(label.Substring(1), font, brush, X + w0/2, Y + h0);
			}
		}


		public void Draw(Graphics g, bool dispLexeme, Hashtable bridges)
		{
			if ((X == -1) || (Y == -1)) return;
			if (Children == null)
			{
				// Leaves that are neither variables nor lexical symbols draw nothing.
				if ((Label[0] == '$')&&displayVariables)
					DrawLeafVariable(g, rbrush, Label.Substring(1));
				else if (Dictionary.IsALexicalSymbol(Label))
				{
					string entry, lemma,category;
					string[] lexSyms;
					Dictionary.ParseLexemeSymbol(Label, out entry, out lemma, out category, out lexSyms);
					string information = Dictionary.GetRidOfSpecialFeatures(lexSyms);
					// XREF leaves are drawn in blue. The first XREF property's value keys the
					// bridge, and the leaf's centre x is recorded for panel1_Paint.
					if (information.IndexOf("XREF") != -1)
					{
						information = Dictionary.GetRidOfSpecialFeatures(lexSyms);
						DrawLeaf(g, dispLexeme, fbrush, fpen, entry, lemma, category, information);
						string xrefvalue = null;
						foreach (string lexsym in lexSyms)
						{
							string propertyName, propertyValue;
							Dictionary.GetPropertyNameValue(lexsym, out propertyName, out propertyValue);
							if (propertyName == "XREF")
							{
								xrefvalue = propertyValue;
								break;
							}
						}
						if (xrefvalue != null)
						{
							if (!bridges.ContainsKey(xrefvalue))
								bridges.Add(xrefvalue, new ArrayList());
							((ArrayList)bridges[xrefvalue]).Add(X+width/2);
						}
					}
					else DrawLeaf(g, dispLexeme, bbrush, pen, entry, lemma, category, information);
				}
			}
			else
			{
				if (Label == "")
					g.DrawString("ANNOTATION-HAS-NO-LABEL", boldFont, bbrush, X, Y);
				else if (Label[Label.Length-1] == '>')
					g.DrawString(Label.Substring(0, Label.Length-1), boldFont, bbrush, X, Y);
				else
					g.DrawString(Label, boldFont, bbrush, X, Y);

				foreach (object childobj in Children)
				{
					if (childobj != null)
					{
						STree child = (STree) childobj;
						child.Draw(g, dispLexeme, bridges);
						// '$' leaves get no edge. Each edge runs from the parent's centre one line
						// below its label, diagonally to the child's x three lines lower, then
						// straight down to the child's box top.
						if ((child.Children != null)||
							(child.Label[0] != '$')) 
						{
							if (dispLexeme)
							{
								g.DrawLine(pen, position, Y + LINE, child.position, Y + LINE*4);
								g.DrawLine(pen, child.position, Y + LINE*4, child.position, child.Y - LINE/2);
							}
							else
							{
								g.DrawLine(pen, position, Y + LINE, child.position, Y + LINE*4);
								g.DrawLine(pen, child.position, Y + LINE*4, child.position, child.Y - LINE/2);
							}
						}
					}
				}
			}
		}
	}
}
