/*
 * Text helpers for dictionary lines, lexeme symbols, feature lists, properties and variables,
 * built on NextSeparator, which finds the next separator while skipping characters protected by
 * '\', quoted stretches and, when asked, nested "<...>" symbols. Unprotect removes the backslashes
 * once a field has been cut out. ParseDELAF cuts a line into entry, lemma and information,
 * SplitInfo takes the category off the information, and SplitFeatures cuts the rest at '+'. The
 * symbol parsers strip the angle brackets and reuse ParseDELAF, while the remaining methods read
 * or remove features and properties, scan outputs for variables and constraints, and turn values
 * into lexemes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Dictionary: parsing of lexical entries and annotations (DELAF lines "entry,lemma,CAT+f1+f2",
	/// lexeme symbols "&lt;entry,lemma,CAT+f1&gt;", features, properties "name=value", variables).
	/// Inside an entry, '\' protects the next character and "..." protects its content; inside the
	/// information part, "&lt;...&gt;" (a lexeme symbol as a property value) is protected too.
	/// </summary>
	public class Dictionary
	{
		//------------------------------------------------------------------
		// Dictionary.NextSeparator: index of the first unprotected char of seps from 'from', or -1
		//------------------------------------------------------------------
		static int NextSeparator(string s, int from, string seps, bool angles)
		{
			// depth counts open '<' when angles is true, and separators count only at depth 0, so
			// a '+' inside a value like "<eat,V+tr>" is skipped. Example: "a<b+c>+d" with "+"
			// gives 6.
			int depth = 0;
			for (int i = from; i < s.Length; i++)
			{
				char c = s[i];
				// A backslash protects the character after it, which is skipped whatever it is.
				if (c == '\\') { i++; continue; }
				if (c == '"')
				{
					int e = s.IndexOf ('"', i + 1);
					// A quote with no closing quote hides every later separator, so the result is
					// -1.
					if (e == -1) return -1;
					i = e;
					continue;
				}
				if (angles && c == '<') { depth++; continue; }
				// A '>' with no open '<' is not consumed here and can be returned as a separator;
				// ParseSequenceOfSymbols finds the end of a symbol this way.
				if (angles && c == '>' && depth > 0) { depth--; continue; }
				if (depth == 0 && seps.IndexOf (c) != -1) return i;
			}
			return -1;
		}

		//------------------------------------------------------------------
		// Dictionary.Unprotect: removes the '\' that protect characters
		//------------------------------------------------------------------
		static string Unprotect(string s)
		{
			if (s.IndexOf ('\\') == -1) return s;
			StringBuilder sb = new StringBuilder ();
			for (int i = 0; i < s.Length; i++)
			{
				// The character after each backslash is kept and the backslash dropped; a
				// backslash at the very end stays, so "a\,b" gives "a,b" and "ab\" stays "ab\".
				if (s[i] == '\\' && i + 1 < s.Length) i++;
				sb.Append (s[i]);
			}
			return sb.ToString ();
		}

		//------------------------------------------------------------------
		// Dictionary.SplitInfo: "CAT=v+f1+f2" -> category "CAT", rest "+f1+f2"
		//------------------------------------------------------------------
		static void SplitInfo(string info, out string category, out string rest)
		{
			// The category ends at the first unprotected '+' or '='; with neither, the whole
			// information is the category and rest is empty.
			int end = NextSeparator (info, 0, "+=", true);
			if (end == -1) { category = info; rest = ""; return; }
			category = info.Substring (0, end);
			// A '=' gives the category a value, which is skipped up to the next '+'. For
			// "CAT=v+f1+f2", end is 3 and then 5, so rest is "+f1+f2"; with no '+' after the
			// value, rest is empty.
			if (info[end] == '=')
			{
				end = NextSeparator (info, end, "+", true);
				if (end == -1) end = info.Length;
			}
			rest = info.Substring (end);
		}

		//------------------------------------------------------------------
		// Dictionary.SplitFeatures: "+f1+f2" -> { "f1", "f2" }; null if none
		//------------------------------------------------------------------
		static string[] SplitFeatures(string rest)
		{
			ArrayList res = new ArrayList ();
			int pos = 0;
			while (pos < rest.Length)
			{
				int end = NextSeparator (rest, pos, "+", true);
				if (end == -1) end = rest.Length;
				// Empty pieces, such as the one before a leading '+' or between "++", are dropped:
				// "+f1+f2" yields "f1" (1 to 3) and "f2" (4 to the end), and no feature at all
				// gives null.
				if (end > pos) res.Add (rest.Substring (pos, end - pos));
				pos = end + 1;
			}
			if (res.Count == 0) return null;
			return (string[]) res.ToArray (typeof (string));
		}

		//------------------------------------------------------------------
		// Dictionary.ParseDELAF: "entry,lemma,info" or "entry,info" (lemma = entry)
		//------------------------------------------------------------------
		public static bool ParseDELAF(string line, out string entry, out string lemma, out string info)
		{
			entry = lemma = info = null;
			if (line == null) return false;
			// The entry ends at the first unprotected comma; the second comma is searched with
			// angles on, so commas inside a "<...>" value in the information are not taken for it.
			int c1 = NextSeparator (line, 0, ",", false);
			if (c1 == -1) return false;
			int c2 = NextSeparator (line, c1 + 1, ",", true);
			entry = Unprotect (line.Substring (0, c1));
			// With one comma the lemma is the entry: "eats,V" gives eats, eats, V, while
			// "eats,eat,V+3+s" gives eats, eat, V+3+s.
			if (c2 == -1)
			{
				lemma = entry;
				info = line.Substring (c1 + 1);
			}
			else
			{
				lemma = Unprotect (line.Substring (c1 + 1, c2 - c1 - 1));
				info = line.Substring (c2 + 1);
			}
			string category, rest;
			SplitInfo (info, out category, out rest);
			// The line counts as an entry only if its category starts with a letter; entry, lemma
			// and info keep their values even when it does not.
			return category.Length > 0 && Char.IsLetter (category[0]);
		}

		public static bool ParseDELAF(string line, out string entry, out string lemma, out string category, out string[] features)
		{
			string rest;
			// This call resolves to the overload with a string out parameter, which returns the
			// features as an unsplit "+f1+f2" tail; they are cut up here and are null when there
			// are none.
			bool ok = ParseDELAF (line, out entry, out lemma, out category, out rest);
			features = ok ? SplitFeatures (rest) : null;
			return ok;
		}

		public static bool ParseDELAF(string line, out string entry, out string lemma, out string category, out string features)
		{
			string info;
			category = features = null;
			if (!ParseDELAF (line, out entry, out lemma, out info)) return false;
			SplitInfo (info, out category, out features);
			return true;
		}

		//------------------------------------------------------------------
		// Dictionary.ParseLexemeSymbol: "<entry,lemma,info>"
		//------------------------------------------------------------------
		public static bool ParseLexemeSymbol(string symbol, out string entry, out string lemma, out string info)
		{
			entry = lemma = info = null;
			// The string needs "<" and ">" around the content, and that content must then parse as
			// a dictionary line, so "<>" and "<eat>" are rejected.
			if (symbol == null || symbol.Length < 2 || symbol[0] != '<' || symbol[symbol.Length - 1] != '>') return false;
			return ParseDELAF (symbol.Substring (1, symbol.Length - 2), out entry, out lemma, out info);
		}

		public static bool ParseLexemeSymbol(string symbol, out string entry, out string lemma, out string category, out string[] features)
		{
			string info, rest;
			category = null;
			// Unlike the ParseDELAF overload, features is never null here: it is an empty array on
			// failure and when the symbol has no features.
			features = new string[0];
			if (!ParseLexemeSymbol (symbol, out entry, out lemma, out info)) return false;
			SplitInfo (info, out category, out rest);
			features = SplitFeatures (rest);
			if (features == null) features = new string[0];
			return true;
		}

		//------------------------------------------------------------------
		// Dictionary.ParseSymbol: a lexeme symbol, or a plain word form (isLexeme false)
		//------------------------------------------------------------------
		public static bool ParseSymbol(string symbol, out string lexeme, out string lemma, out string analysis, out string[] features, out bool isLexeme)
		{
			isLexeme = ParseLexemeSymbol (symbol, out lexeme, out lemma, out analysis, out features);
			if (!isLexeme)
			{
				// A plain word form is returned whole as lexeme, with lemma, analysis and features
				// all null.
				lexeme = symbol;
				lemma = analysis = null;
				features = null;
			}
			return isLexeme;
		}

		//------------------------------------------------------------------
		// Dictionary.ParseSequenceOfSymbols: "<a,N> word <b,V>" -> { "<a,N>", "word", "<b,V>" }
		//------------------------------------------------------------------
		public static string[] ParseSequenceOfSymbols(string sequence)
		{
			ArrayList res = new ArrayList ();
			int i = 0;
			while (sequence != null && i < sequence.Length)
			{
				if (Char.IsWhiteSpace (sequence[i])) { i++; continue; }
				int end;
				if (sequence[i] == '<')
				{
					end = NextSeparator (sequence, i + 1, ">", true);
					// One unclosed '<' makes the whole result null.
					if (end == -1) return null;
					end++;
				}
				else
				{
					end = i;
					// A word form runs up to whitespace or a '<', so "word<b,V>" gives two
					// symbols; a backslash makes the next character part of the word.
					while (end < sequence.Length && !Char.IsWhiteSpace (sequence[end]) && sequence[end] != '<')
					{
						if (sequence[end] == '\\') end++;
						end++;
					}
					if (end > sequence.Length) end = sequence.Length;
				}
				res.Add (sequence.Substring (i, end - i));
				i = end;
			}
			// A null, empty or all-blank sequence gives one empty symbol, not an empty array.
			if (res.Count == 0) return new string[] { "" };
			return (string[]) res.ToArray (typeof (string));
		}

		//------------------------------------------------------------------
		// Dictionary.IsALexeme, IsALexicalSymbol: "<entry,lemma,info>"; IsALexicalAnnotation: "entry,lemma,info"
		//------------------------------------------------------------------
		public static bool IsALexeme(string s)
		{
			string e, l, i;
			return ParseLexemeSymbol (s, out e, out l, out i);
		}

		public static bool IsALexicalSymbol(string s)
		{
			return IsALexeme (s);
		}

		public static bool IsALexicalAnnotation(string s)
		{
			string e, l, i;
			return ParseDELAF (s, out e, out l, out i);
		}

		//------------------------------------------------------------------
		// Dictionary.IndexOf: first occurrence of pattern in s outside quotes and protected characters
		//------------------------------------------------------------------
		public static int IndexOf(string pattern, string s)
		{
			return IndexOf (pattern, s, 0);
		}

		public static int IndexOf(string pattern, string s, int start)
		{
			// The protection rules are the same as in NextSeparator, without angle nesting:
			// matches inside quotes or right after a backslash are not found, and an unclosed
			// quote ends the search with -1.
			for (int i = start; i < s.Length; i++)
			{
				if (s[i] == '\\') { i++; continue; }
				if (s[i] == '"')
				{
					int e = s.IndexOf ('"', i + 1);
					if (e == -1) return -1;
					i = e;
					continue;
				}
				if (String.CompareOrdinal (s, i, pattern, 0, pattern.Length) == 0) return i;
			}
			return -1;
		}

		//------------------------------------------------------------------
		// Dictionary.getFullVariableName: the name after the '$' at s[dollarIndex]; nextIndex is past it (and past a '#')
		//------------------------------------------------------------------
		public static string getFullVariableName(string s, int dollarIndex, out int nextIndex)
		{
			// Example: "$X#y" with dollarIndex 0 gives "X" and nextIndex 3, the '#' being skipped;
			// "$$G=" gives "$G" and stops at the '='.
			int i = dollarIndex + 1;
			// "$$X": a global variable keeps its second '$'
			if (i < s.Length && s[i] == '$') i++;
			while (i < s.Length && !Char.IsWhiteSpace (s[i]) && "#=,>+!<".IndexOf (s[i]) == -1) i++;
			// When no name character follows, the one character after the '$' is taken as the
			// name, so "$=" gives "=" and the scan still moves forward.
			if (i == dollarIndex + 1 && i < s.Length) i++;
			string name = s.Substring (dollarIndex + 1, i - dollarIndex - 1);
			if (i < s.Length && s[i] == '#') i++;
			nextIndex = i;
			return name;
		}

		//------------------------------------------------------------------
		// Dictionary.CleanupText: a matched piece of text as one line, its commas and quotes protected
		//------------------------------------------------------------------
		public static string CleanupText(string text, bool keeplayout)
		{
			StringBuilder sb = new StringBuilder ();
			// blank records that a space was just written, so a run of whitespace becomes one
			// space when keeplayout is false: "a,\n  b" gives "a\, b".
			bool blank = false;
			foreach (char c in text)
			{
				if (!keeplayout && Char.IsWhiteSpace (c))
				{
					if (!blank) sb.Append (' ');
					blank = true;
					continue;
				}
				blank = false;
				// Commas, quotes and backslashes are prefixed with '\' so that the result can sit
				// inside an entry field read by NextSeparator and Unprotect.
				if (c == ',' || c == '"' || c == '\\') sb.Append ('\\');
				sb.Append (c);
			}
			return sb.ToString ();
		}

		//------------------------------------------------------------------
		// Dictionary.CleanUpDoubleQuotesInInfo: +tr="x y" -> +tr=x y
		//------------------------------------------------------------------
		public static string CleanUpDoubleQuotesInInfo(string info)
		{
			if (info == null) return null;
			return info.Replace ("\"", "");
		}

		//------------------------------------------------------------------
		// Dictionary.GetPropertyNameValue: "name=value" -> name, value; "feature" -> feature, null
		//------------------------------------------------------------------
		public static void GetPropertyNameValue(string feature, out string name, out string value)
		{
			// A leading '+' is dropped and the text splits at the first '=', with no protection
			// rules: "+tr=x y" gives tr and "x y", and "name=" gives name and an empty value.
			if (feature.StartsWith ("+")) feature = feature.Substring (1);
			int eq = feature.IndexOf ('=');
			if (eq == -1)
			{
				name = feature;
				value = null;
				return;
			}
			name = feature.Substring (0, eq);
			value = feature.Substring (eq + 1);
		}

		//------------------------------------------------------------------
		// Dictionary.GetPropertyValue: value of property name in "CAT+f+name=value+..."; null if none
		//------------------------------------------------------------------
		public static string GetPropertyValue(string propertyName, string analysis)
		{
			string category, rest;
			// Only the features after the category are searched, never a value the category
			// carries, and a bare feature of that name gives null: GetPropertyValue("tr",
			// "V+tr=x+f") is "x".
			SplitInfo (analysis, out category, out rest);
			return LookFor (propertyName, SplitFeatures (rest), true);
		}

		//------------------------------------------------------------------
		// Dictionary.LookFor: the value of "name=value", or the feature "name"; null if absent
		//------------------------------------------------------------------
		public static string LookFor(string name, string[] features)
		{
			return LookFor (name, features, false);
		}

		static string LookFor(string name, string[] features, bool propertyonly)
		{
			if (features == null) return null;
			foreach (string f in features)
			{
				string n, v;
				GetPropertyNameValue (f, out n, out v);
				if (n != name) continue;
				if (v != null) return v;
				// With propertyonly set, a bare feature of that name is passed over and the search
				// goes on to later features; names compare case-sensitively and the first match
				// wins.
				if (!propertyonly) return n;
			}
			return null;
		}

		//------------------------------------------------------------------
		// Dictionary.LookForAtBeg: "XREF=12.2+..." -> "12.2" for name XREF; null if info does not start with name
		//------------------------------------------------------------------
		public static string LookForAtBeg(string name, string info)
		{
			// Example: "XREF=12.2+f" gives "12.2" (from 5 up to the '+' at 9); "XREF" and "XREF+f"
			// give an empty string; "XREFS" gives null.
			if (info == null || !info.StartsWith (name)) return null;
			if (info.Length == name.Length) return "";
			char c = info[name.Length];
			if (c == '+') return "";
			if (c != '=') return null;
			int end = NextSeparator (info, name.Length, "+", true);
			if (end == -1) end = info.Length;
			return info.Substring (name.Length + 1, end - name.Length - 1);
		}

		//------------------------------------------------------------------
		// Dictionary.GetRidOfSpecialFeatures: "+f1+f2" without the engine's own features
		//------------------------------------------------------------------
		static readonly string[] specialFeatures = { "FXC", "NW", "ONE", "ONCE", "EXCLUDE", "UNAMB", "FLX", "DRV" };

		public static string GetRidOfSpecialFeatures(string[] features)
		{
			return GetRidOf (features, false);
		}

		//------------------------------------------------------------------
		// Dictionary.GetRidOfSpecialFeaturesPlus: the same, without XREF (drawn as a link)
		//------------------------------------------------------------------
		public static string GetRidOfSpecialFeaturesPlus(string[] features)
		{
			return GetRidOf (features, true);
		}

		static string GetRidOf(string[] features, bool xref)
		{
			if (features == null) return "";
			StringBuilder sb = new StringBuilder ();
			foreach (string f in features)
			{
				string n, v;
				GetPropertyNameValue (f, out n, out v);
				// Features are matched by name, so "FLX=..." is dropped as well as "FLX", and so
				// are names starting with "ONE$" or "ONCE$"; a null array gives an empty string.
				if (Array.IndexOf (specialFeatures, n) != -1 || n.StartsWith ("ONE$") || n.StartsWith ("ONCE$")) continue;
				if (xref && n == "XREF") continue;
				sb.Append ('+');
				sb.Append (f);
			}
			return sb.ToString ();
		}

		//------------------------------------------------------------------
		// Dictionary.getallfeatureswithoutplus: "+INF+np" -> { "INF", "np" }
		//------------------------------------------------------------------
		public static string[] getallfeatureswithoutplus(string s)
		{
			string[] res = SplitFeatures (s);
			return res == null ? new string[0] : res;
		}

		//------------------------------------------------------------------
		// Dictionary.splitallfeatureswithplusorminus: "+Passive-Neg" -> { "+Passive", "-Neg" }
		//------------------------------------------------------------------
		public static string[] splitallfeatureswithplusorminus(string s)
		{
			ArrayList res = new ArrayList ();
			int pos = 0;
			while (pos < s.Length)
			{
				// The search starts one past pos so that the sign at pos stays with its feature:
				// "+Passive-Neg" is cut at 8 into "+Passive" and "-Neg".
				int end = NextSeparator (s, pos + 1, "+-", true);
				if (end == -1) end = s.Length;
				string f = s.Substring (pos, end - pos).Trim ();
				if (f.Length > 0)
				{
					// A first piece without a sign gets a '+', so "N" gives "+N"; a lone sign is
					// dropped.
					if (f[0] != '+' && f[0] != '-') f = "+" + f;
					if (f.Length > 1) res.Add (f);
				}
				pos = end;
			}
			return (string[]) res.ToArray (typeof (string));
		}

		//------------------------------------------------------------------
		// Dictionary.ONCERemove: removes the "+ONCE..." markers of an output
		//------------------------------------------------------------------
		public static string ONCERemove(string output)
		{
			if (output == null) return "";
			int pos;
			// Dictionary.IndexOf is used, so a quoted or protected "+ONCE" stays, and the loop
			// ends once no unprotected marker is left.
			while ((pos = IndexOf ("+ONCE", output)) != -1)
			{
				// The marker runs to the next '+', space or '#', or to the end: "+N+ONCE$X+f"
				// becomes "+N+f".
				int end = pos + 5;
				while (end < output.Length && output[end] != '+' && output[end] != ' ' && output[end] != '#') end++;
				output = output.Remove (pos, end - pos);
			}
			return output;
		}

		//------------------------------------------------------------------
		// Dictionary.IsThereALexicalConstraint: an output holds a constraint "<$X=:...>" (or =, !=, ?)
		//------------------------------------------------------------------
		public static bool IsThereALexicalConstraint(ArrayList outputs)
		{
			if (outputs == null) return false;
			foreach (object o in outputs)
			{
				string s = o as string;
				if (s == null) continue;
				int pos = 0;
				// Only the start is checked: any '<' followed by '$' or "!$" counts, whatever
				// comes after it, and items that are not strings are skipped.
				while ((pos = s.IndexOf ('<', pos)) != -1)
				{
					pos++;
					int p = pos;
					if (p < s.Length && s[p] == '!') p++;
					if (p < s.Length && s[p] == '$') return true;
				}
			}
			return false;
		}

		//------------------------------------------------------------------
		// Dictionary.ParseLexicalConstraintRightSide: "N+Hum-Conc", "eat,V", "<eat,V+tr>", "eat", "!N"
		//------------------------------------------------------------------
		public static void ParseLexicalConstraintRightSide(string right, out string category, out string lemma, out string[] features, out bool flatfeatures)
		{
			category = lemma = null;
			features = null;
			right = right.Trim ();
			// A leading '!' only sets flatfeatures and is removed before parsing.
			flatfeatures = right.StartsWith ("!");
			if (flatfeatures) right = right.Substring (1).Trim ();
			if (right.StartsWith ("<") && right.EndsWith (">")) right = right.Substring (1, right.Length - 2);
			string info = right;
			int comma = NextSeparator (right, 0, ",", false);
			if (comma != -1)
			{
				lemma = Unprotect (right.Substring (0, comma));
				info = right.Substring (comma + 1);
				// "eats,eat,V": the lemma is the second field
				int comma2 = NextSeparator (right, comma + 1, ",", true);
				if (comma2 != -1)
				{
					lemma = Unprotect (right.Substring (comma + 1, comma2 - comma - 1));
					info = right.Substring (comma2 + 1);
				}
			}
			int end = NextSeparator (info, 0, "+-", true);
			string cat = end == -1 ? info : info.Substring (0, end);
			// The text before the first '+' or '-' is a category when it starts with an upper-case
			// letter, and otherwise a lemma unless a comma already gave one: "N+Hum-Conc" gives
			// category N, "eat" gives lemma eat, and "eat,V+tr" gives lemma eat, category V and
			// features { "+tr" }.
			if (cat.Length > 0 && Char.IsUpper (cat[0])) category = cat;
			else if (cat.Length > 0 && lemma == null) lemma = Unprotect (cat);
			if (end != -1)
			{
				string[] fs = splitallfeatureswithplusorminus (info.Substring (end));
				if (fs.Length > 0) features = fs;
			}
		}

		//------------------------------------------------------------------
		// Dictionary.GetAllNofFiles: the paradigm files a .dic uses ("#use NAME.nof")
		//------------------------------------------------------------------
		public static ArrayList GetAllNofFiles(string dicFile)
		{
			ArrayList res = new ArrayList ();
			try
			{
				foreach (string line in File.ReadAllLines (dicFile))
				{
					string l = line.Trim ();
					// Only lines that begin, after trimming, with "#use " and name a file ending
					// in ".nof" count, each name once and case-sensitively.
					if (!l.StartsWith ("#use ")) continue;
					string name = l.Substring (5).Trim ();
					if (name.EndsWith (".nof") && !res.Contains (name)) res.Add (name);
				}
			}
			catch (Exception)
			{
			}
			// A file that cannot be read gives an empty list instead of an exception.
			return res;
		}

		//------------------------------------------------------------------
		// Dictionary.NormalizeLexemeSymbol: the lexemes "form,lemma,CAT+feat" that a value stands
		// for: a lexeme symbol, a lexeme, or the analyses of a word form; lexemes stays null if none
		//------------------------------------------------------------------
		public static void NormalizeLexemeSymbol(string value, Engine engine, ref ArrayList lexemes)
		{
			if (value == null) return;
			ArrayList res;
			// A lexeme symbol loses its angle brackets, an annotation is kept as it is, and
			// anything else goes to the engine's lookup, whose error message is ignored.
			if (IsALexeme (value)) res = new ArrayList (new string[] { value.Substring (1, value.Length - 2) });
			else if (IsALexicalAnnotation (value)) res = new ArrayList (new string[] { value });
			else
			{
				string errorMessage;
				res = engine.LookupAndAnalyzeSimpleOrCompound (value, out errorMessage);
			}
			// lexemes is created only when there is something to add, so it stays null if nothing
			// was found; items already in it are kept and the new ones appended.
			if (res == null || res.Count == 0) return;
			if (lexemes == null) lexemes = new ArrayList ();
			lexemes.AddRange (res);
		}
	}
}
