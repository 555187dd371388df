using System;
using System.Collections;

namespace Nooj
{
	/// <summary>
	/// Graph: one graph of a grammar as the grammar window edits it. Node k has a label ("a+b/out":
	/// the alternatives a and b, with the output out), a box (PosX its left edge, PosY its middle,
	/// Wid its width, Hei its half height), a selection flag and the nodes it leads to. Node 0 is
	/// the initial node, node 1 the final node.
	/// </summary>
	public class Graph
	{
		public string		Name;
		public ArrayList	Labels, PosX, PosY, Wid, Hei, Selected;
		public ArrayList	Transitions;	// per node: ArrayList of the target nodes

		//------------------------------------------------------------------
		// Graph.Graph
		//------------------------------------------------------------------
		public Graph(string name)
		{
			Name		= name;
			Labels		= new ArrayList ();
			PosX		= new ArrayList ();
			PosY		= new ArrayList ();
			Wid			= new ArrayList ();
			Hei			= new ArrayList ();
			Selected	= new ArrayList ();
			Transitions	= new ArrayList ();
		}

		//------------------------------------------------------------------
		// Graph.AddNode: its box fits its label, one line per alternative
		//------------------------------------------------------------------
		public int AddNode(string label, int x, int y)
		{
			string[] lines = Alternatives (label);
			int longest = 1;
			foreach (string l in lines) longest = Math.Max (longest, l.Length);
			Labels.Add (label);
			PosX.Add (x);
			PosY.Add (y);
			Wid.Add (8 * longest + 10);
			Hei.Add (8 * lines.Length + 2);
			Selected.Add (false);
			return Transitions.Add (new ArrayList ());
		}

		//------------------------------------------------------------------
		// Graph.Alternatives: "a+<N+p>+b/out" -> { "a/out", "<N+p>/out", "b/out" }
		//------------------------------------------------------------------
		public static string[] Alternatives(string label)
		{
			string input, output;
			Gram.SplitLabel (label, out input, out output);
			ArrayList res = new ArrayList ();
			int beg = 0;
			for (int i = 0; i <= input.Length; i++)
			{
				if (i < input.Length)
				{
					if (input[i] == '\\') { i++; continue; }
					if (input[i] == '<' || input[i] == '"')
					{
						int e = input.IndexOf (input[i] == '<' ? '>' : '"', i + 1);
						if (e != -1) { i = e; continue; }
					}
					if (input[i] != '+') continue;
				}
				string alt = input.Substring (beg, i - beg).Trim ();
				if (alt == "") alt = "<E>";
				res.Add (output == null ? alt : alt + "/" + output);
				beg = i + 1;
			}
			return (string[]) res.ToArray (typeof (string));
		}

		//------------------------------------------------------------------
		// Graph.ToGram: the graph ready to run; reaching node j reads its label
		//------------------------------------------------------------------
		public Gram ToGram()
		{
			Gram g = new Gram ();
			while (g.States.Count < Labels.Count) g.AddState ();
			for (int i = 0; i < Labels.Count; i++)
				foreach (int j in (ArrayList) Transitions[i])
					foreach (string alt in Alternatives ((string) Labels[j]))
						g.AddTransition (i, alt, j);
			return g;
		}
	}
}
