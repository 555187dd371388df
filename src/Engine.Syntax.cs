using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Engine: grammars applied to the annotation structure of a text unit. A path of a grammar
	/// reads word forms, lexical symbols (&lt;N+p&gt;, &lt;table&gt;, &lt;table,N&gt;, &lt;NP&gt;),
	/// &lt;E&gt;, calls of graphs (:Name) and variables ($(X ... $)); each step of a solution has a
	/// position (x100, from the unit's start), a label (the annotation read, "$(X", "$)", ":Name",
	/// ":" or null) and an output. Outputs "&lt;NP" ... "&gt;" annotate what they enclose;
	/// "&lt;N&gt;" alone filters the annotations at its position.
	/// </summary>
	public partial class Engine
	{
		public ArrayList	synGrms;	// the syntactic grammars of the preferences
		ArrayList			morphGrms;	// the morphological grammars (.nom) of the preferences
		bool				insideWord;	// matching the letters of one word: no word boundaries
		bool				xmlText;	// the text's units are XML elements: tags are skipped as blanks
		const int			maxSolutions = 2000;

		// one step of a path, linked to the previous one
		class Step
		{
			internal Step	prev;
			internal int	at, after;		// x100: where the step starts (blanks skipped when it reads), where it ends
			internal string	label, output;
			internal Step(Step p, int a, int af, string l, string o) { prev = p; at = a; after = af; label = l; output = o; }
		}

		// a graph call to return from
		class Frame
		{
			internal Frame	up;
			internal Gram	gram;
			internal int	state;
			internal Frame(Frame u, Gram g, int s) { up = u; gram = g; state = s; }
		}

		//------------------------------------------------------------------
		// Engine.LoadGrammars: the .nog (or .nom) files of a resource list
		//------------------------------------------------------------------
		bool LoadGrammars(ArrayList resources, string folder, string tag, string extension, ArrayList grammars, out string errorMessage)
		{
			errorMessage = null;
			if (resources == null) return true;
			ArrayList sorted = new ArrayList (resources);
			sorted.Sort ();
			foreach (string resource in sorted)
			{
				string fullname = ResourcePath (resource, folder, tag);
				if (Path.GetExtension (fullname) != extension) continue;
				Grammar g = Grammar.Load (fullname, out errorMessage);
				if (g == null) return false;
				grammars.Add (g);
			}
			return true;
		}

		int SkipBlanks(string text, int pos)
		{
			MoveBegAddressOutOfSpaces (text, xmlText, ref pos);
			return pos;
		}

		//------------------------------------------------------------------
		// Engine.Match: the paths of grams["Main"] from position start (chars) of unit tunb; each
		// solution is { end (x100), positions, labels, outputs }
		//------------------------------------------------------------------
		internal ArrayList Match(Hashtable grams, Ntext text, ArrayList annotations, int tunb, int start)
		{
			ArrayList solutions = new ArrayList ();
			Gram main = (Gram) grams["Main"];
			if (main == null) return solutions;
			xmlText = text.XmlNodes != null;
			string unit = text.buffer.Substring (text.mft.tuAddresses[tunb], text.mft.tuLengths[tunb]);
			Explore (grams, main, 0, start, null, null, unit, text.mft.transitions[tunb], annotations, solutions, 0);
			return solutions;
		}

		void Explore(Hashtable grams, Gram g, int state, int pos, Frame stack, Step trace, string unit, ArrayList transitions,
			ArrayList annotations, ArrayList solutions, int depth)
		{
			if (solutions.Count >= maxSolutions || depth > 300) return;
			if (state == 1)
			{
				if (stack == null) solutions.Add (Solution (trace, pos));
				else Explore (grams, stack.gram, stack.state, pos, stack.up, new Step (trace, pos * 100, pos * 100, ":", null), unit, transitions, annotations, solutions, depth + 1);
			}
			foreach (int[] t in (ArrayList) g.States[state])
			{
				string input, output;
				Gram.SplitLabel ((string) g.Labels[t[0]], out input, out output);
				int target = t[1];
				if (input == "" || input == "$)")
					Explore (grams, g, target, pos, stack, new Step (trace, pos * 100, pos * 100, input == "" ? null : input, output), unit, transitions, annotations, solutions, depth + 1);
				else if (input.StartsWith ("$("))
					Explore (grams, g, target, pos, stack, new Step (trace, SkipBlanks (unit, pos) * 100, pos * 100, input, output), unit, transitions, annotations, solutions, depth + 1);
				else if (input.StartsWith (":"))
				{
					Gram sub = (Gram) grams[input.Substring (1)];
					if (sub != null)
						Explore (grams, sub, 0, pos, new Frame (stack, g, target), new Step (trace, pos * 100, pos * 100, input, output), unit, transitions, annotations, solutions, depth + 1);
				}
				else
				{
					int beg = SkipBlanks (unit, pos);
					if (input.Length > 2 && input[0] == '<' && input[input.Length - 1] == '>')
					{
						foreach (int[] tr in transitions)
							if (tr[0] == beg * 100 && MatchSymbol (input, (string) annotations[tr[1]]))
								Explore (grams, g, target, tr[2] / 100, stack, new Step (trace, beg * 100, tr[2], (string) annotations[tr[1]], output), unit, transitions, annotations, solutions, depth + 1);
					}
					else
					{
						int end = beg + input.Length;
						if (end <= unit.Length && Lan.DoWordFormsMatch (input, unit.Substring (beg, input.Length))
							&& (insideWord || end == unit.Length || !Language.IsLetter (unit[end]) || !Language.IsLetter (unit[end - 1])))
							Explore (grams, g, target, end, stack, new Step (trace, beg * 100, end * 100, null, output), unit, transitions, annotations, solutions, depth + 1);
					}
				}
			}
		}

		// the four lists of a solution, in the order of its steps
		static object[] Solution(Step trace, int end)
		{
			ArrayList positions = new ArrayList (), labels = new ArrayList (), outputs = new ArrayList (), afters = new ArrayList ();
			for (Step s = trace; s != null; s = s.prev)
			{
				positions.Insert (0, s.at);
				labels.Insert (0, s.label);
				outputs.Insert (0, s.output);
				afters.Insert (0, s.after);
			}
			return new object[] { end * 100, positions, labels, outputs, afters };
		}

		//------------------------------------------------------------------
		// Engine.MatchSymbol: "<N+p>", "<table>", "<table,N>", "<!V>" against an annotation
		//------------------------------------------------------------------
		internal static bool MatchSymbol(string symbol, string annotation)
		{
			string entry, lemma, category, cat, lem;
			string[] features, fs;
			bool negation;
			if (!Dictionary.ParseDELAF (annotation, out entry, out lemma, out category, out features)) return false;
			Dictionary.ParseLexicalConstraintRightSide (symbol.Substring (1, symbol.Length - 2), out cat, out lem, out fs, out negation);
			return Mft.Agrees (lemma, category, features, cat, lem, fs) != negation;
		}

		//------------------------------------------------------------------
		// Engine.Solve: the solutions of a grammar at one position, filtered (EXCLUDE, +ONE, XREF,
		// longest or shortest), their constraints checked and removed, their variables replaced;
		// each is { end (x100), positions, labels, outputs, afters }
		//------------------------------------------------------------------
		internal ArrayList Solve(Grammar grammar, Hashtable grams, Ntext text, ArrayList annotations, int tunb, int start, bool shortest)
		{
			ArrayList all = Match (grams, text, annotations, tunb, start);
			if (all.Count == 0) return all;
			ArrayList lengths = new ArrayList (), inputs = new ArrayList (), variables = new ArrayList (), outputs = new ArrayList ();
			foreach (object[] s in all)
			{
				lengths.Add (s[0]);
				inputs.Add (s);
				variables.Add (s[2]);
				outputs.Add (s[3]);
			}
			bool minimlength;
			int longestlength;
			if (FilterExclude (lengths, inputs, variables, outputs, out minimlength, out longestlength) == 0) return new ArrayList ();
			if (FilterInconsistentOnes (lengths, inputs, variables, outputs) == 0) return new ArrayList ();
			if (FilterXrefs (lengths, inputs, variables, outputs) == 0) return new ArrayList ();
			string unit = text.buffer.Substring (text.mft.tuAddresses[tunb], text.mft.tuLengths[tunb]);
			ArrayList res = new ArrayList ();
			foreach (object[] s in inputs)
			{
				if (!ProcessOutputs (grammar, unit, text.mft, annotations, tunb, s)) continue;
				DeleteONCE ((ArrayList) s[3]);
				res.Add (s);
			}
			if (res.Count == 0) return res;
			lengths.Clear (); inputs.Clear (); variables.Clear (); outputs.Clear ();
			foreach (object[] s in res)
			{
				lengths.Add (s[0]);
				inputs.Add (s);
				variables.Add (s[2]);
				outputs.Add (s[3]);
			}
			if (shortest) KeepShortest (lengths, inputs, variables, outputs);
			else KeepLongest (lengths, inputs, variables, outputs);
			return inputs;
		}

		// the constraints of the outputs are checked and removed, then their variables replaced
		bool ProcessOutputs(Grammar grammar, string unit, Mft mft, ArrayList annotations, int tunb, object[] s)
		{
			ArrayList positions = (ArrayList) s[1], labels = (ArrayList) s[2], outputs = (ArrayList) s[3];
			int end = (int) s[0];
			if (Dictionary.IsThereALexicalConstraint (outputs))
			{
				ArrayList resoutputs, resvariables = new ArrayList ();
				resvariables.Add (new Hashtable ());
				string errorMessage;
				if (!New_ProcessConstraints (unit, mft, annotations, tunb, grammar, positions, end, labels, 0, outputs, out resoutputs, ref resvariables, 0, out errorMessage))
					return false;
				for (int i = 0; i < outputs.Count; i++)
					if (outputs[i] != null) outputs[i] = RemoveConstraints ((string) outputs[i]);
			}
			for (int i = 0; i < outputs.Count; i++)
			{
				string o = (string) outputs[i];
				if (o == null || o.IndexOf ('$') == -1) continue;
				ArrayList res, resvariables = new ArrayList ();
				resvariables.Add (new Hashtable ());
				if (New_ProcessVariablesInString (unit, (int) positions[i], i, mft, end, annotations, tunb, positions, labels, o, grammar, out res, ref resvariables, 0)
					&& res != null && res.Count > 0)
					outputs[i] = res[0];
			}
			return true;
		}

		// the constraints "<$X=:N>", "<!$X=$Y>" of an output
		static ArrayList Constraints(string output)
		{
			ArrayList res = new ArrayList ();
			for (int i = output.IndexOf ('<'); i != -1; i = output.IndexOf ('<', i + 1))
			{
				int b = i + 1;
				if (b < output.Length && output[b] == '!') b++;
				if (b >= output.Length || output[b] != '$') continue;
				int e = output.IndexOf ('>', b);
				if (e == -1) break;
				res.Add (output.Substring (i, e - i + 1));
			}
			return res;
		}

		static string RemoveConstraints(string output)
		{
			foreach (string c in Constraints (output)) output = output.Replace (c, "");
			return output;
		}

		//------------------------------------------------------------------
		// Engine.New_ProcessConstraints: checks each constraint <$X=:N+Hum>, <$X=$Y>, <$X!=$Y>,
		// <$X ?> (or negated, <!$X...>) of the outputs of a match; resoutputs gets what the
		// constraints give ("" or "<LU=...>"); false if one fails
		//------------------------------------------------------------------
		public bool New_ProcessConstraints(string text, Mft mft, ArrayList annotations, int tunb, Grammar grammar,
			ArrayList positiontrace, int rightmargin, ArrayList variabletrace, int cpos, ArrayList outputs,
			out ArrayList resoutputs, ref ArrayList resvariables, int recindex, out string errorMessage)
		{
			errorMessage = null;
			resoutputs = new ArrayList ();
			for (int ipos = 0; ipos < outputs.Count; ipos++)
			{
				string output = (string) outputs[ipos];
				if (output == null) continue;
				foreach (string c in Constraints (output))
				{
					string inside = c.Substring (1, c.Length - 2).Trim ();
					bool negation = inside.StartsWith ("!");
					if (negation) inside = inside.Substring (1).Trim ();
					int next;
					string left = Dictionary.getFullVariableName (inside, 0, out next);
					string rest = inside.Substring (next).Trim ();
					string nop = rest.StartsWith ("=:") ? "=:" : rest.StartsWith ("!=") ? "!=" : rest.StartsWith ("=") ? "=" : rest.StartsWith ("?") ? "?" : null;
					if (nop == null)
					{
						errorMessage = "Invalid constraint " + c;
						return false;
					}
					string right = rest.Substring (nop.Length).Trim ();
					ArrayList leftstrings;
					if (!New_ProcessVariablesInString (text, cpos, ipos, mft, rightmargin, annotations, tunb, positiontrace, variabletrace,
						"$" + left, grammar, out leftstrings, ref resvariables, 0) || leftstrings == null) return false;
					ArrayList rightstrings = new ArrayList ();
					if (right.StartsWith ("$"))
					{
						if (!New_ProcessVariablesInString (text, cpos, ipos, mft, rightmargin, annotations, tunb, positiontrace, variabletrace,
							right, grammar, out rightstrings, ref resvariables, 0) || rightstrings == null) return false;
					}
					else
						rightstrings.Add (right.Trim ('"'));
					ArrayList curoutputs;
					if (!New_SolveConstraint ("$" + left, leftstrings, rightstrings, nop, negation, grammar, out curoutputs, resvariables, out errorMessage))
						return false;
					if (curoutputs != null) resoutputs.AddRange (curoutputs);
				}
			}
			return true;
		}

		//------------------------------------------------------------------
		// Engine.Triples: the annotation commands of a solution, as (begin x100, command, end x100):
		// "<NP+Hum" ... ">" gives (b, "NP+Hum", e), "<N>" gives (p, "<N>", p)
		//------------------------------------------------------------------
		ArrayList Triples(string unit, object[] s)
		{
			ArrayList positions = (ArrayList) s[1], outputs = (ArrayList) s[3], afters = (ArrayList) s[4];
			ArrayList res = new ArrayList ();
			ArrayList open = new ArrayList ();	// { begin, command }
			for (int i = 0; i < outputs.Count; i++)
			{
				string o = (string) outputs[i];
				if (o == null) continue;
				int at = SkipBlanks (unit, (int) positions[i] / 100) * 100;
				for (int k = 0; k < o.Length; k++)
				{
					if (o[k] == '>' && open.Count > 0)
					{
						object[] op = (object[]) open[open.Count - 1];
						open.RemoveAt (open.Count - 1);
						res.Add (op[0]); res.Add (op[1]); res.Add ((int) afters[i]);
						continue;
					}
					if (o[k] != '<') continue;
					int e = k + 1, depth = 0;
					while (e < o.Length && (o[e] != '>' || depth > 0))
					{
						if (o[e] == '<') depth++;
						else if (o[e] == '>') depth--;
						e++;
					}
					if (e < o.Length)
					{
						string command = o.Substring (k, e - k + 1);
						if (command != "<E>" && !command.StartsWith ("<LU=")) { res.Add (at); res.Add (command); res.Add (at); }
						k = e;
					}
					else
					{
						int stop = o.IndexOf ('>', k + 1);
						if (stop == -1) stop = o.Length;
						open.Add (new object[] { at, o.Substring (k + 1, stop - k - 1) });
						k = stop - 1;
					}
				}
			}
			return res;
		}

		//------------------------------------------------------------------
		// Engine.SequenceOfAnnotations: what a concordance row keeps of a solution: { tunb, its
		// analysis ('#'-separated outputs, lexemes and graph calls), absBeg, absEnd, then its triples }
		//------------------------------------------------------------------
		internal ArrayList SequenceOfAnnotations(string unit, int tunb, int absBeg, int absEnd, object[] s)
		{
			ArrayList labels = (ArrayList) s[2], outputs = (ArrayList) s[3];
			ArrayList items = new ArrayList ();
			bool anyoutput = false;
			for (int i = 0; i < labels.Count; i++)
			{
				string l = (string) labels[i];
				string e, lem, info;
				if (l != null && l.StartsWith (":")) items.Add (l);
				if (outputs[i] != null && (string) outputs[i] != "") { items.Add (outputs[i]); anyoutput = true; }
				if (l != null && Dictionary.ParseDELAF (l, out e, out lem, out info)) items.Add ("<" + l + ">");
			}
			ArrayList seq = new ArrayList ();
			seq.Add (tunb);
			seq.Add (anyoutput ? String.Join ("#", (string[]) items.ToArray (typeof (string))) : "");
			seq.Add (absBeg);
			seq.Add (absEnd);
			seq.AddRange (Triples (unit, s));
			return seq;
		}

		//------------------------------------------------------------------
		// Engine.Locate: every match of a grammar in a text, longest (or shortest) first, one after
		// the other; each is { tunb, absBeg, absEnd, sequence of annotations }
		//------------------------------------------------------------------
		public ArrayList Locate(Grammar grammar, Hashtable grams, Ntext text, ArrayList annotations, bool shortest)
		{
			ArrayList res = new ArrayList ();
			xmlText = text.XmlNodes != null;
			for (int tunb = 1; tunb < text.mft.tuAddresses.Length; tunb++)
			{
				int tuaddress = text.mft.tuAddresses[tunb];
				string unit = text.buffer.Substring (tuaddress, text.mft.tuLengths[tunb]);
				int pos = 0;
				while (pos < unit.Length)
				{
					pos = SkipBlanks (unit, pos);
					if (pos >= unit.Length) break;
					ArrayList solutions = Solve (grammar, grams, text, annotations, tunb, pos, shortest);
					int next = pos + 1;
					foreach (object[] s in solutions)
					{
						int end = (int) s[0] / 100;
						if (end <= pos) continue;
						res.Add (new object[] { tunb, tuaddress + pos, tuaddress + end, SequenceOfAnnotations (unit, tunb, tuaddress + pos, tuaddress + end, s) });
						next = Math.Max (next, end);
					}
					// a match starting at a word goes on after it; otherwise the next word is tried
					if (next == pos + 1) while (next < unit.Length && Language.IsLetter (unit[next]) && Language.IsLetter (unit[next - 1])) next++;
					pos = next;
				}
			}
			return res;
		}

		//------------------------------------------------------------------
		// Engine.ApplyAllGrammars: applies synGrms to every text unit: mode 0 adds the annotations
		// that their outputs enclose (SYNTAX ones, or lexical ones such as "<table,N" ... ">"); mode 1
		// also applies their filters "<N>"; changed tells if annotations were added or removed
		//------------------------------------------------------------------
		public bool ApplyAllGrammars(Corpus corpus, object context, Ntext text, ArrayList annotations, int mode, out string errorMessage, out bool changed)
		{
			errorMessage = null;
			changed = false;
			if (synGrms == null) return true;
			Hashtable hPhrases = corpus != null ? corpus.hPhrases : text.hPhrases;
			if (hPhrases == null) hPhrases = new Hashtable ();
			if (corpus != null) corpus.hPhrases = hPhrases; else text.hPhrases = hPhrases;
			foreach (Grammar grammar in synGrms)
			{
				if (backgroundWorker != null && backgroundWorker.CancellationPending) return false;
				foreach (object[] m in Locate (grammar, grammar.Grams, text, annotations, false))
				{
					int tunb = (int) m[0];
					ArrayList seq = (ArrayList) m[3];
					for (int i = 4; i < seq.Count; i += 3)
					{
						int beg = (int) seq[i], end = (int) seq[i + 2];
						string command = (string) seq[i + 1];
						if (beg == end)
						{
							bool xref;
							if (mode == 0) continue;
							int removed = text.mft.FilterTransitions (annotations, tunb, beg, command, out xref);
							if (removed > 0) removed += text.mft.RemoveOrphans (tunb);
							if (xref) removed += text.mft.FilterInconsistentXrefs (annotations, tunb);
							changed |= removed > 0;
							continue;
						}
						int tuaddress = text.mft.tuAddresses[tunb];
						string form = Dictionary.CleanupText (text.buffer.Substring (tuaddress + beg / 100, (end - beg) / 100), false);
						string annotation = Dictionary.IsALexicalAnnotation (command) ? form + "," + command : form + ",SYNTAX," + command;
						int count = text.mft.transitions[tunb].Count;
						AddSyntaxToCorpus (annotations, text.aColors, hPhrases, annotation, text.mft, tunb, beg, end, false);
						changed |= text.mft.transitions[tunb].Count > count;
					}
				}
			}
			return true;
		}

		//------------------------------------------------------------------
		// Engine.Analyze: the morphological grammars' analyses "lemma,CAT+feat" of a word form:
		// their paths read the word's letters ("re"), its parts that are dictionary words (<V>)
		// and variables $(X ... $); their outputs, with the variables replaced, are the analyses
		//------------------------------------------------------------------
		ArrayList Analyze(string word)
		{
			ArrayList res = new ArrayList ();
			if (morphGrms == null) return res;
			foreach (Grammar grammar in morphGrms)
			{
				Ntext t = new Ntext (Lan.IsoName);
				t.buffer = word;
				t.mft = Delimit (t);
				if (t.mft.tuAddresses.Length != 2) continue;
				// each part of the word that is a dictionary word is an annotation of the unit
				for (int b = 0; b < word.Length; b++)
					for (int e = b + 1; e <= word.Length; e++)
					{
						ArrayList analyses = (ArrayList) hDelaf[word.Substring (b, e - b).ToLower (Lan.CultureInfo)];
						if (analyses == null) continue;
						foreach (string a in analyses)
							AddLexemeToText (t.annotations, t.hLexemes, a, t.mft, 1, b * 100, e * 100);
					}
				foreach (object[] s in MatchLetters (grammar.Grams, t))
				{
					Hashtable vars = new Hashtable ();
					ArrayList positions = (ArrayList) s[1], labels = (ArrayList) s[2], outputs = (ArrayList) s[3];
					ArrayList open = new ArrayList ();
					StringBuilder output = new StringBuilder ();
					for (int i = 0; i < labels.Count; i++)
					{
						string l = (string) labels[i];
						if (l != null && l.StartsWith ("$(")) open.Add (new object[] { l.Substring (2), positions[i] });
						else if (l == "$)" && open.Count > 0)
						{
							object[] o = (object[]) open[open.Count - 1];
							open.RemoveAt (open.Count - 1);
							vars[(string) o[0]] = word.Substring ((int) o[1] / 100, ((int) positions[i] - (int) o[1]) / 100);
						}
						if (outputs[i] != null) output.Append ((string) outputs[i]);
					}
					ArrayList inputs = new ArrayList ();
					inputs.Add (vars);
					string analysis = ProcessVariableInMorphoLabel (output.ToString (), inputs);
					string e1, l1, i1;
					if (Dictionary.ParseDELAF (word + "," + analysis, out e1, out l1, out i1) && !res.Contains (analysis)) res.Add (analysis);
				}
			}
			return res;
		}

		// the paths of a morphological grammar that read the whole word, letters without blanks
		ArrayList MatchLetters(Hashtable grams, Ntext t)
		{
			ArrayList res = new ArrayList ();
			insideWord = true;
			try
			{
				foreach (object[] s in Match (grams, t, t.annotations, 1, 0))
					if ((int) s[0] == t.buffer.Length * 100) res.Add (s);
			}
			finally
			{
				insideWord = false;
			}
			return res;
		}

		//------------------------------------------------------------------
		// Engine.GetMorphoValue: the value of a variable of a morphological grammar: $n is the nth
		// input, a name is looked up in the tables of the inputs
		//------------------------------------------------------------------
		internal string GetMorphoValue(string varName, ArrayList inputs)
		{
			int n;
			if (Int32.TryParse (varName, out n)) return n >= 1 && n <= inputs.Count ? inputs[n - 1] as string : null;
			foreach (object o in inputs)
				if (o is Hashtable && ((Hashtable) o)[varName] != null) return (string) ((Hashtable) o)[varName];
			return null;
		}

		//------------------------------------------------------------------
		// Engine.ApplySyntax: the syntactic grammars on an analysed text: their annotations, the
		// cleanup of the annotation structure, then their filters
		//------------------------------------------------------------------
		internal bool ApplySyntax(Corpus corpus, Ntext text, ArrayList annotations, out string errorMessage)
		{
			bool changed;
			if (!ApplyAllGrammars (corpus, null, text, annotations, 0, out errorMessage, out changed)) return false;
			text.CleanupTAS (annotations);
			return ApplyAllGrammars (corpus, null, text, annotations, 1, out errorMessage, out changed);
		}

		//------------------------------------------------------------------
		// Engine.New_ProcessConstraintsInStringForTransformed: checks the constraints of a generated
		// output with the values of hvariables; resoutputs gets the output without them
		//------------------------------------------------------------------
		public bool New_ProcessConstraintsInStringForTransformed(string soutput, Hashtable hvariables, int recindex, Grammar grammar,
			out ArrayList resoutputs, out string errorMessage)
		{
			errorMessage = null;
			resoutputs = null;
			ArrayList resvariables = new ArrayList ();
			resvariables.Add (hvariables);
			string rest = soutput.Substring (recindex);
			foreach (string c in Constraints (rest))
			{
				string inside = c.Substring (1, c.Length - 2).Trim ();
				bool negation = inside.StartsWith ("!");
				if (negation) inside = inside.Substring (1).Trim ();
				int next;
				ArrayList leftstrings, rightstrings;
				if (!New_ProcessSingleVariableInString (inside, hvariables, 0, out next, out leftstrings, out errorMessage)) return false;
				string left = inside.Substring (0, next).Trim ();
				string op = inside.Substring (next).Trim ();
				string nop = op.StartsWith ("=:") ? "=:" : op.StartsWith ("!=") ? "!=" : op.StartsWith ("=") ? "=" : null;
				if (nop == null)
				{
					errorMessage = "Invalid constraint " + c;
					return false;
				}
				string right = op.Substring (nop.Length).Trim ();
				if (right.StartsWith ("$"))
				{
					if (!New_ProcessSingleVariableInString (right, hvariables, 0, out next, out rightstrings, out errorMessage)) return false;
				}
				else
					rightstrings = new ArrayList (new string[] { right.Trim ('"') });
				if (!New_SolveConstraintForTransformed (left, leftstrings, rightstrings, nop, negation, grammar, ref resvariables, out errorMessage))
				{
					if (errorMessage == null) errorMessage = "Constraint " + c + " fails";
					return false;
				}
				rest = rest.Replace (c, "");
			}
			resoutputs = new ArrayList ();
			resoutputs.Add (soutput.Substring (0, recindex) + rest);
			return true;
		}
	}
}
