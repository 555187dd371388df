using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Ntext: a text, its text units and its annotations. Saved as a .not file (BinaryFormatter);
	/// a corpus text is saved without its annotations, which belong to the corpus.
	/// </summary>
	[Serializable]
	public class Ntext
	{
		public string		buffer;
		public string		LanguageName;
		[NonSerialized] public Language	Lan;
		public Mft			mft;
		public string		DelimPattern;	// regular expression between text units
		public string[]		XmlNodes;		// XML elements whose contents are the text units; null: plain text
		public int			nbOfTextUnits;
		public int			nbOfTokens, nbOfWords;	// counted by the linguistic analysis
		public ArrayList	annotations;	// annotation strings; an annotation's id is its index
		public Hashtable	hLexemes, hUnknowns, hPhrases;
		public ArrayList	aColors;
		[NonSerialized] public Hashtable	hAmbiguities;

		//------------------------------------------------------------------
		// Ntext.Ntext
		//------------------------------------------------------------------
		public Ntext(string languagename)
		{
			LanguageName	= languagename;
			Lan				= new Language (languagename);
			DelimPattern	= "\n";
			annotations		= new ArrayList ();
			hLexemes		= new Hashtable ();
			hUnknowns		= new Hashtable ();
			hPhrases		= new Hashtable ();
			aColors			= new ArrayList ();
		}

		//------------------------------------------------------------------
		// Ntext.Ntext: a text of a corpus shares the corpus's annotations
		//------------------------------------------------------------------
		internal Ntext(Corpus corpus) : this (corpus.LanguageName)
		{
			Lan			= corpus.Lan;
			annotations	= corpus.annotations;
			hLexemes	= corpus.hLexemes;
			hPhrases	= corpus.hPhrases;
		}

		//------------------------------------------------------------------
		// Ntext.Save: a single text, with its annotations
		//------------------------------------------------------------------
		public void Save(string fullname)
		{
			using (FileStream fs = new FileStream (fullname, FileMode.Create))
				new BinaryFormatter ().Serialize (fs, this);
		}

		//------------------------------------------------------------------
		// Ntext.SaveForCorpus: a text of a corpus, without the corpus's annotations
		//------------------------------------------------------------------
		public void SaveForCorpus(string fullname)
		{
			ArrayList a = annotations;
			Hashtable l = hLexemes, u = hUnknowns, p = hPhrases;
			annotations = null;
			hLexemes = hUnknowns = hPhrases = null;
			try
			{
				Save (fullname);
			}
			finally
			{
				annotations = a;
				hLexemes = l; hUnknowns = u; hPhrases = p;
			}
		}

		//------------------------------------------------------------------
		// Ntext.Load: a .not file; null on failure
		//------------------------------------------------------------------
		internal static Ntext Load(string fullname, string languagename, out string lbuffer)
		{
			lbuffer = null;
			Ntext text;
			try
			{
				using (FileStream fs = new FileStream (fullname, FileMode.Open, FileAccess.Read))
					text = (Ntext) new BinaryFormatter { Binder = new Corpus.Binder () }.Deserialize (fs);
			}
			catch (Exception)
			{
				return null;
			}
			if (text.LanguageName == null) text.LanguageName = languagename;
			text.Lan = new Language (text.LanguageName);
			if (text.annotations == null) text.annotations = new ArrayList ();
			if (text.hLexemes == null) text.hLexemes = new Hashtable ();
			if (text.hUnknowns == null) text.hUnknowns = new Hashtable ();
			if (text.hPhrases == null) text.hPhrases = new Hashtable ();
			lbuffer = text.buffer;
			return text;
		}

		//------------------------------------------------------------------
		// Ntext.LoadForCorpus: a text of a corpus; null on failure
		//------------------------------------------------------------------
		public static Ntext LoadForCorpus(string fullname, Language lan)
		{
			string lbuffer;
			Ntext text = Load (fullname, lan.IsoName, out lbuffer);
			if (text != null) text.Lan = lan;
			return text;
		}

		//------------------------------------------------------------------
		// Ntext.LoadJustBufferForCorpus: only the buffer is read by the callers
		//------------------------------------------------------------------
		public static Ntext LoadJustBufferForCorpus(string fullname, Language lan)
		{
			return LoadForCorpus (fullname, lan);
		}

		//------------------------------------------------------------------
		// Ntext.DelimitTextUnits: units between the matches of DelimPattern
		//------------------------------------------------------------------
		internal void DelimitTextUnits(Engine engine)
		{
			mft = engine.Delimit (this);
			nbOfTextUnits = mft.tuAddresses.Length - 1;
		}

		//------------------------------------------------------------------
		// Ntext.DelimitXmlTextUnitsAndImportXmlTags: units are the contents of the xmlNodes elements;
		// each element inside a unit becomes a syntactic annotation "content,SYNTAX,TAG+attr=value"
		//------------------------------------------------------------------
		internal void DelimitXmlTextUnitsAndImportXmlTags(Corpus corpus, Engine engine, string[] xmlNodes, ArrayList annotations, Hashtable hLexemes, Hashtable hPhrases)
		{
			ArrayList addresses = new ArrayList (), lengths = new ArrayList ();
			int pos = 0;
			while (pos < buffer.Length)
			{
				int beg = -1, end = -1, next = buffer.Length;
				foreach (string node in xmlNodes)
				{
					int b = FindStartTag (node, pos);
					if (b == -1 || b > next) continue;
					int c = buffer.IndexOf ('>', b);
					int e = buffer.IndexOf ("</" + node + ">", c + 1);
					if (c == -1 || e == -1) continue;
					next = b; beg = c + 1; end = e;
				}
				if (beg == -1) break;
				addresses.Add (beg);
				lengths.Add (end - beg);
				pos = end;
			}
			mft = new Mft (addresses, lengths);
			nbOfTextUnits = addresses.Count;
			for (int tunb = 1; tunb <= nbOfTextUnits; tunb++)
				ImportXmlTags (engine, tunb, annotations, hPhrases);
		}

		// index of the start tag <node> or <node ...> from pos, or -1
		int FindStartTag(string node, int pos)
		{
			for (int b = buffer.IndexOf ("<" + node, pos); b != -1; b = buffer.IndexOf ("<" + node, b + 1))
			{
				int a = b + node.Length + 1;
				if (a < buffer.Length && (buffer[a] == '>' || Char.IsWhiteSpace (buffer[a]))) return b;
			}
			return -1;
		}

		//------------------------------------------------------------------
		// Ntext.ImportXmlTags: the elements inside one text unit
		//------------------------------------------------------------------
		void ImportXmlTags(Engine engine, int tunb, ArrayList annotations, Hashtable hPhrases)
		{
			int tuaddress = mft.tuAddresses[tunb], tuend = tuaddress + mft.tuLengths[tunb];
			ArrayList open = new ArrayList ();	// { tag name, info, content start }
			for (int i = tuaddress; i < tuend; i++)
			{
				if (buffer[i] != '<') continue;
				int c = buffer.IndexOf ('>', i);
				if (c == -1 || c >= tuend) break;
				string tag = buffer.Substring (i + 1, c - i - 1).Trim ();
				if (tag.StartsWith ("/"))
				{
					string name = tag.Substring (1).Trim ();
					for (int k = open.Count - 1; k >= 0; k--)
					{
						object[] o = (object[]) open[k];
						if ((string) o[0] != name) continue;
						int beg = (int) o[2];
						string content = Dictionary.CleanupText (StripTags (buffer.Substring (beg, i - beg)), false).Trim ();
						string annotation = content + ",SYNTAX," + (string) o[1];
						engine.AddLexemeToText (annotations, hPhrases, annotation, mft, tunb, (beg - tuaddress) * 100, (i - tuaddress) * 100);
						open.RemoveRange (k, open.Count - k);
						break;
					}
				}
				else if (!tag.EndsWith ("/") && !tag.StartsWith ("?") && !tag.StartsWith ("!"))
					open.Add (new object[] { XmlTagName (tag), XmlTagInfo (tag), c + 1 });
				i = c;
			}
		}

		static string XmlTagName(string tag)
		{
			int sp = 0;
			while (sp < tag.Length && !Char.IsWhiteSpace (tag[sp])) sp++;
			return tag.Substring (0, sp);
		}

		// <NP type="x" n=2> -> NP+type=x+n=2
		static string XmlTagInfo(string tag)
		{
			StringBuilder sb = new StringBuilder (XmlTagName (tag));
			string rest = tag.Substring (sb.Length);
			foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches (rest, "([^\\s=]+)\\s*=\\s*(\"[^\"]*\"|'[^']*'|\\S+)"))
				sb.Append ("+" + m.Groups[1].Value + "=" + m.Groups[2].Value.Trim ('"', '\''));
			return sb.ToString ();
		}

		static string StripTags(string s)
		{
			return System.Text.RegularExpressions.Regex.Replace (s, "<[^>]*>", "");
		}

		//------------------------------------------------------------------
		// Ntext.BuildXmlTaggedText: writes unit tuNb (tuText, from start) with the chosen annotations
		// as XML elements <CAT LEMMA="lemma" name="value" FEATURES="+f+g">...</CAT>; xmlAnnotations is { "<SYNTAX>" } for every
		// syntactic annotation, or categories such as "<NP>", "<N>"; "<TRANS+FR>" writes the value of
		// property FR of the TRANS annotations in place of their text. With filterout, only the tagged
		// stretches are written, one per line.
		//------------------------------------------------------------------
		public void BuildXmlTaggedText(string tuText, int start, bool filterout, TextWriter sw, int tuNb, ArrayList annotations, string[] xmlAnnotations, Language lan, bool flag)
		{
			// the chosen annotations, as { beg, end, open tag, close tag or null for a replacement }
			ArrayList tags = new ArrayList ();
			foreach (int[] t in mft.transitions[tuNb])
			{
				string entry, lemma, category;
				string[] features;
				if (!Dictionary.ParseDELAF ((string) annotations[t[1]], out entry, out lemma, out category, out features)) continue;
				foreach (string x in xmlAnnotations)
				{
					string wanted = x.Trim ('<', '>');
					int plus = wanted.IndexOf ('+');
					string field = plus == -1 ? null : wanted.Substring (plus + 1);
					if (plus != -1) wanted = wanted.Substring (0, plus);
					if (wanted == "SYNTAX" ? lemma != "SYNTAX" : wanted != category) continue;
					if (field != null)
					{
						string value = Dictionary.LookFor (field, features);
						if (value != null) tags.Add (new object[] { t[0] / 100, t[2] / 100, value, null });
						break;
					}
					StringBuilder otag = new StringBuilder ("<" + category);
					if (lemma != "SYNTAX") otag.Append (" LEMMA=\"" + XmlValue (lemma) + "\"");
					StringBuilder flags = new StringBuilder ();
					if (features != null)
						foreach (string f in features)
						{
							string n, v;
							Dictionary.GetPropertyNameValue (f, out n, out v);
							if (v == null) flags.Append ("+" + n);
							else otag.Append (" " + n + "=\"" + XmlValue (v) + "\"");
						}
					if (flags.Length > 0) otag.Append (" FEATURES=\"" + XmlValue (flags.ToString ()) + "\"");
					tags.Add (new object[] { t[0] / 100, t[2] / 100, otag + ">", "</" + category + ">" });
					break;
				}
			}
			// outer elements first; an element that crosses an open one is left out
			tags.Sort (new TagComparer ());
			ArrayList open = new ArrayList ();
			int pos = start;
			foreach (object[] tag in tags)
			{
				int beg = (int) tag[0], end = (int) tag[1];
				while (open.Count > 0 && (int) ((object[]) open[open.Count - 1])[1] <= beg)
					pos = Close (tuText, pos, (object[]) Pop (open), filterout, open.Count == 0, sw);
				if (beg < pos || (open.Count > 0 && end > (int) ((object[]) open[open.Count - 1])[1])) continue;
				if (open.Count > 0 || !filterout) sw.Write (tuText.Substring (pos, beg - pos));
				pos = beg;
				if (tag[3] == null)
				{
					sw.Write ((string) tag[2]);
					pos = end;
					if (filterout && open.Count == 0) sw.WriteLine ();
					continue;
				}
				sw.Write ((string) tag[2]);
				open.Add (tag);
			}
			while (open.Count > 0)
				pos = Close (tuText, pos, (object[]) Pop (open), filterout, open.Count == 0, sw);
			if (!filterout) sw.Write (tuText.Substring (pos));
		}

		static object Pop(ArrayList stack)
		{
			object o = stack[stack.Count - 1];
			stack.RemoveAt (stack.Count - 1);
			return o;
		}

		// writes the rest of an element's text and its close tag; returns the position after it
		static int Close(string tuText, int pos, object[] tag, bool filterout, bool outermost, TextWriter sw)
		{
			int end = (int) tag[1];
			sw.Write (tuText.Substring (pos, end - pos));
			sw.Write ((string) tag[3]);
			if (filterout && outermost) sw.WriteLine ();
			return end;
		}

		static string XmlValue(string s)
		{
			return s.Replace ("&", "&amp;").Replace ("\"", "&quot;").Replace ("<", "&lt;");
		}

		// by begin, then longest first
		class TagComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				object[] a = (object[]) x, b = (object[]) y;
				if ((int) a[0] != (int) b[0]) return (int) a[0] - (int) b[0];
				return (int) b[1] - (int) a[1];
			}
		}

		//------------------------------------------------------------------
		// Ntext.CleanupTAS: removes the transitions whose annotation is not valid, then the orphans
		//------------------------------------------------------------------
		public void CleanupTAS(ArrayList annotations)
		{
			for (int tunb = 1; tunb < mft.transitions.Length; tunb++)
			{
				ArrayList tr = mft.transitions[tunb];
				for (int i = tr.Count - 1; i >= 0; i--)
				{
					string a = (string) annotations[((int[]) tr[i])[1]];
					string e, l, info;
					if (!Dictionary.ParseDELAF (a, out e, out l, out info) || info == "INVALIDANNOTATION") tr.RemoveAt (i);
				}
				mft.RemoveOrphans (tunb);
			}
		}
	}
}
