using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// ConcordanceData: a concordance saved in a .ncc file (BinaryFormatter): the text or corpus it
	/// comes from and, for each match, its query, cells, colour, check, representative annotation
	/// and Tag { text unit, sequence of annotations, begin address, end address }.
	/// </summary>
	[Serializable]
	public class ConcordanceData
	{
		public string		FullName;
		ArrayList			items;		// per match: query, string[] cells, Color, bool, annotation, ArrayList tag
		[NonSerialized] public ArrayList	TheItems;	// the 4-slot layout of FormConcordance.TheItems

		//------------------------------------------------------------------
		// ConcordanceData.ConcordanceData
		//------------------------------------------------------------------
		public ConcordanceData(string fullname, ArrayList theItems)
		{
			FullName = fullname;
			items = new ArrayList ();
			for (int i = 0; i < theItems.Count; i += 4)
			{
				ListViewItem lvi = (ListViewItem) theItems[i + 1];
				string[] cells = new string[lvi.SubItems.Count];
				for (int k = 0; k < cells.Length; k++) cells[k] = lvi.SubItems[k].Text;
				items.Add (new object[] { theItems[i], cells, lvi.ForeColor, theItems[i + 2], theItems[i + 3], lvi.Tag });
			}
		}

		//------------------------------------------------------------------
		// ConcordanceData.Save
		//------------------------------------------------------------------
		public void Save(string filename)
		{
			try
			{
				using (FileStream fs = new FileStream (filename, FileMode.Create))
					new BinaryFormatter ().Serialize (fs, this);
			}
			catch (Exception e)
			{
				MessageBox.Show (e.Message, "Cannot save concordance");
			}
		}

		//------------------------------------------------------------------
		// ConcordanceData.Load: null on failure; each row gets its own ListViewItem and Tag
		//------------------------------------------------------------------
		public static ConcordanceData Load(string filename)
		{
			ConcordanceData cd;
			try
			{
				using (FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read))
					cd = (ConcordanceData) new BinaryFormatter ().Deserialize (fs);
			}
			catch (Exception)
			{
				return null;
			}
			cd.TheItems = new ArrayList ();
			foreach (object[] item in cd.items)
			{
				ListViewItem lvi = new ListViewItem ((string[]) item[1]);
				lvi.ForeColor = (Color) item[2];
				lvi.Tag = item[5];
				cd.TheItems.Add (item[0]);
				cd.TheItems.Add (lvi);
				cd.TheItems.Add (item[3]);
				cd.TheItems.Add (item[4]);
			}
			return cd;
		}
	}
}
