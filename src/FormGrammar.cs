/*
 * Draws one graph of a grammar at a time on a scrolling white panel and lets the mouse select its
 * nodes. The combo lists the grammar's graphs in the order of Grammar.Graphs, so its selected
 * index is also the graph's index. Each node k is read from the parallel lists PosX, PosY, Wid,
 * Hei, Labels, Selected and Transitions, and paint, hit testing and scroll sizing all use the same
 * box for it. Modified, the title and the menu states follow edits and the lock type, and FormMain
 * copies those menu states into its own Grammar menu. Closing this window also closes the dialogs
 * stored in its public fields.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormGrammar: the window of a grammar; it draws one graph at a time and selects its nodes
	/// with the mouse (a click selects a node, a shift-click adds or removes one).
	/// </summary>
	public class FormGrammar : Form
	{
		public Grammar			Grammar;
		public string			FullName;
		public Language			Lan;
		/// <summary>
		/// Set as soon as closing starts, before the dependent dialogs are closed.
		/// </summary>
		public bool				BeingClosed;
		/// <summary>
		/// Set by Modify and cleared by Save; UpdateTitle shows it as " (modified)".
		/// </summary>
		public bool				Modified;
		public MenuItem			miShowStructure, miShowContract, miGrammarDebug;
		/// <summary>
		/// These dependent windows are created on demand by FormMain and closed together with this
		/// window in FormGrammar_Closing.
		/// </summary>
		public DialogAlignment	dialogAlignment;
		public FormGenerate		formGenerate;
		public FormTransformation	formTransformation;

		private ComboBox		cbGraphs;
		private Panel			pGraph;
		private ContextMenu		contextMenu;
		private FormMain		formMain;

		//------------------------------------------------------------------
		// FormGrammar.FormGrammar
		//------------------------------------------------------------------
		public FormGrammar(FormMain fm, Grammar grammar)
		{
			InitializeComponent ();
			formMain	= fm;
			MdiParent	= fm;
			Grammar		= grammar;
			FullName	= grammar.FullName;
			Lan			= new Language (grammar.ILanguage);
			pGraph.Font	= (Font) fm.preferences.DFont.Clone ();
			// The combo is filled in the same order as Grammar.Graphs, so CurrentGraph can map an
			// index straight to a graph.
			foreach (Graph g in grammar.Graphs) cbGraphs.Items.Add (g.Name);
			// Setting the index raises SelectedIndexChanged, which sizes the scroll area for the
			// first graph; the grammar needs at least one graph for this line.
			cbGraphs.SelectedIndex = 0;
			UpdateMenus ();
			UpdateTitle ();
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// FormGrammar.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.cbGraphs = new ComboBox ();
			this.pGraph = new Panel ();
			this.contextMenu = new ContextMenu ();
			this.miShowStructure = new MenuItem ("Show Structure");
			this.miShowContract = new MenuItem ("Show Contract");
			this.miGrammarDebug = new MenuItem ("Debug");
			this.SuspendLayout ();
			//
			// cbGraphs
			//
			this.cbGraphs.Dock = DockStyle.Top;
			this.cbGraphs.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbGraphs.SelectedIndexChanged += new EventHandler (this.cbGraphs_SelectedIndexChanged);
			//
			// pGraph
			//
			this.pGraph.AutoScroll = true;
			this.pGraph.BackColor = Color.White;
			this.pGraph.Dock = DockStyle.Fill;
			this.pGraph.ContextMenu = this.contextMenu;
			this.pGraph.Paint += new PaintEventHandler (this.pGraph_Paint);
			this.pGraph.MouseDown += new MouseEventHandler (this.pGraph_MouseDown);
			this.contextMenu.MenuItems.AddRange (new MenuItem[] { this.miShowStructure, this.miShowContract, this.miGrammarDebug });
			//
			// FormGrammar
			//
			this.ClientSize = new Size (700, 420);
			this.Controls.Add (this.pGraph);
			this.Controls.Add (this.cbGraphs);
			this.Name = "FormGrammar";
			this.Closing += new System.ComponentModel.CancelEventHandler (this.FormGrammar_Closing);
			this.ResumeLayout (false);
		}
		#endregion

		//------------------------------------------------------------------
		// FormGrammar.CurrentGraph: the graph shown
		//------------------------------------------------------------------
		public Graph CurrentGraph
		{
			// Returns null while nothing is selected (index -1).
			get { return cbGraphs.SelectedIndex < 0 ? null : (Graph) Grammar.Graphs[cbGraphs.SelectedIndex]; }
		}

		//------------------------------------------------------------------
		// FormGrammar.UpdateMenus: what the grammar's type and lock allow
		//------------------------------------------------------------------
		public void UpdateMenus()
		{
			// LockType 0 means unlocked, as UpdateTitle also shows. FLX grammars get neither
			// contract nor debug, and any lock turns off structure and debug; an unlocked FLX
			// grammar, for example, keeps only Show Structure.
			miShowContract.Enabled = Grammar.GramType != GramType.FLX;
			miGrammarDebug.Enabled = Grammar.GramType != GramType.FLX && Grammar.LockType == 0;
			miShowStructure.Enabled = Grammar.LockType == 0;
		}

		//------------------------------------------------------------------
		// FormGrammar.UpdateTitle
		//------------------------------------------------------------------
		public void UpdateTitle()
		{
			// A locked, modified "a.nog" gives the title "a.nog (locked) (modified)".
			Text = Path.GetFileName (FullName) + (Grammar.LockType != 0 ? " (locked)" : "") + (Modified ? " (modified)" : "");
		}

		//------------------------------------------------------------------
		// FormGrammar.Modify: an edit of the grammar
		//------------------------------------------------------------------
		public void Modify(string label, bool b1, bool b2)
		{
			// Marks the grammar as unsaved, puts that in the title and repaints the graph.
			Modified = true;
			UpdateTitle ();
			pGraph.Invalidate ();
		}

		//------------------------------------------------------------------
		// FormGrammar.Save
		//------------------------------------------------------------------
		public void Save()
		{
			Grammar.Save (FullName);
			// The flag is cleared only after Grammar.Save returns, so it stays set if the save
			// throws.
			Modified = false;
			UpdateTitle ();
		}

		//------------------------------------------------------------------
		// FormGrammar.pGraph_Paint: the grid, the transitions, then each node's box and label
		//------------------------------------------------------------------
		private void pGraph_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Graph graph = CurrentGraph;
			if (graph == null) return;
			// Lock type 1 hides the graph entirely; other non-zero lock types, such as 2 from
			// FormMain's lock dialog, are still drawn.
			if (Grammar.LockType == 1)
			{
				g.DrawString ("This grammar is locked", pGraph.Font, Brushes.Gray, 20, 20);
				return;
			}
			// AutoScrollPosition is negative once the panel has scrolled, so adding it to every
			// coordinate shifts the drawing up and left.
			Point o = pGraph.AutoScrollPosition;
			if (Grammar.DispGrid)
				for (int x = 0; x < pGraph.Width; x += 20)
					for (int y = 0; y < pGraph.Height; y += 20)
						g.FillRectangle (Brushes.LightGray, x + o.X % 20, y + o.Y % 20, 1, 1);
			// Each transition runs from the middle of node k's right edge (PosX + Wid, PosY) to
			// the middle of node t's left edge (PosX, PosY).
			for (int k = 0; k < graph.Labels.Count; k++)
				foreach (int t in (ArrayList) graph.Transitions[k])
					g.DrawLine (Pens.Black, o.X + (int) graph.PosX[k] + (int) graph.Wid[k], o.Y + (int) graph.PosY[k],
						o.X + (int) graph.PosX[t], o.Y + (int) graph.PosY[t]);
			for (int k = 0; k < graph.Labels.Count; k++)
			{
				// The box is centred vertically on PosY and is 2 * Hei high; PosY 100 and Hei 15
				// give a box from y 85 to y 115.
				Rectangle r = new Rectangle (o.X + (int) graph.PosX[k], o.Y + (int) graph.PosY[k] - (int) graph.Hei[k],
					(int) graph.Wid[k], 2 * (int) graph.Hei[k]);
				g.FillRectangle ((bool) graph.Selected[k] ? Brushes.LightSkyBlue : Brushes.White, r);
				// Nodes 0 and 1 are outlined in blue and show the fixed marks ">" and "[]"; every
				// other node shows each alternative of its label on a separate line.
				g.DrawRectangle (k < 2 ? Pens.Blue : Pens.Black, r);
				string[] lines = Graph.Alternatives ((string) graph.Labels[k]);
				string text = k == 0 ? ">" : k == 1 ? "[]" : String.Join ("\n", lines);
				g.DrawString (text, pGraph.Font, Brushes.Black, r.X + 3, r.Y + 1);
			}
		}

		//------------------------------------------------------------------
		// FormGrammar.pGraph_MouseDown: selects the node under the mouse
		//------------------------------------------------------------------
		private void pGraph_MouseDown(object sender, MouseEventArgs e)
		{
			Graph graph = CurrentGraph;
			if (graph == null || e.Button != MouseButtons.Left) return;
			// Subtracting the scroll offset turns panel coordinates back into graph coordinates,
			// which undoes the shift used in painting.
			int x = e.X - pGraph.AutoScrollPosition.X, y = e.Y - pGraph.AutoScrollPosition.Y;
			int hit = -1;
			// The test uses the same inclusive box as painting and does not stop at the first hit,
			// so among overlapping nodes the last one, which is drawn on top, wins.
			for (int k = 0; k < graph.Labels.Count; k++)
				if (x >= (int) graph.PosX[k] && x <= (int) graph.PosX[k] + (int) graph.Wid[k]
					&& y >= (int) graph.PosY[k] - (int) graph.Hei[k] && y <= (int) graph.PosY[k] + (int) graph.Hei[k])
					hit = k;
			// Control.ModifierKeys reads the keyboard state at the moment the button goes down.
			bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
			for (int k = 0; k < graph.Selected.Count; k++)
			{
				// A plain click selects only the hit node, so a click on empty space clears every
				// selection. A shift-click toggles the hit node and keeps the others, so
				// shift-clicking a selected node deselects it.
				if (k == hit) graph.Selected[k] = !shift || !(bool) graph.Selected[k];
				else if (!shift) graph.Selected[k] = false;
			}
			pGraph.Invalidate ();
		}

		//------------------------------------------------------------------
		// FormGrammar.cbGraphs_SelectedIndexChanged
		//------------------------------------------------------------------
		private void cbGraphs_SelectedIndexChanged(object sender, EventArgs e)
		{
			Graph graph = CurrentGraph;
			int w = 0, h = 0;
			// The scroll area reaches the furthest right and bottom edges plus a 20-pixel margin;
			// a node at PosX 500 with Wid 80 makes the width at least 600.
			for (int k = 0; k < graph.Labels.Count; k++)
			{
				w = Math.Max (w, (int) graph.PosX[k] + (int) graph.Wid[k] + 20);
				h = Math.Max (h, (int) graph.PosY[k] + (int) graph.Hei[k] + 20);
			}
			pGraph.AutoScrollMinSize = new Size (w, h);
			pGraph.Invalidate ();
		}

		//------------------------------------------------------------------
		// FormGrammar.FormGrammar_Closing: closes the windows that depend on it
		//------------------------------------------------------------------
		private void FormGrammar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			BeingClosed = true;
			if (dialogAlignment != null) dialogAlignment.Close ();
			if (formGenerate != null) formGenerate.Close ();
			if (formTransformation != null) formTransformation.Close ();
		}
	}
}
