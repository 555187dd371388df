using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;

namespace Nooj
{
	/// <summary>
	/// Preferences: the user's settings (languages, selected resources, fonts), saved in Preferences.noj.
	/// </summary>
	[Serializable]
	public class Preferences
	{
		public ArrayList	languages;	// iso names of the languages that have resources selected
		public string		deflanguage;
		public Hashtable	ldic;		// iso name -> ArrayList of priority ("d2") + lexical resource file name
		public Hashtable	lsyn;		// iso name -> ArrayList of priority ("d2") + syntactic resource file name
		public Font			TFont;		// font of texts
		public Font			DFont;		// font of dictionaries and lists

		//------------------------------------------------------------------
		// Preferences.Preferences: default settings
		//------------------------------------------------------------------
		public Preferences()
		{
			deflanguage	= "en";
			languages	= new ArrayList ();
			languages.Add (deflanguage);
			ldic		= new Hashtable ();
			lsyn		= new Hashtable ();
			ldic[deflanguage] = new ArrayList (new string[] { "01english.nod" });
			lsyn[deflanguage] = new ArrayList (new string[] { "01np.nog" });
			TFont		= new Font ("Times New Roman", 12);
			DFont		= new Font ("Courier New", 10);
		}

		//------------------------------------------------------------------
		// Preferences.Save
		//------------------------------------------------------------------
		public void Save(string fullname)
		{
			using (FileStream fs = new FileStream (fullname, FileMode.Create))
				new SoapFormatter ().Serialize (fs, this);
		}

		//------------------------------------------------------------------
		// Preferences.Load: null if the file is missing or unreadable
		//------------------------------------------------------------------
		public static Preferences Load(string fullname)
		{
			if (!File.Exists (fullname)) return null;
			try
			{
				using (FileStream fs = new FileStream (fullname, FileMode.Open, FileAccess.Read))
				{
					Preferences p = (Preferences) new SoapFormatter { Binder = new Corpus.Binder () }.Deserialize (fs);
					if (p.TFont == null || p.DFont == null) return null;
					return p;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
