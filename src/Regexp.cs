using System;
using System.Collections;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Regexp: an inflectional or derivational expression compiled into a Gram. Terms are
	/// concatenated; "|" and a standalone "+" separate alternatives; parentheses group; a term is
	/// letters, "..." and &lt;operators&gt;, optionally followed by "/output".
	/// A malformed expression gives a Gram with no path.
	/// </summary>
	public class Regexp
	{
		public Gram		Grm;
		string			exp;
		int				pos;

		//------------------------------------------------------------------
		// Regexp.Regexp
		//------------------------------------------------------------------
		public Regexp(string expression)
		{
			exp = expression;
			pos = 0;
			Grm = new Gram ();
			try
			{
				Union (0, 1);
				SkipBlanks ();
				if (pos < exp.Length) throw new FormatException ("unexpected '" + exp[pos] + "' at " + pos);
			}
			catch (FormatException)
			{
				Grm = new Gram ();
			}
		}

		void SkipBlanks()
		{
			while (pos < exp.Length && Char.IsWhiteSpace (exp[pos])) pos++;
		}

		// alternatives between states from and to
		void Union(int from, int to)
		{
			Sequence (from, to);
			SkipBlanks ();
			while (pos < exp.Length && (exp[pos] == '|' || exp[pos] == '+'))
			{
				pos++;
				Sequence (from, to);
				SkipBlanks ();
			}
		}

		// terms one after the other between states from and to
		void Sequence(int from, int to)
		{
			int current = from;
			bool empty = true;
			SkipBlanks ();
			while (pos < exp.Length && exp[pos] != '|' && exp[pos] != '+' && exp[pos] != ')')
			{
				int next = Grm.AddState ();
				if (exp[pos] == '(')
				{
					pos++;
					Union (current, next);
					if (pos >= exp.Length || exp[pos] != ')') throw new FormatException ("missing ')'");
					pos++;
				}
				else
					Grm.AddTransition (current, Term (), next);
				current = next;
				empty = false;
				SkipBlanks ();
			}
			if (empty) throw new FormatException ("empty term at " + pos);
			Grm.AddTransition (current, "<E>", to);
		}

		// letters, "..." and <operators>, then an optional /output
		string Term()
		{
			int beg = pos;
			while (pos < exp.Length && !Char.IsWhiteSpace (exp[pos]) && "|()/".IndexOf (exp[pos]) == -1)
			{
				if (exp[pos] == '\\') pos++;
				else if (exp[pos] == '"' || exp[pos] == '<')
				{
					int e = exp.IndexOf (exp[pos] == '"' ? '"' : '>', pos + 1);
					if (e == -1) throw new FormatException ("unterminated " + exp[pos]);
					pos = e;
				}
				else if (exp[pos] == '+' && pos == beg) break;
				pos++;
			}
			string term = exp.Substring (beg, Math.Min (pos, exp.Length) - beg);
			if (pos < exp.Length && exp[pos] == '/')
			{
				int o = ++pos;
				while (pos < exp.Length && !Char.IsWhiteSpace (exp[pos]) && "|()".IndexOf (exp[pos]) == -1) pos++;
				term += "/" + exp.Substring (o, pos - o);
			}
			if (term == "") throw new FormatException ("empty term at " + beg);
			return term;
		}
	}
}
