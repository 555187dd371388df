/*
 * Describes one language by its iso name: display names, writing direction and the CultureInfo
 * used for comparisons. The constructor fills every field from the known table, or keeps the iso
 * name itself when the table has no row for it. GetAllLanguages lists only the table's iso names,
 * in table order.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Nooj
{
	/// <summary>
	/// Language: what the program knows of one language, by its iso name.
	/// </summary>
	public class Language
	{
		// iso name, natural name, English name, culture
		static readonly string[,] known = {
			{ "en", "English",   "English",  "en" },
			{ "fr", "Français",  "French",   "fr" },
			{ "ac", "Acadien",   "Acadian",  "fr" },
			{ "it", "Italiano",  "Italian",  "it" },
			{ "la", "Latina",    "Latin",    ""   },
			{ "hy", "Հայերեն",   "Armenian", "hy" },
			{ "ca", "Català",    "Catalan",  "ca" },
			{ "sp", "Español",   "Spanish",  "es" },
			{ "ro", "Română",    "Romanian", "ro" },
			{ "bg", "Български", "Bulgarian","bg" },
		};
		// languages written from right to left
		static readonly string[] rightToLeft = { "ar", "he", "fa", "ur", "yi" };

		public string		IsoName;
		public string		NatName;
		public string		EngName;
		public bool			RightToLeft;
		public CultureInfo	CultureInfo;
		internal Hashtable	chartable;	// conversion of legacy 8-bit characters; null: none needed

		//------------------------------------------------------------------
		// Language.Language
		//------------------------------------------------------------------
		public Language(string isoname)
		{
			// Unlisted names keep the iso name as both display names and as the culture name, so
			// "de" asks for culture "de".
			IsoName = NatName = EngName = isoname;
			string culturename = isoname;
			for (int i = 0; i < known.GetLength (0); i++)
			{
				if (known[i, 0] != isoname) continue;
				NatName		= known[i, 1];
				EngName		= known[i, 2];
				// The culture can differ from the iso name: "sp" uses "es", and "ac" shares "fr".
				culturename	= known[i, 3];
				break;
			}
			// Direction comes only from membership in rightToLeft, independent of the known table.
			RightToLeft = Array.IndexOf (rightToLeft, isoname) != -1;
			try
			{
				CultureInfo = CultureInfo.GetCultureInfo (culturename);
			}
			catch (Exception)
			{
				// GetCultureInfo throws for a name it does not know, so such a language compares
				// with invariant rules instead of failing construction.
				CultureInfo = CultureInfo.InvariantCulture;
			}
		}

		//------------------------------------------------------------------
		// Language.GetAllLanguages
		//------------------------------------------------------------------
		public static string[] GetAllLanguages()
		{
			string[] res = new string[known.GetLength (0)];
			for (int i = 0; i < res.Length; i++)
				res[i] = known[i, 0];
			return res;
		}

		//------------------------------------------------------------------
		// Language.IsLetter
		//------------------------------------------------------------------
		public static bool IsLetter(char c)
		{
			return Char.IsLetter (c);
		}

		//------------------------------------------------------------------
		// Language.DoWordFormsMatch: same word form, case ignored
		//------------------------------------------------------------------
		public bool DoWordFormsMatch(string form1, string form2)
		{
			// Case is ignored under this language's culture, so "Table" and "TABLE" compare to 0
			// and match.
			return String.Compare (form1, form2, true, CultureInfo) == 0;
		}
	}
}
