using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Engine: the dictionaries (.nod, text lines "entry,lemma,CAT+FLX=NAME+feat") and their
	/// paradigms ("NAME = expression ;", in .nof files or in the .nod's "#paradigm " lines), each
	/// entry inflected when it is loaded.
	/// </summary>
	public partial class Engine
	{
		public Hashtable	paradigms;		// paradigm name -> Gram
		Hashtable			paradigmCategories;	// paradigm name -> ArrayList of the categories that use it
		Hashtable			hEntries;		// lower-case form -> ArrayList of the dictionary entries that give it
		Hashtable			hDelaf;			// lower-case form -> ArrayList of its analyses "form,lemma,CAT+feat"
		public Hashtable	HashForms;		// lemma -> its forms and analyses, computed once

		//------------------------------------------------------------------
		// Engine.ResourcePath: a resource "NN" + file name of the preferences, where it is found
		//------------------------------------------------------------------
		string ResourcePath(string resource, string folder, string tag)
		{
			if (projectMode) return Path.Combine (projectDir, "-" + Lan.IsoName + "-" + tag + "-" + resource);
			return Path.Combine (Path.Combine (Path.Combine (docDir, Lan.IsoName), folder), resource.Substring (2));
		}

		//------------------------------------------------------------------
		// Engine.LoadResources: the lexical resources (and syntactic ones) selected for the language
		//------------------------------------------------------------------
		public bool LoadResources(ArrayList lexical, ArrayList syntactic, bool flag, out string errorMessage)
		{
			errorMessage = null;
			paradigms = new Hashtable ();
			paradigmCategories = new Hashtable ();
			hEntries = new Hashtable ();
			hDelaf = new Hashtable ();
			synGrms = new ArrayList ();
			morphGrms = new ArrayList ();
			if (!LoadGrammars (syntactic, "Syntactic Analysis", "SA", ".nog", synGrms, out errorMessage)) return false;
			if (lexical == null) return true;
			if (!LoadGrammars (lexical, "Lexical Analysis", "LA", ".nom", morphGrms, out errorMessage)) return false;
			ArrayList sorted = new ArrayList (lexical);
			sorted.Sort ();
			foreach (string resource in sorted)
			{
				string fullname = ResourcePath (resource, "Lexical Analysis", "LA");
				if (Path.GetExtension (fullname) != ".nod") continue;
				if (!LoadDictionary (fullname, out errorMessage)) return false;
			}
			return true;
		}

		//------------------------------------------------------------------
		// Engine.LoadDictionary: a .nod, with the paradigms it holds and the .nof files it uses
		//------------------------------------------------------------------
		bool LoadDictionary(string fullname, out string errorMessage)
		{
			errorMessage = null;
			string[] lines;
			try
			{
				lines = File.ReadAllLines (fullname);
				if (!LoadParadigms (fullname, lines, "#paradigm ", out errorMessage)) return false;
				foreach (string nof in Dictionary.GetAllNofFiles (fullname))
				{
					string nofname = Path.Combine (Path.GetDirectoryName (fullname), nof);
					if (projectMode) nofname = Path.Combine (projectDir, "-" + Lan.IsoName + "-LA-00" + nof);
					if (!LoadParadigms (nofname, File.ReadAllLines (nofname), "", out errorMessage)) return false;
				}
			}
			catch (Exception e)
			{
				errorMessage = "Cannot load dictionary " + fullname + ": " + e.Message;
				return false;
			}
			foreach (string line in lines)
			{
				if (line.Trim () == "" || line[0] == '#') continue;
				ArrayList pairs = InflectEntry (line, out errorMessage);
				if (pairs == null)
				{
					errorMessage = fullname + ": " + errorMessage;
					return false;
				}
				for (int i = 0; i < pairs.Count; i += 2)
				{
					string key = ((string) pairs[i]).ToLower (Lan.CultureInfo);
					AddTo (hDelaf, key, (string) pairs[i] + "," + (string) pairs[i + 1]);
					AddTo (hEntries, key, line);
				}
			}
			return true;
		}

		static void AddTo(Hashtable h, string key, string value)
		{
			ArrayList l = (ArrayList) h[key];
			if (l == null) h[key] = l = new ArrayList ();
			if (!l.Contains (value)) l.Add (value);
		}

		//------------------------------------------------------------------
		// Engine.LoadParadigms: the rules "NAME = expression ;" of the lines of file fullname that
		// start with prefix; prefix "" (a .nof file) takes every line but the comments ('#')
		//------------------------------------------------------------------
		bool LoadParadigms(string fullname, string[] lines, string prefix, out string errorMessage)
		{
			errorMessage = null;
			StringBuilder sb = new StringBuilder ();
			foreach (string line in lines)
				if (prefix == "" ? !line.TrimStart ().StartsWith ("#") : line.StartsWith (prefix)) sb.Append (line.Substring (prefix.Length)).Append (' ');
			foreach (string rule in sb.ToString ().Split (';'))
			{
				if (rule.Trim () == "") continue;
				int eq = rule.IndexOf ('=');
				if (eq == -1)
				{
					errorMessage = fullname + ": invalid paradigm \"" + rule.Trim () + "\"";
					return false;
				}
				paradigms[rule.Substring (0, eq).Trim ()] = new Regexp (rule.Substring (eq + 1).Trim ()).Grm.PrepareForParsing ();
			}
			return true;
		}

		//------------------------------------------------------------------
		// Engine.InflectEntry: the pairs (form, "lemma,CAT+feat+inflection") of a dictionary entry;
		// null and a message when it cannot be inflected
		//------------------------------------------------------------------
		ArrayList InflectEntry(string entry, out string errorMessage)
		{
			errorMessage = null;
			string form, lemma, category;
			string[] features;
			if (!Dictionary.ParseDELAF (entry, out form, out lemma, out category, out features))
			{
				errorMessage = "invalid entry \"" + entry + "\"";
				return null;
			}
			string flx = Dictionary.LookFor ("FLX", features);
			StringBuilder info = new StringBuilder (category);
			if (features != null)
				foreach (string f in features)
					if (!f.StartsWith ("FLX=")) info.Append ('+').Append (f);
			ArrayList res = new ArrayList ();
			if (flx == null)
			{
				res.Add (form);
				res.Add (lemma + "," + info);
				return res;
			}
			Gram g = (Gram) paradigms[flx];
			if (g == null)
			{
				errorMessage = "unknown paradigm " + flx + " in \"" + entry + "\"";
				return null;
			}
			if (paradigmCategories[flx] == null) paradigmCategories[flx] = new ArrayList ();
			if (!((ArrayList) paradigmCategories[flx]).Contains (category)) ((ArrayList) paradigmCategories[flx]).Add (category);
			string[] forms, suffixes;
			if (!g.Inflect (Lan, form, out forms, out suffixes, paradigms, out errorMessage)) return null;
			for (int i = 0; i < forms.Length; i++)
			{
				res.Add (forms[i]);
				res.Add (lemma + "," + info + (suffixes[i] == "" ? "" : "+" + suffixes[i]));
			}
			return res;
		}

		//------------------------------------------------------------------
		// Engine.LookupAllSDics: the dictionary entries that give the word form (simple or compound)
		//------------------------------------------------------------------
		public ArrayList LookupAllSDics(string word)
		{
			if (hEntries == null) return null;
			return (ArrayList) hEntries[word.Trim ().ToLower (Lan.CultureInfo)];
		}

		//------------------------------------------------------------------
		// Engine.InflectSolutions: [form0, label0, form1, label1, ...] for all the forms of the entries
		//------------------------------------------------------------------
		public ArrayList InflectSolutions(ArrayList lexEntries)
		{
			ArrayList res = new ArrayList ();
			foreach (string entry in lexEntries)
			{
				string errorMessage;
				ArrayList pairs = InflectEntry (entry, out errorMessage);
				if (pairs != null) res.AddRange (pairs);
			}
			return res;
		}

		//------------------------------------------------------------------
		// Engine.GetInflectionalParadigms: the names of the loaded paradigms that inflect lemma into
		// every form given in fields[1..], and that entries of the category given there use
		//------------------------------------------------------------------
		public ArrayList GetInflectionalParadigms(Language lan, string lemma, string[] fields)
		{
			ArrayList res = new ArrayList ();
			if (paradigms == null) return res;
			ArrayList names = new ArrayList (paradigms.Keys);
			names.Sort ();
			foreach (string name in names)
			{
				string[] forms, suffixes;
				string errorMessage;
				if (!((Gram) paradigms[name]).Inflect (lan, lemma, out forms, out suffixes, paradigms, out errorMessage)) continue;
				bool fits = true;
				for (int i = 1; i < fields.Length && fits; i++)
				{
					string f = fields[i].Trim ();
					if (f == "") continue;
					if (Char.IsUpper (f[0]))
					{
						ArrayList cats = (ArrayList) paradigmCategories[name];
						int plus = f.IndexOf ('+');
						fits = cats == null || cats.Contains (plus == -1 ? f : f.Substring (0, plus));
					}
					else
						fits = Array.IndexOf (forms, f) != -1;
				}
				if (fits) res.Add (name);
			}
			return res;
		}

		//------------------------------------------------------------------
		// Engine.Tokenize: splits each text unit into tokens (word forms, digits, delimiters; XML tags
		// are skipped in XML texts), adds the analyses of every word form and compound as annotations
		// with their transitions, and records the word forms that have none in hUnknowns.
		// hTokenTexts counts the tokens.
		//------------------------------------------------------------------
		public bool Tokenize(Corpus corpus, Ntext text, ArrayList annotations, Hashtable hTokenTexts, out string errorMessage)
		{
			errorMessage = null;
			if (hDelaf == null)
			{
				errorMessage = "No linguistic resources are loaded";
				return false;
			}
			Hashtable hLexemes = corpus != null ? corpus.hLexemes : text.hLexemes;
			Hashtable hUnknowns = corpus != null ? corpus.hUnknowns : null;	// counted anew by each analysis (FormCorpus resets the corpus's)
			if (hLexemes == null) hLexemes = new Hashtable ();
			if (hUnknowns == null) hUnknowns = new Hashtable ();
			if (corpus != null) { corpus.hLexemes = hLexemes; corpus.hUnknowns = hUnknowns; }
			else { text.hLexemes = hLexemes; text.hUnknowns = hUnknowns; }
			string buffer = text.buffer;
			text.nbOfTokens = text.nbOfWords = 0;
			for (int tunb = 1; tunb < text.mft.tuAddresses.Length; tunb++)
			{
				int tuaddress = text.mft.tuAddresses[tunb], tuend = tuaddress + text.mft.tuLengths[tunb];
				ArrayList words = new ArrayList ();	// begin and end of each word form
				for (int i = tuaddress; i < tuend; )
				{
					int end = i + 1;
					if (MoveBegAddressOutOfSpaces (buffer, text.XmlNodes != null, ref i)) continue;
					if (Language.IsLetter (buffer[i]))
					{
						while (end < tuend && Language.IsLetter (buffer[end])) end++;
						words.Add (i);
						words.Add (end);
						text.nbOfWords++;
					}
					text.nbOfTokens++;
					string token = buffer.Substring (i, end - i);
					hTokenTexts[token] = hTokenTexts[token] == null ? 1 : (int) hTokenTexts[token] + 1;
					i = end;
				}
				for (int w = 0; w < words.Count; w += 2)
				{
					int beg = (int) words[w];
					bool known = false;
					// the word form alone, then the compounds that start with it (up to 6 words)
					for (int w2 = w; w2 < words.Count && w2 < w + 12; w2 += 2)
					{
						int end = (int) words[w2 + 1];
						string form = buffer.Substring (beg, end - beg);
						if (w2 > w && form.IndexOf ('\n') != -1) break;
						ArrayList analyses = (ArrayList) hDelaf[form.ToLower (Lan.CultureInfo)];
						if (analyses == null) continue;
						if (w2 == w) known = true;
						foreach (string analysis in analyses)
						{
							string annotation = form.Replace (",", "\\,") + analysis.Substring (analysis.IndexOf (','));
							AddLexemeToText (annotations, hLexemes, annotation, text.mft, tunb, (beg - tuaddress) * 100, (end - tuaddress) * 100);
						}
					}
					if (known) continue;
					int wend = (int) words[w + 1];
					string word = buffer.Substring (beg, wend - beg);
					foreach (string analysis in Analyze (word))
					{
						known = true;
						AddLexemeToText (annotations, hLexemes, word.Replace (",", "\\,") + "," + analysis, text.mft, tunb, (beg - tuaddress) * 100, (wend - tuaddress) * 100);
					}
					if (!known) hUnknowns[word] = hUnknowns[word] == null ? 1 : (int) hUnknowns[word] + 1;
				}
			}
			return true;
		}

		//------------------------------------------------------------------
		// Engine.LookupAndAnalyzeSimpleOrCompound: the analyses "form,lemma,CAT+feat" of a word
		// form, simple or compound, from the dictionaries and the morphological grammars
		//------------------------------------------------------------------
		internal ArrayList LookupAndAnalyzeSimpleOrCompound(string word, out string errorMessage)
		{
			errorMessage = null;
			ArrayList res = new ArrayList ();
			if (hDelaf == null) return res;
			ArrayList analyses = (ArrayList) hDelaf[word.Trim ().ToLower (Lan.CultureInfo)];
			if (analyses != null) res.AddRange (analyses);
			if (res.Count == 0)
				foreach (string a in Analyze (word.Trim ())) res.Add (word.Trim () + "," + a);
			return res;
		}

		//------------------------------------------------------------------
		// Engine.Derive: the analyses "form,lemma,CAT+feat" of every form of the lexeme's lemma that
		// agrees with the constraint (such as "N+p" or "V+PP")
		//------------------------------------------------------------------
		ArrayList Derive(string lexeme, string constraint)
		{
			ArrayList res = new ArrayList ();
			string form, lemma, info, cat, lem;
			string[] fs;
			bool negation;
			if (lexeme == null || hEntries == null || !Dictionary.ParseDELAF (lexeme, out form, out lemma, out info)) return res;
			Dictionary.ParseLexicalConstraintRightSide (constraint, out cat, out lem, out fs, out negation);
			if (HashForms == null) HashForms = new Hashtable ();
			ArrayList pairs = (ArrayList) HashForms[lemma];
			if (pairs == null)
			{
				pairs = new ArrayList ();
				ArrayList entries = (ArrayList) hEntries[lemma.ToLower (Lan.CultureInfo)];
				if (entries != null) pairs = InflectSolutions (entries);
				HashForms[lemma] = pairs;
			}
			for (int i = 0; i < pairs.Count; i += 2)
			{
				string analysis = (string) pairs[i] + "," + (string) pairs[i + 1];
				string e, l, c;
				string[] f;
				if (Dictionary.ParseDELAF (analysis, out e, out l, out c, out f) && l == lemma
					&& Mft.Agrees (l, c, f, cat, lem, fs) != negation && !res.Contains (analysis)) res.Add (analysis);
			}
			return res;
		}

		//------------------------------------------------------------------
		// Engine.ComputeDerivations: operations "_P" give the value of property P of the lexeme;
		// "$N+p" the forms of its lemma that agree with N+p
		//------------------------------------------------------------------
		internal ArrayList ComputeDerivations(string operations, string lexeme, out Language lan, out string errorMessage)
		{
			lan = Lan;
			errorMessage = null;
			ArrayList res = new ArrayList ();
			string form, lemma, info;
			if (lexeme == null || !Dictionary.ParseDELAF (lexeme, out form, out lemma, out info))
			{
				errorMessage = "not a lexeme: " + lexeme;
				return null;
			}
			if (operations.StartsWith ("_"))
			{
				string value = Dictionary.GetPropertyValue (operations.Substring (1), info);
				if (value != null) res.Add (value);
			}
			else
				foreach (string analysis in Derive (lexeme, operations.TrimStart ('$')))
					res.Add (analysis.Substring (0, Dictionary.IndexOf (",", analysis)).Replace ("\\,", ","));
			return res.Count == 0 ? null : res;
		}

		internal string[] ComputeDerivations(string operations, ArrayList lexemes, string text, ArrayList positions, out Language lan, int begLabel, int endLabel)
		{
			string errorMessage;
			ArrayList res = ComputeDerivations (operations, lexemes == null || lexemes.Count == 0 ? null : (string) lexemes[0], out lan, out errorMessage);
			return res == null ? null : (string[]) res.ToArray (typeof (string));
		}

		//------------------------------------------------------------------
		// Engine.ComputeDerivations: the lexeme symbols "<form,lemma,CAT+feat>" of the forms of the
		// lexeme's lemma that agree with target (such as "V+PP")
		//------------------------------------------------------------------
		public string[] ComputeDerivations(string lexemeSymbol, string target)
		{
			ArrayList lexemes = null;
			Dictionary.NormalizeLexemeSymbol (lexemeSymbol, this, ref lexemes);
			if (lexemes == null) return null;
			ArrayList res = new ArrayList ();
			foreach (string lexeme in lexemes)
				foreach (string analysis in Derive (lexeme, target))
					if (!res.Contains ("<" + analysis + ">")) res.Add ("<" + analysis + ">");
			return (string[]) res.ToArray (typeof (string));
		}
	}
}
