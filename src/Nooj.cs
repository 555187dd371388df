/*
 * Supplies ListView comparers that sort a column as text, as integers or as priority labels, and a
 * graph that lays annotations out as position columns joined by labelled arrows on a WinForms
 * panel. TuGraph collects columns and transitions through AddTransition; ComputeDrawing then
 * orders the columns by position, widens the spacing until labels fit, orders each row's
 * transitions, assigns arrow heights and resizes the panel. Draw, ComputeCurrentFrameX,
 * ComputeXYcoord and GetSelectedAnnotation read the rank arrays that ComputeDrawing builds, so
 * ComputeDrawing has to run again after any AddTransition, and while stateNumber is null those
 * methods return early. ComputeXYcoord reads the CurrentFrameX left by the last
 * ComputeCurrentFrameX, and Draw reads the ycoord it leaves to pick the highlighted arrow.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace Nooj
{
	/// <summary>
	/// this class allows to sort a list of dictionary entries, as well as their numeric attributes,
	/// or the priority label.
	/// </summary>
	public class ColumnTextSorter : IComparer {
		/// <summary>
		/// Index of the ListView sub-item to compare; sub-item 0 is the item's own text. It is read
		/// on every comparison, so it must be set before sorting and must exist on every item.
		/// </summary>
		public int CurrentColumn;

	    /// <summary>
	    /// String.Compare uses the current culture, so the order is alphabetical and not numeric:
	    /// "10" sorts before "9". Both arguments must be ListViewItems or the casts throw.
	    /// </summary>
	    public int Compare(Object x, Object y) {
			ListViewItem item1 = (ListViewItem)x;
			ListViewItem item2 = (ListViewItem)y;
			return String.Compare(item1.SubItems[CurrentColumn].Text, item2.SubItems[CurrentColumn].Text);
	    }
	}
	/// <summary>
	/// Orders a column numerically, largest first.
	/// </summary>
	public class ColumnNDescSorter : IComparer {
		public int CurrentColumn;
	    public int Compare(Object x, Object y) {
			// x and y are read in swapped order, so the ascending test below gives a descending
			// sort: for x=3 and y=7 it compares 7 with 3 and returns 1, which puts 3 after 7.
			ListViewItem item1 = (ListViewItem)y;
			ListViewItem item2 = (ListViewItem)x;
			string s1 = item1.SubItems[CurrentColumn].Text;
			string s2 = item2.SubItems[CurrentColumn].Text;
			int s1int;
			// Any text that Int32.Parse rejects, such as an empty cell, "12a" or a value beyond
			// the int range, counts as 0 and ties with a real 0.
			try {
				s1int = Int32.Parse(s1);
			} catch {
				s1int = 0;
			}
			int s2int;
			try {
				s2int = Int32.Parse(s2);
			} catch {
				s2int = 0;
			}
			// The values are compared instead of returning s1int - s2int, which could overflow for
			// far-apart values such as int.MinValue and int.MaxValue.
			if (s1int<s2int) return -1;
			if (s1int==s2int) return 0;
			return 1;
	    }
	}
	/// <summary>
	/// Same numeric comparison as the descending sorter, but x and y keep their natural order, so
	/// the smallest comes first; unparsable cells count as 0 and sort among the zeros.
	/// </summary>
	public class ColumnNAscSorter : IComparer {
		public int CurrentColumn;
	    public int Compare(Object x, Object y) {
			ListViewItem item1 = (ListViewItem)x;
			ListViewItem item2 = (ListViewItem)y;
			string s1 = item1.SubItems[CurrentColumn].Text;
			string s2 = item2.SubItems[CurrentColumn].Text;
			int s1int;
			try {
				s1int = Int32.Parse(s1);
			} catch {
				s1int = 0;
			}
			int s2int;
			try {
				s2int = Int32.Parse(s2);
			} catch {
				s2int = 0;
			}
			if (s1int<s2int) return -1;
			if (s1int==s2int) return 0;
			return 1;
	    }
	}
	/// <summary>
	/// Orders labels made of one letter followed by a number. Labels starting with H are negated,
	/// so they come first with larger numbers earlier; other letters keep the number, and empty
	/// cells take 999. Example: H5 → -5, H1 → -1, L2 → 2, empty → 999, giving the order H5, H1, L2,
	/// empty.
	/// </summary>
	public class ColumnPrioritySorter : IComparer {
		public int CurrentColumn;
	    public int Compare(Object x, Object y) {
			ListViewItem item1 = (ListViewItem)x;
			ListViewItem item2 = (ListViewItem)y;
			string s1 = item1.SubItems[CurrentColumn].Text;
			string s2 = item2.SubItems[CurrentColumn].Text;
			int s1int;
			// An empty cell is handled before s1[0] is read, because indexing an empty string
			// throws.
			if (s1== "") {
				s1int = 999;
			} else {
				try {
					// Only the text after the first character is parsed. A lone "H" or a tail that
					// is not a number gives 0, and -0 stays 0, so it ties with any other label
					// that parses to 0.
					s1int = Int32.Parse(s1.Substring(1));
				} catch {
					s1int = 0;
				}
				// Only an upper-case H is negated; any other first character, including 'h', keeps
				// the parsed number positive.
				if (s1[0]=='H') s1int = -s1int;
			}
			int s2int;
			if (s2== "") {
				s2int = 999;
			} else {
				try {
					s2int = Int32.Parse(s2.Substring(1));
				} catch {
					s2int = 0;
				}
				if (s2[0]=='H') s2int = -s2int;
			}
			if (s1int<s2int) return -1;
			if (s1int==s2int) return 0;
			return 1;
	    }
	}

	/// <summary>
	/// cell of a given state, that describes a transition X --> Y
	/// </summary>
	internal class TransCell {
		/// <summary>
		/// Stores the pair as given. AddTransition passes a row index of TuGraph.stPositions as
		/// dst, not a text position, so readers map dest through stPositions or colNumber.
		/// </summary>
		internal TransCell(int tokenid, int dst) {
			tokenId = tokenid;
			dest = dst;
		}

		/// <summary>
		/// // reference to the transition label (an annotation address)
		/// </summary>
		internal int tokenId;
		/// <summary>
		/// // position of the destination of the annotation
		/// </summary>
		internal int dest;
	}

	/// <summary>
	/// maintain a list of columns (i.e. sorted list of positions) and a list of
	/// transitions relating columns
	/// a transition is identified by the position of its destination
	/// </summary>
	internal class TuGraph {
		/// <summary>
		/// Both lists start empty and stay parallel: row r of transitions holds the outgoing cells
		/// of the column whose position is stPositions[r].
		/// </summary>
		internal TuGraph() {
			stPositions = new ArrayList();
			transitions = new ArrayList();
		}

		/// <summary>
		/// creates a printable string of the graph
		/// </summary>
		/// <returns>string</returns>
		internal string ToMyString() 
		{
			// Prints one line per row in insertion order, not sorted order, for example "State 0
			// (1200) :=3=>1," where 3 is the token index and 1 is the destination row, not a
			// position.
			StringBuilder sb = new StringBuilder();
			for (int i=0; i<stPositions.Count; i++) {
				int pos = (int)stPositions[i];
				sb.Append("State " + i.ToString() + " (" + pos.ToString() + ") :");
				ArrayList tr = (ArrayList)transitions[i];
				for (int j=0; j<tr.Count; j++) {
					TransCell cell = (TransCell)tr[j];
					sb.Append("=" + cell.tokenId.ToString() +
						"=>" + cell.dest.ToString() + ",");
				}
				sb.Append("\n");
			}
			return sb.ToString();
		}

		/// <summary>
		/// // update the graph description by adding a transition
		/// </summary>
		/// <param name="strtpos"> // position of the annotation's beginning</param>
		/// <param name="tokenId"> // tokenid of this annotation's address tag</param>
		/// <param name="destpos">// position of the annotation's end </param>
		internal void AddTransition(int strtpos, int tokenId, int destpos) {
			int rowbeg;
			int rowend;
			int i;

            // find the position of the start of the annotation, and create a new row for it
			i = -1;
			// A linear search, so each call costs time in proportion to the number of columns.
			// Positions stay unique in stPositions because a row is added only when none matches.
			for (int p=0; p<stPositions.Count; p++) {
				if ((int)stPositions[p] == strtpos) {
					i = p;
					break;
				}
			}
			if (i < 0) {
				// ArrayList.Add returns the new index, which is also the index of the empty
				// transition list added next, so both lists stay aligned.
				rowbeg = stPositions.Add(strtpos);
				transitions.Add(new ArrayList());
			} else {
				rowbeg = i;
			}
            // find the position of the end of the annotation, and create a new row for it
			i = -1;
			// When destpos equals strtpos, this finds the row just found or created and gives a
			// transition from a column to itself.
			for (int p=0; p<stPositions.Count; p++) {
				if ((int)stPositions[p] == destpos) {
					i = p;
					break;
				}
			}
			if (i < 0) {
				rowend = stPositions.Add(destpos);
				transitions.Add(new ArrayList());
			} else {
				rowend = i;
			}
            // add the transition tokenId --> destpos to the row of the annotation start
			ArrayList vec = (ArrayList)transitions[rowbeg];
			// The cell stores rowend, the destination's row index, rather than destpos.
			TransCell cell = new TransCell(tokenId, rowend);
			bool redundant = false;
			// A repeated (tokenId, destination) pair from the same start is dropped, so a second
			// call with the same arguments leaves the graph unchanged.
			foreach (TransCell c in vec) {
				if (cell.tokenId == c.tokenId &&
					cell.dest == c.dest) {
					redundant = true;
				break;
				}
			}
			if (!redundant) vec.Add(cell);
		}

        /// <summary>
        /// computes the x and y coordinate of the commentary
        /// </summary>
        /// <param name="mftpanel"></param>
        /// <param name="mftbackpanel"></param>
        /// <param name="selectedAnnotationAddressL"></param>
        /// <param name="y"></param>
        internal void ComputeXYcoord(Panel mftpanel, Panel mftbackpanel,
            int selectedAnnotationAddressL, int y)
        {
            // Without a matching column, xcoord stays at the panel's leading edge: 0 for
            // left-to-right, width-1 for right-to-left.
            xcoord = 0;
            if (mftpanel.RightToLeft == RightToLeft.Yes)
            {
                xcoord = mftpanel.Size.Width - 1;
            }
            // Snaps y onto the arrow heights Draw uses, 50, 90, 130 and so on, each 10 more than a
            // multiple of 40. Integer division maps y from 20 to 59 to 50, 60 to 99 to 90, and 100
            // to 139 to 130; Draw marks an arrow as selected only when its height equals ycoord.
            ycoord = 10 + ((y + 20) / 40) * 40;
            // ycoord is set even when there are no columns; only the x search is skipped.
            if (stateNumber == null) return;
            // i is a sort rank: stateNumber[i] gives its row, and x[i] gives the column's x in
            // graph coordinates.
            for (int i = 0; i < stateNumber.Length; i++)
            {
                int linenr = stateNumber[i];
                int crtpos = (int)stPositions[linenr];
                int crtx;
                if (mftpanel.RightToLeft == RightToLeft.Yes)
                {
                    // In right-to-left mode the graph is mirrored, so a column's x is measured
                    // back from the panel's right edge.
                    crtx = mftpanel.Width - x[i];
                }
                else
                {
                    crtx = x[i];
                }
                if (crtpos == selectedAnnotationAddressL)
                {
                    // Converts the column to frame coordinates. Example in left-to-right: a column
                    // at graph x 530 with CurrentFrameX 400 lands at 130; a negative result is
                    // clamped to 0.
                    if (mftpanel.RightToLeft == RightToLeft.Yes)
                    {
                        xcoord = crtx + (CurrentFrameX - mftpanel.Size.Width);
                    }
                    else
                    {
                        xcoord = crtx - CurrentFrameX;
                    }
                    if (xcoord < 0) xcoord = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// computes the x coordinate of the frame to be displayed
        /// </summary>
        /// <param name="selectedAnnotationAddressL"></param>
        /// <param name="mftpanel"></param>
        internal void ComputeCurrentFrameX(int selectedAnnotationAddressL,
            Panel mftpanel)
        {
            // Frame 0 is used when there are no columns or when no column matches the selected
            // address.
            CurrentFrameX = 0;
            if (stateNumber == null) return;
            // The loop does not stop at a match; positions are unique in stPositions, so at most
            // one column matches.
            for (int i = 0; i < stateNumber.Length; i++)
            {
                int linenr = stateNumber[i];
                int crtpos = (int)stPositions[linenr];
                int crtx;
                if (mftpanel.RightToLeft == RightToLeft.Yes)
                {
                    crtx = mftpanel.Width - x[i];
                }
                else
                {
                    crtx = x[i];
                }
                if (crtpos == selectedAnnotationAddressL)
                {
                    // The frame moves in steps of half the panel width. Left-to-right rounds down:
                    // with a panel 400 wide, halfsize is 200 and crtx 530 gives 400, so the column
                    // falls in [400, 800). Right-to-left rounds up to the next multiple: crtx 530
                    // gives 600 and crtx 400 gives 400.
                    int halfsize = mftpanel.Size.Width / 2;
                    if (mftpanel.RightToLeft == RightToLeft.Yes)
                    {
                        CurrentFrameX = ((crtx - 1) / halfsize + 1) * halfsize;
                    }
                    else
                    {
                        CurrentFrameX = (crtx / halfsize) * halfsize;
                    }
                }
            }
        }

        /// <summary>
        /// sort the columns by increasing position : and computes transitions
        /// </summary>
        /// <param name="annotations"></param>
        /// <param name="mftpanel"></param>
        /// <param name="g"></param>
        internal void ComputeDrawing(ArrayList annotations, Panel mftpanel, Graphics g)
        {
        	// The same font is used to measure labels here and to draw them in Draw.
        	font = mftpanel.Font;
            // The pens, brushes and font of the previous pass are released before being replaced.
            if (pen != null)
            {
                // All seven drawing objects are created together below, so a non-null pen means
                // every one of them exists.
                pen.Dispose(); brush.Dispose(); pen_sel.Dispose(); brush_sel.Dispose();
                pen_col.Dispose(); font_col.Dispose(); brush_col.Dispose();
            }
            pen = new Pen(System.Drawing.Color.Black, 1);
            brush = new SolidBrush(System.Drawing.Color.Black);
            pen_sel = new Pen(System.Drawing.Color.Red, 5);
            brush_sel = new SolidBrush(System.Drawing.Color.Red);
            pen_col = new Pen(System.Drawing.Color.Gray, 2);
            // font_col keeps the panel's typeface at size 8, for the position captions above the
            // columns.
            font_col = new System.Drawing.Font(mftpanel.Font.Name, 8);
            brush_col = new SolidBrush(System.Drawing.Color.Blue);

            int nbcols = stPositions.Count;
            // With no columns, stateNumber becomes null, which Draw, GetSelectedAnnotation and the
            // coordinate methods treat as an empty graph; the panel keeps its size.
            if (nbcols == 0)
            {
                stateNumber = null;
                return;
            }
            stateNumber = new int[nbcols];
            colNumber = new int[nbcols];
            x = new int[nbcols];

            // calcule la position en X de chaque position
            for (int p = 0; p < nbcols; p++)
            {
                // Starts from the identity order; after sorting, stateNumber maps a rank to its
                // row.
                stateNumber[p] = p;
            }
            // sort columns in increasing position (bubble sort)
            for (int n = 0; n < nbcols; n++)
            {
                // For each rank n, any later row with a smaller position is swapped in, so after
                // the inner loop rank n holds the smallest remaining position. Example: rows 0, 1,
                // 2 at positions 300, 100, 200 give stateNumber 1, 2, 0.
                int crtn = stateNumber[n];
                int pos = (int)stPositions[crtn];
                for (int i = n + 1; i < nbcols; i++)
                {
                    int crti = stateNumber[i];
                    int suivpos = (int)stPositions[crti];
                    if (pos > suivpos)
                    {
                        int t = stateNumber[n];
                        stateNumber[n] = stateNumber[i];
                        stateNumber[i] = t;
                        crtn = stateNumber[n];
                        pos = (int)stPositions[crtn];
                    }
                }
                // colNumber is the inverse map from row to rank; in the example above it becomes
                // 2, 0, 1. x starts at 20 pixels per rank.
                colNumber[stateNumber[n]] = n;
                x[n] = n * 20;
            }
            // adjust the column x positions so that transition labels are visible
            bool modified = true;
            // Repeats full passes until no label forces a shift; each shift moves the destination
            // column and every later one 10 pixels right. Example: x 0, 20, 40 and a 35-pixel
            // label from rank 0 to rank 1: pass one gives 0, 30, 50, pass two gives 0, 40, 60, and
            // pass three sees 35 ≤ 40 and stops.
            while (modified)
            {
                modified = false;
                for (int n = 0; n < nbcols; n++)
                {
                    int numrow = stateNumber[n];
                    ArrayList row = (ArrayList)transitions[numrow];
                    for (int i = 0; i < row.Count; i++)
                    {
                        TransCell cell = (TransCell)row[i];
                        int numcell = cell.tokenId;
                        string toklab;
                        // A token index outside annotations is measured as placeholder text
                        // instead of throwing.
                        if (numcell < 0 || numcell >= annotations.Count)
                        {
                            toklab = "ANNOTATION,ERROR";
                        }
                        else
                        {
                            toklab = (string)annotations[numcell];
                        }
                        // Null annotations, unparsable ones, family NW and entries with an FXC
                        // feature take no width here; Draw skips the same entries, so they get no
                        // arrow.
                        if (toklab == null) {
                            continue;
                        }
                        string tag;
                        string lab;
                        string family;
                        string[] features;
                        if (!Dictionary.ParseDELAF(toklab, out lab, out tag,
                            out family, out features)) continue;
                        if (family == "NW") continue;
                        if (features != null && Dictionary.LookFor("FXC", features) != null) continue;
                        string s;
                        // SYNTAX labels are measured as the family plus features; others as tag,
                        // comma, family and features.
                        if (tag == "SYNTAX") {
                            s = family + Dictionary.GetRidOfSpecialFeaturesPlus(features);
                        }
                        else {
							s = tag + "," + family + Dictionary.GetRidOfSpecialFeatures(features);
                    }
                        // The width comes from Graphics.MeasureString with the panel font,
                        // truncated to int.
                        int width = (int)g.MeasureString(s, this.font).Width;
                        // change the representation of column if necessary
                        int posdest = cell.dest;
                        // cell.dest is a row index, so colNumber turns it into the destination's
                        // rank before x is read.
                        int ncwanted = colNumber[posdest];
                        if (ncwanted != n)
                        {
                            // A label longer than the horizontal gap between its two columns
                            // widens the layout; a transition to its own column is never tested.
                            if (width > x[ncwanted] - x[n])
                            {
                                int crtx = x[ncwanted];
                                // From the destination's rank on, every column at or beyond the
                                // destination's x moves right; columns to the left keep their x.
                                for (int j = ncwanted; j < nbcols; j++)
                                {
                                    if (x[j] >= crtx)
                                    {
                                        x[j] += 10;
                                        modified = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // sort transitions in x dest position
            for (int n = 0; n < nbcols; n++)
            {
                // Each row is reordered in place. Cells whose annotation contains XREF= move ahead
                // of cells without it; among the rest, the cell with the farther destination
                // position comes first. Example: plain cells to positions 200, 500, 300 end as
                // 500, 300, 200, and the first cell is later drawn highest.
                ArrayList row = (ArrayList)transitions[n];
                for (int i = 0; i < row.Count; i++)
                {
                    for (int j = i + 1; j < row.Count; j++)
                    {
                        int szPosCrt =
                            (int)stPositions[((TransCell)row[i]).dest];
                        // A tokenId outside annotations gets the same placeholder as row[j]'s.
                        int szCrtId = ((TransCell)row[i]).tokenId;
                        string szCrtTok = (szCrtId < 0 || szCrtId >= annotations.Count) ? "annotation,INVALIDRANGE" : (string)annotations[szCrtId];
                    int szPosSui =
                            (int)stPositions[((TransCell)row[j]).dest];
                        int szSuiId = ((TransCell)row[j]).tokenId;
                        string szSuiTok;
                        if (szSuiId < 0 || szSuiId >= annotations.Count)
                        {
                            szSuiTok = "annotation,INVALIDRANGE";
                        }
                        else
                        {
                            szSuiTok = (string)annotations[szSuiId];
                        }
                        // A null annotation counts as having no XREF=. When either cell is a
                        // cross-reference, row[i] is swapped only if it lacks XREF=, and positions
                        // are not compared.
                        if ((szCrtTok!=null && szCrtTok.IndexOf("XREF=") != -1) ||
                            (szSuiTok!=null && szSuiTok.IndexOf("XREF=") != -1))
                        {
                            if (szCrtTok==null || szCrtTok.IndexOf("XREF=") == -1)
                            {
                                TransCell celltmp = (TransCell)row[i];
                                row[i] = row[j];
                                row[j] = celltmp;
                            }
                            continue;
                        }
                        if (szPosCrt < szPosSui)
                        {
                            TransCell cell = (TransCell)row[i];
                            row[i] = row[j];
                            row[j] = cell;
                        }
                    }
                }
            }
            // compute the y position of the tranisitons:
            // at the same x, different transitions have 40 pixel offset
            yc = new int[nbcols];
            for (int n = 0; n < nbcols; n++)
            {
                int numrow = stateNumber[n];
                ArrayList row = (ArrayList)transitions[numrow];
                // A rank that no earlier arrow pushed down still holds 0 and starts at 50;
                // otherwise it keeps the height set below.
                if (yc[n] == 0)
                {
                    yc[n] = 50;
                }
                for (int i = 0; i < row.Count; i++)
                {
                    TransCell cell = (TransCell)row[i];
                    // x1 holds the y of arrow i, 40 pixels below arrow i-1. Every later rank whose
                    // position lies before this arrow's destination sits under the arrow, so its
                    // first arrow is pushed at least 40 pixels lower. Example: rank 0 at 50 with
                    // two arrows to the last column puts the ranks between at 130 or more.
                    int x1 = yc[n] + (40 * i);
                    for (int j = n + 1; j < nbcols; j++)
                    {
                        int crtj = stateNumber[j];
                        // Compares text positions: the destination's stPositions entry against
                        // that of rank j's row.
                        if ((int)stPositions[cell.dest] > (int)stPositions[crtj])
                        {
                            if (yc[j] < x1 + 40)
                            {
                                yc[j] = x1 + 40;
                            }
                        }
                    }
                }
            }
            // The width is the last rank's x, its largest, because shifts keep x increasing. The
            // height is 40 pixels below the lowest arrow slot over all columns.
            gWidth = x[nbcols - 1];
            gHeight = 0;
            for (int n = 0; n < nbcols; n++)
            {
                int numrow = stateNumber[n];
                ArrayList row = (ArrayList)transitions[numrow];
                // Counts every cell in the row, including ones Draw skips, so skipped entries
                // still reserve a 40-pixel slot.
                if (gHeight < yc[n] + 40 * row.Count)
                {
                    gHeight = yc[n] + 40 * row.Count;
                }
            }
            mftpanel.Size = new Size(gWidth, gHeight);
        }

        /// <summary>
        /// // returns the address of the selected annotation
        /// </summary>
        /// <param name="xclick"></param>
        /// <param name="yclick"></param>
        /// <param name="mftpanel"></param>
        /// <returns> true if it exists</returns>
        internal bool GetSelectedAnnotation
            (int xclick, int yclick, Panel mftpanel, out int selectedAnnotationsaddressL)
        {
            // With no columns, or before ComputeDrawing has run, nothing is selected and the
            // address is reported as 0.
            if (stateNumber == null)
            {
                selectedAnnotationsaddressL = 0;
                return (false);
            }
            // click x position relative to the left of the frame (current scrolled position);
            int x0 = -1;
            // x0 holds the best candidate so far: right-to-left starts just beyond the right edge
            // and shrinks, left-to-right starts at -1 and grows.
            if (mftpanel.RightToLeft == RightToLeft.Yes)
            {
                x0 = mftpanel.Size.Width + 1;
            }
            int index = -1;
            // Ranks increase in graph x, so the loop can break once the columns pass the visible
            // end.
            for (int i = 0; i < stateNumber.Length; i++)
            {
                int p;
                if (mftpanel.RightToLeft == RightToLeft.Yes)
                {
                    // Right-to-left picks the nearest column to the right of the click; its arrows
                    // start there and run left.
                    p = mftpanel.Width - x[i];
                    if (p > CurrentFrameX) continue;
                    if (p < 0) break;
                    if (p > xclick && p < x0)
                    {
                        x0 = p;
                        index = i;
                    }
                }
                else
                {
                    // Left-to-right skips columns before the frame, stops past its right edge, and
                    // picks the largest frame x still left of xclick. Example: CurrentFrameX 400,
                    // columns at 420, 460, 510 and a click at 70 give frame x 20, 60, 110, so 60
                    // wins.
                    p = x[i];
                    if (p < CurrentFrameX) continue;
                    if (p > CurrentFrameX + mftpanel.Size.Width) break;
                    p -= CurrentFrameX;
                    if (p < xclick && p > x0)
                    {
                        x0 = p;
                        index = i;
                    }
                }
            }
            if (index == -1)
            {
                selectedAnnotationsaddressL = 0;
                return (false);
            }
            // The chosen rank is mapped to its row and then to its text position, the value Draw
            // compares with selectedAnnotationAddressL.
            int posorigine = stateNumber[index];
            selectedAnnotationsaddressL = (int)stPositions[posorigine];
            return (true);
        }
        /// <summary>
        /// Doubles every &amp;, so "a&amp;b" becomes "a&amp;&amp;b". TextRenderer.DrawText without
        /// flags treats a single &amp; as a mnemonic prefix and draws a doubled one as one &amp;.
        /// </summary>
        private string DuplicateAmpersand(string label)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < label.Length; i++)
            {
                char c = label[i];
                sb.Append(c);
                if (c == '&')
                {
                    sb.Append(c);
                }
            }
            return (sb.ToString());

        }

		/// <summary>
		/// // effectively draws on the graphics of the frame (showing only those columns that belong to the frame)
		/// </summary>
		/// <param name="annotations"></param>
		/// <param name="selectedAnnotationAddressL"></param>
		/// <param name="mftpanel"></param>
		/// <param name="mftbackpanel"></param>
		/// <param name="g"></param>
        internal void Draw(ArrayList annotations, int selectedAnnotationAddressL,
            Panel mftpanel, Panel mftbackpanel, Graphics g)
        {
            // The frame is recomputed on every draw so it follows the selected address. Both
            // selection results are reset to -1 and stay so if no column or arrow matches.
            ComputeCurrentFrameX(selectedAnnotationAddressL, mftpanel);
            selectedannotation_relbegaddressL = -1;
            selectedannotation_tokenid = -1;
            if (stateNumber == null) return;
            // Outlines the frame with the gray column pen, as wide as the panel and as tall as the
            // graph.
            g.DrawRectangle(this.pen_col, 0, 0,
                 mftpanel.Size.Width, this.gHeight);
            ArrayList links = new ArrayList();
            for (int i = 0; i < stateNumber.Length; i++)
            {
                int number = stateNumber[i];
                int pos = (int)stPositions[number];
                ArrayList row = (ArrayList)transitions[number];
                // if column does not belong to the frame, ignore it
                int posx;
                // Ranks increase in x, so once a column falls past the frame's far edge no later
                // one can be visible and the loop stops; columns before the frame are skipped.
                if (mftpanel.RightToLeft == RightToLeft.Yes)
                {
                    posx = mftpanel.Width - x[i];
                    if (posx < 0) break;
                    if (posx > mftpanel.Width) continue;
                }
                else
                {
                    posx = x[i];
                    if (posx > CurrentFrameX + mftpanel.Size.Width) break;
                    if (posx < CurrentFrameX) continue;
                    posx -= CurrentFrameX;
                }
                // annotation is shown by < BEG >.cc
                string beg;
                {
                    // The caption comes from the position: a nonzero remainder modulo 100 shows as
                    // a dot and the remainder, otherwise the quotient is shown. Example: 1203
                    // shows ".3" and 1200 shows "12".
                    int bebeg = pos / 100;
                    int cebeg = pos % 100;
                    if (cebeg != 0)
                    {
                        beg = ("." + cebeg.ToString());
                    }
                    else
                    {
                        beg = bebeg.ToString();
                    }
                }

                // The selected column gets the 5-pixel red pen and a red caption, and its position
                // is recorded. Columns without outgoing arrows get a line but no caption.
                if (pos == selectedAnnotationAddressL)
                {
                    selectedannotation_relbegaddressL = pos;
                    g.DrawLine(this.pen_sel, posx, 0, posx, mftpanel.Height);
                    if (row.Count > 0)
                    {
                        if (mftpanel.RightToLeft == RightToLeft.Yes)
                        {
                            g.DrawString(beg, this.font_col,
                                this.brush_sel, posx - 10, 0);
                        }
                        else
                        {
                            g.DrawString(beg, this.font_col,
                               this.brush_sel, posx, 0);
                        }
                    }
                }
                else
                {
                    g.DrawLine(this.pen_col, posx, 0, posx, mftpanel.Height);
                    if (row.Count > 0)
                    {
                        if (mftpanel.RightToLeft == RightToLeft.Yes)
                        {
                            g.DrawString(beg, this.font_col,
                                this.brush_col, posx - 10, 0);
                        }
                        else
                        {
                            g.DrawString(beg, this.font_col,
                                this.brush_col, posx, 0);
                        }
                    }
                }
                for (int j = 0; j < row.Count; j++)
                {
                    TransCell cell = (TransCell)row[j];
                    int cstNum = cell.tokenId;
                    int posxdest;
                    if (mftpanel.RightToLeft == RightToLeft.Yes)
                    {
                        // cell.dest is a row index; colNumber gives its rank and x its graph x. In
                        // right-to-left, a destination left of the panel stops the remaining
                        // arrows of this column.
                        posxdest = mftpanel.Width - x[colNumber[cell.dest]];
                        if (posxdest < 0) break;
                    }
                    else
                    {
                        posxdest = x[colNumber[cell.dest]];
                        posxdest -= CurrentFrameX;
                    }
                    int posylab;
                    // Arrow j of rank i is drawn at the height ComputeDrawing reserved, yc[i] +
                    // 40*j, with its label 20 pixels above; ycoord from ComputeXYcoord is snapped
                    // onto these heights.
                    int posyarrow = yc[i] + (40 * j);
                    posylab = posyarrow - 20;
                    string cst;
                    if (cstNum < 0 || cstNum >= annotations.Count)
                    {
                        cst = "annotation,INVALIDRANGE";
                    }
                    else
                    {
                        cst = (string)annotations[cstNum];
                    }
                    if (cst == null)
                    {
                        continue;
                    }

                    // Ampersands are doubled before parsing, so the parsed parts and the drawn
                    // label carry && for each &.
                    cst = DuplicateAmpersand(cst);

                    System.Drawing.Color color;
                    string lab;
                    string tag;
                    string family;
                    string[] features;
                    // The same entries are skipped as in ComputeDrawing: unparsable ones, family
                    // NW and those with FXC draw nothing, though their slot keeps its height.
                    if (!Dictionary.ParseDELAF(cst, out lab, out tag, out family,
                        out features)) continue;
                    if (family == "NW") continue;
                    if (features != null && Dictionary.LookFor("FXC", features) != null) continue;

                    string cstlabel;
                    // SYNTAX entries are green with the family and features, unless they are of
                    // family XREF or carry an XREF feature; those are drawn black as
                    // cross-reference arrows.
                    if (tag == "SYNTAX")
                    {
                        string xref = Dictionary.LookFor("XREF", features);

                        // An XREF-family annotation is parsed again with the other ParseDELAF
                        // overload. The link name is then read from the start of the info string
                        // instead of from the features array.
                        if (family == "XREF")
                        {
                            string info;
                            if (!Dictionary.ParseDELAF(cst, out lab, out tag, out info)) continue;
                            // Each cross-reference arrow adds four entries to links: name, start
                            // x, arrow y and destination x, read back in groups of four below.
                            string xref2 = Dictionary.LookForAtBeg("XREF", info);
                            links.Add(xref2);
                            links.Add(posx);
                            links.Add(posyarrow);
                            links.Add(posxdest);
                            color = System.Drawing.Color.Black;
                            if (family == "XREF")
                            {
                                cstlabel = "...";
                            }
                            else
                            {
                                cstlabel = family + Dictionary.GetRidOfSpecialFeaturesPlus(features);
                            }
                        }
                        else if (xref != null)
                        {
                            links.Add(xref);
                            links.Add(posx);
                            links.Add(posyarrow);
                            links.Add(posxdest);
                            color = System.Drawing.Color.Black;
                            if (family == "XREF")
                            {
                                cstlabel = "...";
                            }
                            else
                            {
                                cstlabel = family + Dictionary.GetRidOfSpecialFeaturesPlus(features);
                            }
                        }
                        else
                        {
                            color = System.Drawing.Color.Green;
                            cstlabel = family + Dictionary.GetRidOfSpecialFeaturesPlus(features);
                        }
                    }
                    else
                    {
                        // Non-SYNTAX entries are always black. The XREF test only decides whether
                        // a link entry is recorded, and family XREF shows as "...".
                        string xref = Dictionary.LookFor("XREF", features);

                        if (family == "XREF" || xref != null)
                        {
                            links.Add(xref);
                            links.Add(posx);
                            links.Add(posyarrow);
                            links.Add(posxdest);
                            color = System.Drawing.Color.Black;
                        }
                        else
                        {
                            color = System.Drawing.Color.Black;
                        }
                        string rest = Dictionary.GetRidOfSpecialFeaturesPlus(features);
                        if (family == "XREF")
                        {
                            cstlabel = "...";
                        }
                        else
                        {
                            cstlabel = tag + "," + family + rest;
                        }
                    }
                    // The colour selects the arrow style: black uses the shared 1-pixel pen, green
                    // a new 2-pixel pen.
                    if (color == System.Drawing.Color.Black)
                    {
                        System.Drawing.Pen mypen;
                        // An arrow is marked selected only when its column is the selected one and
                        // its height equals ycoord; its token index is then stored for callers.
                        if (posyarrow == ycoord && pos == selectedAnnotationAddressL)
                        {
                            selectedannotation_tokenid = cstNum;
                            mypen = this.pen_sel;
                        }
                        else
                        {
                            mypen = this.pen;
                        }
                        g.DrawLine(mypen, posx, posyarrow, posxdest, posyarrow);
                        if (mftpanel.RightToLeft == RightToLeft.Yes)
                        {
                            // The arrowhead is two 10-pixel strokes from the destination back
                            // toward the start, 4 pixels above and below; right-to-left arrows
                            // point left, so the strokes go right.
                            g.DrawLine(mypen, posxdest + 10,
                                posyarrow - 4, posxdest, posyarrow);
                            g.DrawLine(mypen, posxdest + 10,
                                posyarrow + 4, posxdest, posyarrow);
                        }
                        else
                        {
                            g.DrawLine(mypen, posxdest - 10,
                                posyarrow - 4, posxdest, posyarrow);
                            g.DrawLine(mypen, posxdest - 10,
                                posyarrow + 4, posxdest, posyarrow);
                        }

                        if (mftpanel.RightToLeft == RightToLeft.Yes)
                        {
                            // The label is drawn at the arrow's left end: the destination in
                            // right-to-left mode, the start otherwise.
                            TextRenderer.DrawText(g,cstlabel, this.font, 
                                new System.Drawing.Point(posxdest, posylab), System.Drawing.Color.Black);
                        }
                        else
                        {
                            TextRenderer.DrawText(g, cstlabel, this.font,
                                new System.Drawing.Point(posx, posylab), System.Drawing.Color.Black);
                        }
 
                    }
                    else
                    {
                        System.Drawing.Pen mypen;
                        if (posyarrow == ycoord && pos == selectedAnnotationAddressL)
                        {
                            selectedannotation_tokenid = cstNum;
                            mypen = this.pen_sel;
                        }
                        else
                        {
                            // A new pen is made for each coloured arrow and is disposed once drawn.
                            mypen = new Pen(color, 2);
                        }
                        g.DrawLine(mypen, posx, posyarrow, posxdest, posyarrow);
                        if (mftpanel.RightToLeft == RightToLeft.Yes)
                        {
                            g.DrawLine(mypen, posxdest + 10,
                                posyarrow - 4, posxdest, posyarrow);
                            g.DrawLine(mypen, posxdest + 10,
                                posyarrow + 4, posxdest, posyarrow);
                        }
                        else
                        {
                            g.DrawLine(mypen, posxdest - 10,
                                posyarrow - 4, posxdest, posyarrow);
                            g.DrawLine(mypen, posxdest - 10,
                                posyarrow + 4, posxdest, posyarrow);
                        }
                        if (mftpanel.RightToLeft == RightToLeft.Yes)
                        {
                            TextRenderer.DrawText(g, cstlabel, this.font,new System.Drawing.Point( posxdest, posylab), color);
                        }
                        else
                        {
                            TextRenderer.DrawText(g,cstlabel, this.font,new System.Drawing.Point( posx, posylab), color);
                        }                        
                        // Only the pen made for this arrow is disposed; the shared selection pen
                        // is kept.
                        if (mypen != this.pen_sel) mypen.Dispose();
                    }

                }
            }
            // Joins cross-reference arrows that share a name, from the head of each arrow to the
            // start of the next same-named arrow recorded after it, with a curve bulging upward.
            // Each arrow joins at most one successor because the inner loop breaks at the first
            // match.
            if (links.Count > 0)
            {
                Pen mypen = new System.Drawing.Pen(System.Drawing.Color.Black, 1);
                for (int i = 0; i < links.Count; i += 4)
                {
                    string name1 = (string)links[i];
                    // Entry i+3 is the first arrow's destination x and entry j+1 is the later
                    // arrow's start x, so each curve runs from a head to a tail.
                    int posx1 = (int)links[i + 3];
                    int posy1 = (int)links[i + 2];
                    for (int j = i + 4; j < links.Count; j += 4)
                    {
                        string name2 = (string)links[j];
                        int posx2 = (int)links[j + 1];
                        int posy2 = (int)links[j + 2];
                        // Only later arrows starting at or after the first one's head are joined:
                        // to its right in left-to-right, to its left in right-to-left. With
                        // RightToLeft.Inherit, neither test excludes anything and the
                        // right-to-left curve shape is used.
                        if (mftpanel.RightToLeft != RightToLeft.No || posx2 >= posx1)
                        {
                            if (mftpanel.RightToLeft != RightToLeft.Yes || posx2 <= posx1) {
                            // String == compares text, so two null names also count as equal.
                            if (name1 == name2)
                            {
                                Point p1 = new Point(posx1, posy1);
                                Point p2;
                                Point p3 = new Point(posx2, posy2);
                                if (mftpanel.RightToLeft==RightToLeft.No)
                                {
                                    // Control points sit 35 pixels inward and 35 up when the ends
                                    // are more than 70 pixels apart, else 10 inward and 20 up.
                                    // Example: ends at x 100 and 300 give control points at 135
                                    // and 265, both 35 above their ends.
                                    if (posx2 - posx1 > 70)
                                    {
                                        p2 = new Point(posx1 + 35, posy1 - 35);
                                        Point p4 = new Point(posx2 - 35, posy2 - 35);
                                        g.DrawBezier(mypen, p1, p2, p4, p3);
                                    }
                                    else
                                    {
                                        p2 = new Point(posx1 + 10, posy1 - 20);
                                        Point p4 = new Point(posx2 - 10, posy2 - 20);
                                        g.DrawBezier(mypen, p1, p2, p4, p3);
                                    }
                                }
                                else
                                {
                                    if (posx1 - posx2 > 70)
                                    {
                                        p2 = new Point(posx1 - 35, posy1 - 35);
                                        Point p4 = new Point(posx2 + 35, posy2 - 35);
                                        // The points are passed from the later arrow back to the
                                        // earlier one, which traces the same curve.
                                        g.DrawBezier(mypen, p3, p4, p2, p1);
                                    }
                                    else
                                    {
                                        p2 = new Point(posx1 - 10, posy1 - 20);
                                        Point p4 = new Point(posx2 + 10, posy2 - 20);
                                        g.DrawBezier(mypen, p3, p4, p2, p1);
                                    }
                                }
                                break;
                            }
                        }
                        }
                    }
                }
                mypen.Dispose();
            }
            // A closing gray line marks the last column; right-to-left places it from the panel
            // width without the frame offset.
            int lastnumber = stateNumber.Length - 1;
            if (mftpanel.RightToLeft==RightToLeft.Yes)
            {
                g.DrawLine(this.pen_col, mftpanel.Width - x[lastnumber],
                    0, mftpanel.Width - x[lastnumber], mftpanel.Height);
            }
            else
            {
                g.DrawLine(this.pen_col, x[lastnumber] - CurrentFrameX, 0, x[lastnumber] - CurrentFrameX,
                    mftpanel.Height);
            }
            // Flush sends any pending GDI+ drawing to the device before returning.
            g.Flush();
            return;
        }

        /// <summary>
        /// // compute the size for the windows : the method returns the scroll bar position (auto-scroll)
        /// </summary>
        /// <param name="annotations"></param>
        /// <param name="mftpanel"></param>
        /// <param name="mftpanelbackground"></param>
        /// <param name="g"></param>
        /// <param name="scrolltoaddress"></param>
        /// <returns></returns>
        internal int ComputeScrollPos(ArrayList annotations, Panel mftpanel,
            Panel mftpanelbackground, Graphics g, int scrolltoaddress)
        {
            // number of columns in the graph
            int scrollpos = 0;
            // Builds its own layout in local arrays and leaves the graph's fields unchanged; with
            // no columns it returns 0 at once.
            int nbcols = stPositions.Count;
            if (nbcols == 0) return scrollpos;
            System.Drawing.Font font = mftpanel.Font;
            // order of the columns by positions
            int[] table = new int[nbcols];
            for (int p = 0; p < nbcols; p++)
            {
                table[p] = p;
            }
            // sort columns in increasing position (bubble sort)
            for (int n = 0; n < nbcols; n++)
            {
                // The same ordering as in ComputeDrawing: table maps rank to row, and revtable
                // below maps row back to rank.
                int crtn = table[n];
                int pos = (int)stPositions[crtn];
                for (int i = n + 1; i < nbcols; i++)
                {
                    int crti = table[i];
                    int suivpos = (int)stPositions[crti];
                    if (pos > suivpos)
                    {
                        int t = table[n];
                        table[n] = table[i];
                        table[i] = t;
                        crtn = table[n];
                        pos = (int)stPositions[crtn];
                    }
                }
            }
            // reverse tab
            int[] revtable = new int[nbcols];
            for (int i = 0; i < nbcols; i++)
            {
                revtable[table[i]] = i;
            }
            // x positions
            int[] localx = new int[nbcols];
            for (int p = 0; p < nbcols; p++)
            {
                localx[p] = p * 20;
            }
            // adjust the needed space (adjust x positions)
            bool modified = true;
            // A label that does not fit moves the destination column straight to the start
            // column's x plus the label width, and every column at or beyond it keeps its offset.
            // Example: x 0, 20, 40 and a 35-pixel label from rank 0 to rank 1: finalx is 35, ranks
            // 1 and 2 move to 35 and 55, and the next pass finds 35 ≤ 35 and stops.
            while (modified)
            {
                modified = false;
                for (int n = 0; n < nbcols; n++)
                {
                    int numrow = table[n];
                    ArrayList row = (ArrayList)transitions[numrow];
                    for (int i = 0; i < row.Count; i++)
                    {
                        TransCell cell = (TransCell)row[i];
                        int numcell = cell.tokenId;
                        string toklab;
                        // The same filters as in ComputeDrawing: out-of-range tokens use
                        // placeholder text, and null, unparsable, NW and FXC entries are skipped.
                        if (numcell < 0 || numcell >= annotations.Count)
                        {
                            toklab = "ANNOTATION,ERROR";
                        }
                        else
                        {
                            toklab = (string)annotations[numcell];
                        }
                        if (toklab == null)
                        {
                            continue;
                        }
                        string lab;
                        string tag;
                        string family;
                        string[] features;
                        if (!Dictionary.ParseDELAF(toklab, out lab, out tag,
                            out family, out features)) continue;
                        if (family == "NW") continue;
                        if (features != null && Dictionary.LookFor("FXC", features) != null) continue;
                        string toklabel;
                        if (tag == "SYNTAX")
                        {
                            toklabel = family + Dictionary.GetRidOfSpecialFeaturesPlus(features);
                        }
                        else
                        {
                            string rest = Dictionary.GetRidOfSpecialFeatures(features);
                            toklabel = tag + "," + family + rest;
                        }

                        // Measured with TextRenderer.MeasureText, whereas ComputeDrawing uses
                        // Graphics.MeasureString; the two can give different widths for the same
                        // text.
                        int width = System.Windows.Forms.TextRenderer.MeasureText(toklabel, font).Width;
                        int posdest = cell.dest;
                        int ncwanted = revtable[posdest];
                        if (ncwanted != n)
                        {
                            if (width > localx[ncwanted] - localx[n])
                            {
                                int crtx = localx[ncwanted];
                                int finalx = localx[n] + width;
                                // j runs over all ranks, but only columns at or beyond the
                                // destination's x move, so earlier columns keep their x.
                                for (int j = 0; j < nbcols; j++)
                                {
                                    if (localx[j] >= crtx)
                                    {
                                        localx[j] = finalx +
                                            (localx[j] - crtx);
                                        modified = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return (scrollpos);
        }

        /// <summary>
        /// x and y coordinates of the selected annotation 
        /// </summary>
        internal int xcoord;
        /// <summary>
        /// ycoord is the snapped height Draw compares with each arrow's y; xcoord is the selected
        /// column's x in frame coordinates, or the leading edge when none matches.
        /// </summary>
        internal int ycoord;

        /// <summary>
        /// // position of annotation beginnings, in increasing order
        /// </summary>
        internal ArrayList stPositions;
        /// <summary>
        /// // array in same order, listing all tokens
        /// </summary>
        internal ArrayList transitions;
        /// <summary>
        /// graph height: 
        /// the width is the x position of last column
        /// </summary>
        internal int gHeight;
        /// <summary>
        /// Both are set by ComputeDrawing; gHeight also bounds the frame rectangle Draw outlines.
        /// </summary>
        internal int gWidth;
        /// <summary>
        /// // after sorting, the columns are identified by their ranks 
        /// </summary>
        internal int[] stateNumber;
        /// <summary>
        /// colNumber : col of stateNumber {i}
        /// </summary>
        int[] colNumber;
        /// <summary>
        /// // x position of columns
        /// </summary>
        int[] x;
        /// <summary>
        /// Indexed by rank: the y of the first arrow leaving that column, at least 50, with later
        /// arrows 40 pixels apart.
        /// </summary>
        int[] yc;
        /// <summary>
        /// Created by ComputeDrawing and disposed on its next call: pen is the 1-pixel black arrow
        /// pen, pen_sel the 5-pixel red selection pen, pen_col the 2-pixel gray column pen.
        /// </summary>
        Pen pen;
        Pen pen_sel;
        Pen pen_col;
        /// <summary>
        /// font is the panel font used for arrow labels; font_col is the 8-point caption font.
        /// </summary>
        Font font;
        Font font_col;
        SolidBrush brush;
        /// <summary>
        /// brush_col draws column captions in blue and brush_sel draws the selected caption in red.
        /// </summary>
        SolidBrush brush_col;
        SolidBrush brush_sel;
        /// <summary>
        /// Left edge of the visible frame in graph x, a multiple of half the panel width; it is
        /// subtracted from graph x in left-to-right drawing and hit testing.
        /// </summary>
        internal int CurrentFrameX;
        /// <summary>
        /// Set by Draw: the selected column's position and the selected arrow's token index, or -1
        /// when that selection was not drawn.
        /// </summary>
        internal int selectedannotation_relbegaddressL;
        internal int selectedannotation_tokenid;
	}
}
