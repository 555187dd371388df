using System;
using System.Windows.Forms;
using System.Collections;

namespace Nooj
{
	/// <summary>
	/// CorpusItemStComparer, CorpusItemDtComparer, CorpusItemNbComparer: used for sorting the list of files of a corpus.
	/// CorpusItemStComparer sorts by the first column as text,
	/// CorpusItemDtComparer sorts by DT column,
	/// CorpusItemNbComparer sorts by Nb column as a number.
	/// </summary>
	public class CorpusItemStComparer: IComparer
	{ 
		/// <summary>
		/// Index into SubItems; must be below each row's subitem count or the lookup throws.
		/// </summary>
		public int CurrentColumn;
		public CorpusItemStComparer()
		{
			CurrentColumn = 0;
		}
		public int Compare( Object x, Object y ) 
		{
			ListViewItem iX   = (ListViewItem)x;
			ListViewItem iY   = (ListViewItem)y;
			string sx     = iX.SubItems[CurrentColumn].Text;
			string sy     = iY.SubItems[CurrentColumn].Text;
			// Case-sensitive, culture-aware comparison; an empty string sorts before any other
			// text.
			return ( String.Compare(sx, sy , false) );
		}
	}

	public class CorpusItemDtComparer: IComparer
	{ 
		public int CurrentColumn;
		public CorpusItemDtComparer()
		{
			// Third column.
			CurrentColumn = 2;
		}
		public int Compare( Object x, Object y ) 
		{
			ListViewItem iX   = (ListViewItem)x;
			ListViewItem iY   = (ListViewItem)y;
			string sx     = iX.SubItems[CurrentColumn].Text;
			string sy     = iY.SubItems[CurrentColumn].Text;
			return ( String.Compare(sx, sy , false) );
		}
	}

	public class CorpusItemNbComparer: IComparer
	{ 
		public int CurrentColumn;
		public CorpusItemNbComparer()
		{
			CurrentColumn = 1;
		}
		public int Compare( Object x, Object y ) 
		{
			string sx     = ((ListViewItem)x).SubItems[CurrentColumn].Text;
			string sy     = ((ListViewItem)y).SubItems[CurrentColumn].Text;
			// Text must be an integer; int.Parse throws on empty or non-numeric text, and a value
			// over int.MaxValue overflows and throws, so one bad row aborts the whole sort.
			int    nx     = int.Parse(sx);
			int    ny     = int.Parse(sy);
			// Explicit comparison rather than nx - ny, which could overflow for large
			// opposite-sign values and return the wrong sign.
			if ( nx < ny )
				return -1;
			else if ( ny < nx )
				return 1;
			else
				return 0;

		}
	}
}
