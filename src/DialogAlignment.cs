/*
 * A small always-on-top window that aligns the selected nodes of the grammar editor's current
 * graph and turns its grid on or off. Each alignment handler first checks that the grammar form is
 * shown and has a current graph. It then scans that graph's parallel Selected, PosX, PosY, Wid and
 * Hei lists to find a reference coordinate over the selected nodes, moves those nodes to it, and
 * calls formGrammar.Modify with a description that includes the node count. Close only hides the
 * window, so the same instance can be shown again. Entering and leaving the window shows and hides
 * the main form's grammar menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// Summary description for DialogAlignment.
	/// </summary>
	public class DialogAlignment : Form
	{
		private System.Windows.Forms.GroupBox	groupBox1;
		private System.Windows.Forms.GroupBox	groupBox2;
		private System.Windows.Forms.CheckBox	cbGrid;
		private System.Windows.Forms.Button		bOk;
		private System.Windows.Forms.Panel		panel1;
		private System.Windows.Forms.Button		bHTop;
		private System.Windows.Forms.Button		bHCenter;
		private System.Windows.Forms.Button		bHBottom;
		private System.Windows.Forms.Panel		panel2;
		private System.Windows.Forms.Button		bVLeft;
		private System.Windows.Forms.Button		bVCenter;
		private System.Windows.Forms.Button		bVRight;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container			components;

		/// <summary>
		/// Used only to reach the main form's grammar menu items on Enter and Leave.
		/// </summary>
		FormMain	formMain;
		/// <summary>
		/// Public so the dialog can be pointed at the active grammar form; every handler returns
		/// early if it is null or hidden.
		/// </summary>
		public FormGrammar	formGrammar;
		/// <summary>
		/// Number of nodes moved by the last alignment, used in the Modify description.
		/// </summary>
		int nbofnodesaligned;

		//--------------------------------------------------------------------
		// InitializeComponent
		//--------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.bHBottom = new System.Windows.Forms.Button();
			this.bHCenter = new System.Windows.Forms.Button();
			this.bHTop = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.bVRight = new System.Windows.Forms.Button();
			this.bVCenter = new System.Windows.Forms.Button();
			this.bVLeft = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.cbGrid = new System.Windows.Forms.CheckBox();
			this.bOk = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.bHBottom,
																					 this.bHCenter,
																					 this.bHTop,
																					 this.panel1});
			this.groupBox1.Location = new System.Drawing.Point(7, 7);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(253, 76);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Horizontal";
			// 
			// bHBottom
			// 
			this.bHBottom.BackColor = System.Drawing.SystemColors.ControlDark;
			this.bHBottom.Location = new System.Drawing.Point(167, 5);
			this.bHBottom.Name = "bHBottom";
			this.bHBottom.Size = new System.Drawing.Size(62, 30);
			this.bHBottom.TabIndex = 5;
			this.bHBottom.Text = "Bottom";
			this.bHBottom.UseVisualStyleBackColor = false;
			this.bHBottom.Click += new System.EventHandler(this.bHBottom_Click);
			// 
			// bHCenter
			// 
			this.bHCenter.BackColor = System.Drawing.SystemColors.ControlDark;
			this.bHCenter.Location = new System.Drawing.Point(93, 19);
			this.bHCenter.Name = "bHCenter";
			this.bHCenter.Size = new System.Drawing.Size(63, 40);
			this.bHCenter.TabIndex = 3;
			this.bHCenter.Text = "Center";
			this.bHCenter.UseVisualStyleBackColor = false;
			this.bHCenter.Click += new System.EventHandler(this.bHCenter_Click);
			// 
			// bHTop
			// 
			this.bHTop.BackColor = System.Drawing.SystemColors.ControlDark;
			this.bHTop.Location = new System.Drawing.Point(20, 42);
			this.bHTop.Name = "bHTop";
			this.bHTop.Size = new System.Drawing.Size(62, 28);
			this.bHTop.TabIndex = 1;
			this.bHTop.Text = "Top";
			this.bHTop.UseVisualStyleBackColor = false;
			this.bHTop.Click += new System.EventHandler(this.bHTop_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Location = new System.Drawing.Point(7, 35);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(233, 7);
			this.panel1.TabIndex = 0;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.bVRight,
																					 this.bVCenter,
																					 this.bVLeft,
																					 this.panel2});
			this.groupBox2.Location = new System.Drawing.Point(7, 90);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(153, 153);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Vertical";
			// 
			// bVRight
			// 
			this.bVRight.BackColor = System.Drawing.SystemColors.ControlDark;
			this.bVRight.Location = new System.Drawing.Point(13, 104);
			this.bVRight.Name = "bVRight";
			this.bVRight.Size = new System.Drawing.Size(63, 32);
			this.bVRight.TabIndex = 3;
			this.bVRight.Text = "Right";
			this.bVRight.UseVisualStyleBackColor = false;
			this.bVRight.Click += new System.EventHandler(this.bVRight_Click);
			// 
			// bVCenter
			// 
			this.bVCenter.BackColor = System.Drawing.SystemColors.ControlDark;
			this.bVCenter.Location = new System.Drawing.Point(47, 61);
			this.bVCenter.Name = "bVCenter";
			this.bVCenter.Size = new System.Drawing.Size(62, 29);
			this.bVCenter.TabIndex = 2;
			this.bVCenter.Text = "Center";
			this.bVCenter.UseVisualStyleBackColor = false;
			this.bVCenter.Click += new System.EventHandler(this.bVCenter_Click);
			// 
			// bVLeft
			// 
			this.bVLeft.BackColor = System.Drawing.SystemColors.ControlDark;
			this.bVLeft.Location = new System.Drawing.Point(80, 24);
			this.bVLeft.Name = "bVLeft";
			this.bVLeft.Size = new System.Drawing.Size(62, 31);
			this.bVLeft.TabIndex = 1;
			this.bVLeft.Text = "Left";
			this.bVLeft.UseVisualStyleBackColor = false;
			this.bVLeft.Click += new System.EventHandler(this.bVLeft_Click);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel2.Location = new System.Drawing.Point(73, 21);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(7, 118);
			this.panel2.TabIndex = 0;
			// 
			// cbGrid
			// 
			this.cbGrid.Location = new System.Drawing.Point(167, 188);
			this.cbGrid.Name = "cbGrid";
			this.cbGrid.Size = new System.Drawing.Size(86, 21);
			this.cbGrid.TabIndex = 2;
			this.cbGrid.Text = "Use Grid";
			this.cbGrid.CheckedChanged += new System.EventHandler(this.cbGrid_CheckedChanged);
			// 
			// bOk
			// 
			this.bOk.Location = new System.Drawing.Point(167, 215);
			this.bOk.Name = "bOk";
			this.bOk.Size = new System.Drawing.Size(86, 20);
			this.bOk.TabIndex = 3;
			this.bOk.Text = "Close";
			this.bOk.Click += new System.EventHandler(this.bOk_Click);
			// 
			// DialogAlignment
			// 
			this.ClientSize = new System.Drawing.Size(264, 247);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bOk,
																		  this.cbGrid,
																		  this.groupBox2,
																		  this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogAlignment";
			this.Text = "Alignment";
			this.TopMost = true;
			this.Enter += new System.EventHandler(this.DialogAlignment_Enter);
			this.Leave += new System.EventHandler(this.DialogAlignment_Leave);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		//--------------------------------------------------------------------
		// Dispose
		//--------------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		////////////////////////////////////////////////////////////
		// DIALOGALIGNMENT
		////////////////////////////////////////////////////////////

		//--------------------------------------------------------
		// DialogAlignment constructor
		//--------------------------------------------------------
		public DialogAlignment (FormMain fm, FormGrammar fg)
		{
			InitializeComponent();
			formMain	= fm;
			formGrammar	= fg;
		}

		//////////////////////////////////////////
		// DIALOGALIGNMENT.ALIGN HORIZONTAL
		//////////////////////////////////////////

		private void bHBottom_Click(object sender, System.EventArgs e)
		{
			if (formGrammar==null || formGrammar.Visible==false)
			{
				return;
			}
			Graph g	= formGrammar.CurrentGraph;
			if (g==null)
			{
				return;
			}

			// Finds the largest PosY + Hei over the selected nodes, then sets each selected PosY
			// so that PosY + Hei equals it. For example, (PosY, Hei) pairs (100, 20) and (130, 30)
			// give max 160 and new PosY values 140 and 130. With nothing selected, no node moves
			// and the count is 0.
			int max = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					int m = (int) g.PosY [k] + (int) g.Hei [k];
					if (max<m)
					{
						max = m;
					}
				}
			}
			nbofnodesaligned = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					nbofnodesaligned++;
					g.PosY [k] = max - (int) g.Hei [k];
				}
			}

			formGrammar.Modify ("bottom-align "+nbofnodesaligned+" nodes", false, false);
		}

		//--------------------------------------------------------------------
		// DialogAlignment.bHTop_Click
		//--------------------------------------------------------------------
		private void bHTop_Click(object sender, System.EventArgs e)
		{
			if (formGrammar==null || formGrammar.Visible==false)
			{
				return;
			}
			Graph g	= formGrammar.CurrentGraph;
			if (g==null)
			{
				return;
			}

			// Finds the smallest PosY - Hei over the selected nodes and sets each PosY to that
			// value plus the node's Hei, so all selected nodes share the same PosY - Hei. For
			// example, (100, 20) and (130, 30) give min 80 and new PosY values 100 and 110.
			int min = 999999999;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					int m = (int) g.PosY [k] - (int) g.Hei [k];
					if (min > m)
					{
						min = m;
					}
				}
			}
			nbofnodesaligned = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					nbofnodesaligned++;
					g.PosY [k] = min + (int) g.Hei [k];
				}
			}

			formGrammar.Modify ("top-align "+nbofnodesaligned+" nodes", false, false);
		}

		//--------------------------------------------------------------------
		// DialogAlignment.bHCenter_Click
		//--------------------------------------------------------------------
		private void bHCenter_Click(object sender, System.EventArgs e)
		{
			if (formGrammar==null || formGrammar.Visible==false)
			{
				return;
			}
			Graph g	= formGrammar.CurrentGraph;
			if (g==null)
			{
				return;
			}

			int cum	= 0;
			int nselected	= 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					int y = (int) g.PosY [k];
					cum += y;
					nselected++;
				}
			}
			// With fewer than two selected nodes, the graph is unchanged and no modification is
			// recorded. Otherwise every selected PosY becomes the integer average, so 100 and 131
			// both become 115.
			if (nselected<2)
			{
				return;
			}
			cum /= nselected;
			nbofnodesaligned = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					nbofnodesaligned++;
					g.PosY [k] = cum;
				}
			}

			formGrammar.Modify ("horizontal-align "+nbofnodesaligned+" nodes", false, false);
		}

		//////////////////////////////////////////
		// DIALOGALIGNMENT.ALIGN VERTICAL
		//////////////////////////////////////////

		//--------------------------------------------------------------------
		// DialogAlignment.bVLeft_Click
		//--------------------------------------------------------------------
		private void bVLeft_Click(object sender, System.EventArgs e)
		{
			if (formGrammar==null || formGrammar.Visible==false)
			{
				return;
			}
			Graph g	= formGrammar.CurrentGraph;
			if (g==null)
			{
				return;
			}

			// Moves every selected node to the smallest PosX among them; widths play no part.
			int min = 999999999;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					int m = (int) g.PosX [k];
					if (min > m)
					{
						min = m;
					}
				}
			}
			nbofnodesaligned = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					nbofnodesaligned++;
					g.PosX [k] = min;
				}
			}

			formGrammar.Modify ("left-align "+nbofnodesaligned+" nodes", false, false);
		}

		//--------------------------------------------------------------------
		// DialogAlignment.bVRight_Click
		//--------------------------------------------------------------------
		private void bVRight_Click(object sender, System.EventArgs e)
		{
			if (formGrammar==null || formGrammar.Visible==false)
			{
				return;
			}
			Graph g	= formGrammar.CurrentGraph;
			if (g==null)
			{
				return;
			}

			// Right edges are PosX + Wid, and each selected node is shifted so its right edge
			// meets the largest one. For example, (PosX, Wid) pairs (10, 50) and (40, 60) give max
			// 100 and new PosX values 50 and 40.
			int max = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					int m = (int) g.PosX [k] + (int) g.Wid [k];
					if (max<m)
					{
						max = m;
					}
				}
			}
			nbofnodesaligned = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					nbofnodesaligned++;
					g.PosX [k] = max - (int) g.Wid [k];
				}
			}

			formGrammar.Modify ("right-align "+nbofnodesaligned+" nodes", false, false);
		}

		//--------------------------------------------------------------------
		// DialogAlignment.bVCenter_Click
		//--------------------------------------------------------------------
		private void bVCenter_Click(object sender, System.EventArgs e)
		{
			if (formGrammar==null || formGrammar.Visible==false)
			{
				return;
			}
			Graph g	= formGrammar.CurrentGraph;
			if (g==null)
			{
				return;
			}

			int cum	= 0;
			int nselected	= 0;
			nbofnodesaligned = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					nbofnodesaligned++;
					nselected++;
					// A node's center is PosX plus half its width, truncated, so PosX 10 and Wid
					// 31 give 25.
					int x = (int) g.PosX [k] + (int) ((int) g.Wid [k]/2.0);
					cum += x;
				}
			}
			if (nselected<2)
			{
				return;
			}
			// Integer average of the centers. Each PosX is then set so the node's center lands on
			// it: centers 25 and 60 give 42, and the node of width 31 moves to PosX 27.
			cum /= nselected;
			nbofnodesaligned = 0;
			for (int k=0; k<g.Selected.Count; k++)
			{
				if ((bool) g.Selected [k])
				{
					nbofnodesaligned++;
					g.PosX [k] = cum - (int) ((int) g.Wid [k]/2.0);
				}
			}

			formGrammar.Modify ("vertical-align "+nbofnodesaligned+" nodes", false, false);
		}

		//--------------------------------------------------------------------
		// DialogAlignment.bOk_Click
		//--------------------------------------------------------------------
		private void bOk_Click(object sender, System.EventArgs e)
		{
			// Hides instead of closing, so the dialog and its checkbox state are kept for reuse.
			Hide ();
		}

		//--------------------------------------------------------------------
		// DialogAlignment.cbGrid_CheckedChanged
		//--------------------------------------------------------------------
		private void cbGrid_CheckedChanged(object sender, System.EventArgs e)
		{
			if (formGrammar==null || formGrammar.Visible==false)
			{
				return;
			}
			Grammar g = formGrammar.Grammar;
			if (g==null)
			{
				return;
			}
			Graph graph	= formGrammar.CurrentGraph;
			if (graph==null)
			{
				return;
			}

			// The grid flag lives on the Grammar, while snapping moves only the current graph's
			// nodes.
			g.DispGrid = cbGrid.Checked;
			// Nodes snap to the grid only when it is turned on, as a recorded modification.
			if (g.DispGrid)
			{
				for (int i = 0; i<graph.PosX.Count; ++i)
				{
					// Integer division rounds each coordinate toward zero to a multiple of 20, so
					// 47 becomes 40 and -47 becomes -40.
					graph.PosX [i]	= (int) graph.PosX [i] / 20 * 20;
					graph.PosY [i]	= (int) graph.PosY [i] / 20 * 20;
				}
				formGrammar.Modify ("snap to grid", false, false); //2003-01-19
			}
			// Refreshes in both cases, so turning the grid off is redrawn as well.
			formGrammar.Refresh ();
		}

		//------------------------------------------------------------------
		// DialogAlignment.DialogAlignment_Enter
		//------------------------------------------------------------------
		private void DialogAlignment_Enter(object sender, System.EventArgs e)
		{
			formMain.GrammarMenu.Visible = true; // Nooj v3.feb27'08
			// Contract display needs a loaded grammar whose type is not FLX, debugging also needs
			// LockType 0, and structure display needs only LockType 0. Each flag is set on the
			// matching item of both forms.
			formMain.miGrammarShowContract.Enabled = formGrammar.miShowContract.Enabled = 
				(formGrammar.Grammar!=null && formGrammar.Grammar.GramType!=GramType.FLX);
			formMain.miGrammarDebug.Enabled        = formGrammar.miGrammarDebug.Enabled =
				(formGrammar.Grammar!=null && formGrammar.Grammar.GramType!=GramType.FLX && 
				formGrammar.Grammar.LockType==0);
            formMain.miGrammarShowStructure.Enabled = formGrammar.miShowStructure.Enabled =
                (formGrammar.Grammar != null && formGrammar.Grammar.LockType == 0);
		}

		/// <summary>
		/// Hides the grammar menu that Enter showed.
		/// </summary>
		private void DialogAlignment_Leave(object sender, System.EventArgs e)
		{	
			formMain.GrammarMenu.Visible = false; // Nooj v3.feb27'08
		}
	}
}
