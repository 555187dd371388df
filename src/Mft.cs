using System;
using System.Collections;

namespace Nooj
{
	/// <summary>
	/// Mft: the text units of a text (absolute addresses and lengths in its buffer, numbered from 1)
	/// and, for each unit, its annotation transitions { begin*100, annotation id, end*100 }, the
	/// positions relative to the unit's start.
	/// </summary>
	[Serializable]
	public class Mft
	{
		public int[]		tuAddresses;
		public int[]		tuLengths;
		public ArrayList[]	transitions;
		public int			lasttunb;	// text unit last worked on

		//------------------------------------------------------------------
		// Mft.Mft
		//------------------------------------------------------------------
		public Mft(ArrayList addresses, ArrayList lengths)
		{
			tuAddresses	= new int[addresses.Count + 1];
			tuLengths	= new int[addresses.Count + 1];
			transitions	= new ArrayList[addresses.Count + 1];
			for (int i = 1; i <= addresses.Count; i++)
			{
				tuAddresses[i]	= (int) addresses[i - 1];
				tuLengths[i]	= (int) lengths[i - 1];
				transitions[i]	= new ArrayList ();
			}
		}

		//------------------------------------------------------------------
		// Mft.AddTransition: false if the unit already has it
		//------------------------------------------------------------------
		public bool AddTransition(int tunb, int beg, int id, int end)
		{
			lasttunb = tunb;
			foreach (int[] t in transitions[tunb])
				if (t[0] == beg && t[1] == id && t[2] == end) return false;
			transitions[tunb].Add (new int[] { beg, id, end });
			return true;
		}

		//------------------------------------------------------------------
		// Mft.FilterTransitions: removes, among the lexical annotations that start at pos100 in unit
		// tunb, those that do not agree with filter, a lexical constraint such as <N+p>, <table,N>,
		// <table> or, negated, <!V>; xrefChecked tells if a removed one had an XREF link
		//------------------------------------------------------------------
		public int FilterTransitions(ArrayList annotations, int tunb, int pos100, string filter, out bool xrefChecked)
		{
			xrefChecked = false;
			if (filter == null || filter.Length < 2 || filter[0] != '<' || filter[filter.Length - 1] != '>') return 0;
			string category, lemma;
			string[] features;
			bool negation;
			Dictionary.ParseLexicalConstraintRightSide (filter.Substring (1, filter.Length - 2), out category, out lemma, out features, out negation);
			int removed = 0;
			ArrayList tr = transitions[tunb];
			for (int i = tr.Count - 1; i >= 0; i--)
			{
				int[] t = (int[]) tr[i];
				string annotation = (string) annotations[t[1]];
				string entry, alemma, acategory;
				string[] afeatures;
				if (t[0] != pos100 || !Dictionary.ParseDELAF (annotation, out entry, out alemma, out acategory, out afeatures) || alemma == "SYNTAX") continue;
				if (Agrees (alemma, acategory, afeatures, category, lemma, features) != negation) continue;
				if (annotation.IndexOf ("XREF=") != -1) xrefChecked = true;
				tr.RemoveAt (i);
				removed++;
			}
			return removed;
		}

		// the annotation has the category, the lemma, the +features and not the -features asked for
		internal static bool Agrees(string alemma, string acategory, string[] afeatures, string category, string lemma, string[] features)
		{
			if (category != null && category != acategory) return false;
			if (lemma != null && lemma != alemma) return false;
			if (features == null) return true;
			foreach (string f in features)
			{
				bool present = afeatures != null && Array.IndexOf (afeatures, f.Substring (1)) != -1;
				if (present != (f[0] == '+')) return false;
			}
			return true;
		}

		//------------------------------------------------------------------
		// Mft.RemoveOrphans: removes the transitions of unit tunb that start (or end) inside another
		// one's span while no transition ends (or starts) between that span's start and theirs
		//------------------------------------------------------------------
		public int RemoveOrphans(int tunb)
		{
			ArrayList tr = transitions[tunb];
			int removed = 0;
			for (bool changed = true; changed; )
			{
				changed = false;
				for (int i = tr.Count - 1; i >= 0 && !changed; i--)
				{
					int[] t = (int[]) tr[i];
					foreach (int[] u in tr)
					{
						if (u == t) continue;
						bool orphan = (u[0] < t[0] && t[0] < u[2] && !AnyEndIn (tr, u[0] + 1, t[0]))
							|| (u[0] < t[2] && t[2] < u[2] && !AnyBegIn (tr, t[2], u[2] - 1));
						if (!orphan) continue;
						tr.RemoveAt (i);
						removed++;
						changed = true;
						break;
					}
				}
			}
			return removed;
		}

		static bool AnyEndIn(ArrayList tr, int from, int to)
		{
			foreach (int[] t in tr) if (t[2] >= from && t[2] <= to) return true;
			return false;
		}

		static bool AnyBegIn(ArrayList tr, int from, int to)
		{
			foreach (int[] t in tr) if (t[0] >= from && t[0] <= to) return true;
			return false;
		}

		//------------------------------------------------------------------
		// Mft.FilterInconsistentXrefs: removes the annotations of unit tunb tagged XREF=n.k when the
		// unit no longer holds exactly k of them
		//------------------------------------------------------------------
		public int FilterInconsistentXrefs(ArrayList annotations, int tunb)
		{
			ArrayList tr = transitions[tunb];
			Hashtable count = new Hashtable ();
			foreach (int[] t in tr)
			{
				string x = Xref ((string) annotations[t[1]]);
				if (x != null) count[x] = count[x] == null ? 1 : (int) count[x] + 1;
			}
			int removed = 0;
			for (int i = tr.Count - 1; i >= 0; i--)
			{
				string x = Xref ((string) annotations[((int[]) tr[i])[1]]);
				if (x == null) continue;
				int dot = x.IndexOf ('.');
				int k;
				if (Int32.TryParse (dot == -1 ? x : x.Substring (dot + 1), out k) && k == (int) count[x]) continue;
				tr.RemoveAt (i);
				removed++;
			}
			return removed;
		}

		// the tag of the annotation's XREF link, or null
		static string Xref(string annotation)
		{
			string entry, lemma, info;
			if (!Dictionary.ParseDELAF (annotation, out entry, out lemma, out info)) return null;
			string x = Dictionary.LookForAtBeg ("XREF", info);
			if (x != null) return x;
			string category;
			string[] features;
			Dictionary.ParseDELAF (annotation, out entry, out lemma, out category, out features);
			return Dictionary.LookFor ("XREF", features);
		}
	}
}
