using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Gram: a graph ready to run. State 0 is initial, state 1 is final; States[i] is the list of
	/// transitions { label number, target state } that leave state i, and Labels[n] the label
	/// "input" or "input/output" of transition label n ("&lt;E&gt;": empty).
	/// </summary>
	[Serializable]
	public class Gram
	{
		public ArrayList	States;
		public ArrayList	Labels;
		[NonSerialized] public bool	missingsome;	// the last generation could not produce every path

		//------------------------------------------------------------------
		// Gram.Gram: an initial and a final state
		//------------------------------------------------------------------
		public Gram()
		{
			States = new ArrayList ();
			Labels = new ArrayList ();
			AddState ();
			AddState ();
		}

		//------------------------------------------------------------------
		// Gram.AddState
		//------------------------------------------------------------------
		public int AddState()
		{
			return States.Add (new ArrayList ());
		}

		//------------------------------------------------------------------
		// Gram.AddTransition
		//------------------------------------------------------------------
		public void AddTransition(int from, string label, int to)
		{
			int n = Labels.IndexOf (label);
			if (n == -1) n = Labels.Add (label);
			((ArrayList) States[from]).Add (new int[] { n, to });
		}

		//------------------------------------------------------------------
		// Gram.PrepareForParsing
		//------------------------------------------------------------------
		public Gram PrepareForParsing()
		{
			return this;
		}

		//------------------------------------------------------------------
		// Gram.SplitLabel: "input/output" -> input, output (null: none)
		//------------------------------------------------------------------
		internal static void SplitLabel(string label, out string input, out string output)
		{
			int slash = -1;
			for (int i = 0; i < label.Length; i++)
			{
				if (label[i] == '\\') { i++; continue; }
				if (label[i] == '"') { int e = label.IndexOf ('"', i + 1); if (e == -1) break; i = e; continue; }
				if (label[i] == '<') { int e = label.IndexOf ('>', i + 1); if (e == -1) break; i = e; continue; }
				if (label[i] == '/') { slash = i; break; }
			}
			input = slash == -1 ? label : label.Substring (0, slash);
			output = slash == -1 ? null : label.Substring (slash + 1);
			if (input == "<E>") input = "";
		}

		//------------------------------------------------------------------
		// Gram.Paths: every path from the initial to the final state, as pairs (input, output) in
		// res; false if the graph has more than maxpaths paths
		//------------------------------------------------------------------
		internal bool Paths(ArrayList res, int maxpaths)
		{
			return Explore (0, "", "", new int[States.Count], res, maxpaths);
		}

		bool Explore(int state, string input, string output, int[] visits, ArrayList res, int maxpaths)
		{
			if (state == 1)
			{
				if (res.Count >= 2 * maxpaths) return false;
				res.Add (input);
				res.Add (output);
			}
			if (visits[state] > 0) return true;	// a loop is taken once
			visits[state]++;
			bool ok = true;
			foreach (int[] t in (ArrayList) States[state])
			{
				string i, o;
				SplitLabel ((string) Labels[t[0]], out i, out o);
				string newoutput = output;
				if (o != null && o != "") newoutput = output == "" ? o : output + "+" + o;
				if (!Explore (t[1], input + i, newoutput, visits, res, maxpaths)) { ok = false; break; }
			}
			visits[state]--;
			return ok;
		}

		//------------------------------------------------------------------
		// Gram.Inflect: the forms of lemma, one per path; suffixes[i] is the output of form i
		//------------------------------------------------------------------
		public bool Inflect(Language lan, string lemma, out string[] forms, out string[] suffixes, Hashtable paradigms, out string errorMessage)
		{
			forms = suffixes = null;
			errorMessage = null;
			ArrayList paths = new ArrayList ();
			if (!Paths (paths, 10000))
			{
				errorMessage = "too many forms";
				return false;
			}
			if (paths.Count == 0)
			{
				errorMessage = "the expression gives no form: it is empty or malformed";
				return false;
			}
			forms = new string[paths.Count / 2];
			suffixes = new string[paths.Count / 2];
			for (int i = 0; i < forms.Length; i++)
			{
				int cursor;
				string command = (string) paths[2 * i];
				forms[i] = ProcessInflection (lan, lemma, command, out cursor);
				suffixes[i] = (string) paths[2 * i + 1];
				if (forms[i].IndexOf ('<') != -1 && command.IndexOf ('<') != -1)
				{
					errorMessage = "command " + command + " cannot be applied to " + lemma;
					return false;
				}
			}
			return true;
		}

		//------------------------------------------------------------------
		// Gram.ProcessInflection: applies a command to word, the cursor starting at its end.
		// Characters are inserted at the cursor; operators: <E> nothing, <B>/<Bn> delete left,
		// <BW> delete the word left, <S>/<Sn> delete right, <D> duplicate the left character,
		// <L>/<Ln> <R>/<Rn> move, <LW>/<RW> to the start/end of the word, <P>/<Pn> <N>/<Nn> to the
		// end of the previous/next word, <PW>/<NW> to the end of the first/last word, <A> remove
		// the accent of the left character, <À> <Á> add one. An operator that cannot be
		// applied leaves the rest of the command, from it, at the cursor.
		//------------------------------------------------------------------
		public static string ProcessInflection(Language lan, string word, string command, out int cursorPosition)
		{
			StringBuilder s = new StringBuilder (word);
			int c = s.Length;
			int i = 0;
			while (i < command.Length)
			{
				char ch = command[i];
				if (ch == '"')
				{
					int e = command.IndexOf ('"', i + 1);
					if (e == -1) e = command.Length;
					string lit = command.Substring (i + 1, e - i - 1);
					s.Insert (c, lit);
					c += lit.Length;
					i = e + 1;
					continue;
				}
				if (ch == '\\' && i + 1 < command.Length)
				{
					s.Insert (c++, command[i + 1]);
					i += 2;
					continue;
				}
				if (ch != '<')
				{
					s.Insert (c++, ch);
					i++;
					continue;
				}
				int end = command.IndexOf ('>', i);
				if (end == -1 || !ApplyOperator (s, ref c, command.Substring (i + 1, end - i - 1)))
				{
					s.Insert (c, command.Substring (i));
					break;
				}
				i = end + 1;
			}
			cursorPosition = c;
			return s.ToString ();
		}

		static bool IsWordChar(StringBuilder s, int i)
		{
			return Char.IsLetterOrDigit (s[i]);
		}

		//------------------------------------------------------------------
		// Gram.ApplyOperator: false if op is unknown or goes out of the word
		//------------------------------------------------------------------
		static bool ApplyOperator(StringBuilder s, ref int c, string op)
		{
			if (op.Length == 0) return false;
			if (op == "E") return true;
			if (op == "BW" || op == "LW")
			{
				int b = c;
				while (b > 0 && IsWordChar (s, b - 1)) b--;
				if (op == "BW") s.Remove (b, c - b);
				c = b;
				return true;
			}
			if (op == "RW")
			{
				while (c < s.Length && IsWordChar (s, c)) c++;
				return true;
			}
			if (op == "PW" || op == "NW")
			{
				int w = op == "PW" ? 0 : s.Length;
				if (op == "PW") { while (w < s.Length && !IsWordChar (s, w)) w++; while (w < s.Length && IsWordChar (s, w)) w++; }
				c = w;
				return true;
			}
			if (op == "A" || "ÀÁ".IndexOf (op) != -1)
			{
				if (c == 0) return false;
				string d = s[c - 1].ToString ().Normalize (NormalizationForm.FormD);
				string bare = d.Substring (0, 1);
				string accented = op == "A" ? bare : (bare + op.Normalize (NormalizationForm.FormD).Substring (1)).Normalize (NormalizationForm.FormC);
				if (accented.Length != 1) return false;
				s[c - 1] = accented[0];
				return true;
			}
			int n = 1;
			if (op.Length > 1 && !Int32.TryParse (op.Substring (1), NumberStyles.None, CultureInfo.InvariantCulture, out n)) return false;
			for (int k = 0; k < n; k++)
			{
				switch (op[0])
				{
					case 'B':
						if (c == 0) return false;
						s.Remove (--c, 1);
						break;
					case 'S':
						if (c >= s.Length) return false;
						s.Remove (c, 1);
						break;
					case 'D':
						if (c == 0) return false;
						s.Insert (c, s[c - 1]);
						c++;
						break;
					case 'L':
						if (c == 0) return false;
						c--;
						break;
					case 'R':
						if (c >= s.Length) return false;
						c++;
						break;
					case 'P':
						while (c > 0 && IsWordChar (s, c - 1)) c--;
						if (c == 0) return false;
						while (c > 0 && !IsWordChar (s, c - 1)) c--;
						if (c == 0) return false;
						break;
					case 'N':
						while (c < s.Length && IsWordChar (s, c)) c++;
						if (c == s.Length) return false;
						while (c < s.Length && !IsWordChar (s, c)) c++;
						while (c < s.Length && IsWordChar (s, c)) c++;
						break;
					default:
						return false;
				}
			}
			return true;
		}

		//------------------------------------------------------------------
		// Gram.GenerateParaphrases: the paths of the graph (the graphs it calls too, unless explore
		// is -1): for a transformation, the list of pairs (input side, output side), the inputs
		// separated by blanks with their variables "$(X ... $)"; otherwise one dictionary line
		// "sequence,output" per path into sw (without the paths that read a symbol such as <N> when
		// symbols is -1). missingsome tells if a loop or the deadline cut the generation.
		//------------------------------------------------------------------
		public ArrayList GenerateParaphrases(FormMain fm, int explore, int symbols, Hashtable grams, DateTime deadline, GramType type,
			Language lan, bool transformation, System.IO.StreamWriter sw, ref int nlines)
		{
			ArrayList paths = new ArrayList ();
			Generate (this, 0, null, new ArrayList (), "", grams, explore != -1, deadline, paths, 0);
			if (!transformation)
			{
				for (int i = 0; i < paths.Count; i += 2)
				{
					StringBuilder sequence = new StringBuilder ();
					bool symbol = false;
					foreach (string token in ((string) paths[i]).Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (token.StartsWith ("$(") || token == "$)") continue;
						symbol |= token.StartsWith ("<");
						if (sequence.Length > 0) sequence.Append (' ');
						sequence.Append (token.Replace ("\\", "").Replace (",", "\\,"));
					}
					if (symbol && symbols == -1) continue;
					string output = (string) paths[i + 1];
					sw.Write (sequence + (output == "" ? "" : "," + output) + "\n");
					nlines++;
				}
			}
			return paths;
		}

		// one path at a time; calls is the stack of { graph, return state }
		void Generate(Gram g, int state, object[] calls, ArrayList visits, string input, Hashtable grams, bool explore, DateTime deadline,
			ArrayList paths, int depth)
		{
			if (DateTime.Now > deadline || depth > 200 || paths.Count >= 200000) { missingsome = true; return; }
			if (state == 1)
			{
				if (calls == null)
				{
					paths.Add (input.Trim ());
					paths.Add (Outputs (visits));
				}
				else Generate ((Gram) calls[0], (int) calls[1], (object[]) calls[2], visits, input, grams, explore, deadline, paths, depth + 1);
			}
			foreach (int[] t in (ArrayList) g.States[state])
			{
				string key = g.GetHashCode () + ":" + state + ":" + t[0] + ":" + t[1];
				if (visits.Contains (key)) { missingsome = true; continue; }	// a loop is taken once
				string label = (string) g.Labels[t[0]], i, o;
				SplitLabel (label, out i, out o);
				visits.Add (key);
				visits.Add (o);
				if (i.StartsWith (":") && explore && grams[i.Substring (1)] != null)
					Generate ((Gram) grams[i.Substring (1)], 0, new object[] { g, t[1], calls }, visits, input, grams, explore, deadline, paths, depth + 1);
				else
					Generate (g, t[1], calls, visits, i == "" ? input : input + " " + i, grams, explore, deadline, paths, depth + 1);
				visits.RemoveRange (visits.Count - 2, 2);
			}
		}

		// the outputs of the transitions taken, one after the other
		static string Outputs(ArrayList visits)
		{
			StringBuilder sb = new StringBuilder ();
			for (int k = 1; k < visits.Count; k += 2)
				if (visits[k] != null) sb.Append ((string) visits[k]);
			return sb.ToString ();
		}
	}
}
