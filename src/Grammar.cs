using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Nooj
{
	/// <summary>
	/// Grammar: a set of graphs, "Main" first, saved as a .nog (or .nom) XML file:
	/// &lt;grammar type="SYNTAX" language="en" lock="0" password="" author="" grid="false"&gt;
	///   &lt;graph name="Main"&gt; &lt;node label="&lt;DET&gt;" x="100" y="80" to="3 4"/&gt; ... &lt;/graph&gt;
	/// &lt;/grammar&gt;
	/// Node 0 is the initial node and node 1 the final node of each graph; "to" lists the nodes a
	/// node leads to. Grams, what the engine runs, is derived from the graphs.
	/// </summary>
	public class Grammar
	{
		public GramType		GramType;
		public string		ILanguage;
		public int			LockType;		// 0: not locked; 1: locked, not displayed; 2: locked, community
		public string		Password;		// hash of the lock's password
		public string		Author;
		public bool			DispGrid;
		public string		FullName;
		public ArrayList	Graphs;			// null for a grammar given ready to run
		Hashtable			grams;
		public Engine		engine;			// matches the grammar

		//------------------------------------------------------------------
		// Grammar.Grams: graph name -> Gram
		//------------------------------------------------------------------
		public Hashtable Grams
		{
			get
			{
				if (Graphs == null) return grams;
				Hashtable h = new Hashtable ();
				foreach (Graph g in Graphs) h[g.Name] = g.ToGram ();
				return h;
			}
		}

		//------------------------------------------------------------------
		// Grammar.Grammar
		//------------------------------------------------------------------
		public Grammar()
		{
		}

		//------------------------------------------------------------------
		// Grammar.Grammar: a grammar ready to run, from its Grams
		//------------------------------------------------------------------
		public Grammar(Hashtable readyGrams, GramType type, string isoLanguage)
		{
			grams		= readyGrams;
			GramType	= type;
			ILanguage	= isoLanguage;
		}

		//------------------------------------------------------------------
		// Grammar.Load: null and a message on failure
		//------------------------------------------------------------------
		public static Grammar Load(string fullname, out string errorMessage)
		{
			errorMessage = null;
			try
			{
				XmlDocument doc = new XmlDocument ();
				doc.Load (fullname);
				XmlElement root = doc.DocumentElement;
				Grammar g = new Grammar ();
				g.FullName	= fullname;
				g.GramType	= (GramType) Enum.Parse (typeof (GramType), root.GetAttribute ("type"));
				g.ILanguage	= root.GetAttribute ("language");
				g.LockType	= root.GetAttribute ("lock") == "" ? 0 : Int32.Parse (root.GetAttribute ("lock"));
				g.Password	= root.GetAttribute ("password");
				g.Author	= root.GetAttribute ("author");
				g.DispGrid	= root.GetAttribute ("grid") == "true";
				g.Graphs	= new ArrayList ();
				foreach (XmlElement xg in root.GetElementsByTagName ("graph"))
				{
					Graph graph = new Graph (xg.GetAttribute ("name"));
					XmlNodeList nodes = xg.GetElementsByTagName ("node");
					foreach (XmlElement n in nodes)
					{
						int k = graph.AddNode (n.GetAttribute ("label"), Int32.Parse (n.GetAttribute ("x")), Int32.Parse (n.GetAttribute ("y")));
						foreach (string to in n.GetAttribute ("to").Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
						{
							int target = Int32.Parse (to);
							if (target < 0 || target >= nodes.Count) throw new FormatException ("graph " + graph.Name + ": no node " + to);
							((ArrayList) graph.Transitions[k]).Add (target);
						}
					}
					if (graph.Labels.Count < 2) throw new FormatException ("graph " + graph.Name + " has no initial and final nodes");
					if (graph.Name == "Main") g.Graphs.Insert (0, graph);
					else g.Graphs.Add (graph);
				}
				if (g.Graphs.Count == 0 || ((Graph) g.Graphs[0]).Name != "Main") throw new FormatException ("no Main graph");
				return g;
			}
			catch (Exception e)
			{
				errorMessage = "Cannot load grammar " + fullname + ": " + e.Message;
				return null;
			}
		}

		//------------------------------------------------------------------
		// Grammar.Save
		//------------------------------------------------------------------
		public void Save(string fullname)
		{
			XmlDocument doc = new XmlDocument ();
			XmlElement root = doc.CreateElement ("grammar");
			doc.AppendChild (root);
			root.SetAttribute ("type", GramType.ToString ());
			root.SetAttribute ("language", ILanguage);
			root.SetAttribute ("lock", LockType.ToString ());
			root.SetAttribute ("password", Password);
			root.SetAttribute ("author", Author);
			root.SetAttribute ("grid", DispGrid ? "true" : "false");
			foreach (Graph graph in Graphs)
			{
				XmlElement xg = doc.CreateElement ("graph");
				xg.SetAttribute ("name", graph.Name);
				root.AppendChild (xg);
				for (int k = 0; k < graph.Labels.Count; k++)
				{
					XmlElement n = doc.CreateElement ("node");
					n.SetAttribute ("label", (string) graph.Labels[k]);
					n.SetAttribute ("x", graph.PosX[k].ToString ());
					n.SetAttribute ("y", graph.PosY[k].ToString ());
					string[] to = new string[((ArrayList) graph.Transitions[k]).Count];
					for (int t = 0; t < to.Length; t++) to[t] = ((ArrayList) graph.Transitions[k])[t].ToString ();
					n.SetAttribute ("to", String.Join (" ", to));
					xg.AppendChild (n);
				}
			}
			doc.Save (fullname);
			FullName = fullname;
		}

		//------------------------------------------------------------------
		// Grammar.ChangeLock: a locked grammar changes its lock only with its password (hash);
		// null, or the reason of a refusal
		//------------------------------------------------------------------
		public string ChangeLock(int locktype, string hash)
		{
			if (LockType != 0 && hash != Password) return "Wrong password: the lock of the grammar is unchanged";
			LockType = locktype;
			Password = locktype == 0 ? "" : hash;
			if (locktype != 0 && (Author == null || Author == "")) Author = Environment.UserName;
			return null;
		}

		//------------------------------------------------------------------
		// Grammar.FilterLexemes: keeps the lexemes "form,lemma,CAT+feat" that have the category,
		// lemma and signed features asked for (or, with invert, those that do not); the others go
		// to erased
		//------------------------------------------------------------------
		public void FilterLexemes(ref ArrayList lexemes, ref ArrayList erased, string category, string lemma, string[] features, bool invert)
		{
			if (erased == null) erased = new ArrayList ();
			if (lexemes == null) return;
			for (int i = lexemes.Count - 1; i >= 0; i--)
			{
				string e, l, c;
				string[] f;
				bool agrees = Dictionary.ParseDELAF ((string) lexemes[i], out e, out l, out c, out f) && Mft.Agrees (l, c, f, category, lemma, features);
				if (agrees != invert) continue;
				erased.Add (lexemes[i]);
				lexemes.RemoveAt (i);
			}
		}

		//------------------------------------------------------------------
		// Grammar.CompileAndComputeFirst: checks that every label is well formed and that every
		// graph called exists; null, or the error
		//------------------------------------------------------------------
		public string CompileAndComputeFirst(Engine engine, bool b)
		{
			this.engine = engine;
			Hashtable h = Grams;
			foreach (string name in h.Keys)
				foreach (string label in ((Gram) h[name]).Labels)
				{
					string input, output;
					Gram.SplitLabel (label, out input, out output);
					if (input.StartsWith (":") && h[input.Substring (1)] == null) return "Graph " + name + " calls a missing graph " + input;
					if (input.Split ('<').Length != input.Split ('>').Length) return "Graph " + name + ": invalid label " + label;
				}
			return null;
		}

		//------------------------------------------------------------------
		// Grammar.OptimizeGrammar: the grammar ready to run, kept with it
		//------------------------------------------------------------------
		public void OptimizeGrammar()
		{
			grams = Grams;
		}

		//------------------------------------------------------------------
		// Grammar.SaveFSTGrammar: the grammar ready to run (.sft, BinaryFormatter of its Grams)
		//------------------------------------------------------------------
		public bool SaveFSTGrammar(string fullName, bool b, out string errorMessage)
		{
			errorMessage = null;
			try
			{
				using (FileStream fs = new FileStream (fullName, FileMode.Create))
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter ().Serialize (fs, Grams);
				return true;
			}
			catch (Exception e)
			{
				errorMessage = e.Message;
				return false;
			}
		}

		//------------------------------------------------------------------
		// Grammar.LoadFSTGrammar: a grammar saved by SaveFSTGrammar; errorMessage is null on success
		//------------------------------------------------------------------
		public static Grammar LoadFSTGrammar(string fullName, Engine engine, GramType type, bool b, string isoLanguage, out string errorMessage)
		{
			errorMessage = null;
			try
			{
				using (FileStream fs = new FileStream (fullName, FileMode.Open, FileAccess.Read))
				{
					Grammar g = new Grammar ((Hashtable) new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new Corpus.Binder () }.Deserialize (fs), type, isoLanguage);
					g.FullName = fullName;
					g.engine = engine;
					return g;
				}
			}
			catch (Exception e)
			{
				errorMessage = e.Message;
				return null;
			}
		}

		//------------------------------------------------------------------
		// Grammar.CheckSyntaxMatch: the paths of gram that match the text from its start, with
		// their end (chars), position, output and label traces; returns how many
		//------------------------------------------------------------------
		public int CheckSyntaxMatch(string text, Mft mft, ArrayList annotations, Gram gram, out ArrayList lengths, out ArrayList positions,
			out ArrayList outputs, out ArrayList variables, bool b)
		{
			lengths = new ArrayList ();
			positions = new ArrayList ();
			outputs = new ArrayList ();
			variables = new ArrayList ();
			Hashtable h = (Hashtable) Grams.Clone ();
			h["Main"] = gram;
			Ntext t = new Ntext (ILanguage);
			t.buffer = text;
			t.mft = mft;
			foreach (object[] s in engine.Match (h, t, annotations, 1, 0))
			{
				lengths.Add ((int) s[0] / 100);
				positions.Add (s[1]);
				outputs.Add (s[3]);
				variables.Add (s[2]);
			}
			return lengths.Count;
		}

		//------------------------------------------------------------------
		// Grammar.MatchLexeme: the lexeme (form, lemma, category, features) matches the symbol
		// (<N+Hum>, <be>, <eat,V>) or is the word form
		//------------------------------------------------------------------
		public bool MatchLexeme(string form, string lemma, string info, string[] features, string symbol)
		{
			if (symbol.Length < 3 || symbol[0] != '<' || symbol[symbol.Length - 1] != '>')
				return String.Compare (form, symbol, true, new Language (ILanguage).CultureInfo) == 0;
			if (lemma == null) return false;
			string annotation = form.Replace (",", "\\,") + "," + lemma + "," + info;
			if (features != null)
				foreach (string f in features) annotation += "+" + f;
			return Engine.MatchSymbol (symbol, annotation);
		}
	}
}
