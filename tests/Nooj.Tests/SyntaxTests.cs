/*
 * Checks syntactic grammars applied by the engine. MakeGrammar writes a SYNTAX grammar as XML to a
 * temporary file and loads it; English builds one engine with the English dictionaries and keeps
 * it for every later call; Analysed delimits and tokenizes a buffer with it. Most tests then run
 * Solve or Locate, reach private engine methods by reflection for edge cases, or drive Locate and
 * the concordance through windows.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Nooj;
using Xunit;

public class SyntaxTests
{
	// a grammar from its graphs: name, then for each node its label and the nodes it leads to
	internal static Grammar MakeGrammar(params object[] graphs)
	{
		StringBuilder sb = new StringBuilder ("<grammar type=\"SYNTAX\" language=\"en\">");
		for (int g = 0; g < graphs.Length; g += 2)
		{
			sb.Append ("<graph name=\"" + graphs[g] + "\">");
			string[] nodes = (string[]) graphs[g + 1];
			for (int n = 0; n < nodes.Length; n += 2)
				sb.Append ("<node label=\"" + System.Security.SecurityElement.Escape (nodes[n]) + "\" x=\"0\" y=\"0\" to=\"" + nodes[n + 1] + "\"/>");
			sb.Append ("</graph>");
		}
		string file = Path.GetTempFileName ();
		File.WriteAllText (file, sb.Append ("</grammar>").ToString ());
		string err;
		Grammar grammar = Grammar.Load (file, out err);
		Assert.Null (err);
		return grammar;
	}

	static Engine engine;
	static Engine English()
	{
		// The engine is kept in a static field, so every test in this class shares the same loaded
		// dictionaries.
		if (engine != null) return engine;
		FormMain fm = new FormMain ();
		engine = fm.NewEngine (new Language ("en"));
		string err;
		Assert.True (engine.LoadResources ((ArrayList) fm.preferences.ldic["en"], null, true, out err), err);
		return engine;
	}

	static Ntext Analysed(string buffer)
	{
		Ntext t = new Ntext ("en");
		t.buffer = buffer;
		t.mft = English ().Delimit (t);
		string err;
		Assert.True (English ().Tokenize (null, t, t.annotations, new Hashtable (), out err), err);
		return t;
	}

	[Fact]
	public void SubgraphVariableAndOutputMatch()
	{
		Grammar g = MakeGrammar (
			"Main", new[] { "<E>", "2", "", "", "$(D/<NP+Det=$D", "3", ":Det", "4", "$)", "5", "<N>", "6", "<E>/>", "1" },
			"Det", new[] { "<E>", "2", "", "", "the+a", "1" });
		Ntext t = Analysed ("The tables are green.");
		ArrayList sols = English ().Solve (g, g.Grams, t, t.annotations, 1, 0, false);
		Assert.Single (sols);
		object[] s = (object[]) sols[0];
		// The first item of the single solution must be 1000, and its outputs must show $D
		// replaced by the matched text The.
		Assert.Equal (1000, s[0]);
		Assert.Contains ("<NP+Det=The", ((ArrayList) s[3]).ToArray ());
		// a continuation naming a variable whose closing label is missing gives no value
		MethodInfo values = typeof (Engine).GetMethod ("New_GetValues", BindingFlags.NonPublic | BindingFlags.Instance);
		ArrayList labels = new ArrayList (new[] { "$(X", "tables,table,N", "$)", "$(Y", "are,be,V" });
		ArrayList positions = new ArrayList (new object[] { 0, 0, 600, 700, 700 });
		// labels and positions are parallel lists, one address per label; here $(Y is never
		// followed by $).
		Assert.Null (values.Invoke (English (), new object[] { t.buffer, "X_N+$Y", false, positions, 1000, labels, 0, null, null, null, 1, null, null }));
		ArrayList seq = English ().Locate (g, g.Grams, t, t.annotations, false);
		Assert.Equal (new object[] { 0, "NP+Det=The", 1000 }, ((ArrayList) ((object[]) seq[0])[3]).GetRange (4, 3).ToArray ());
	}

	[Fact]
	public void ExcludeAndLongestMatch()
	{
		// From the initial node DET may end the match or be followed by N, and N may stand alone,
		// so DET, DET N and N all match.
		Grammar longest = MakeGrammar ("Main", new[] { "<E>", "2 3", "", "", "<DET>", "1 3", "<N>", "1" });
		Ntext t = Analysed ("the table and a man");
		ArrayList m = English ().Locate (longest, longest.Grams, t, t.annotations, false);
		// With false the first match spans 0 to 9, "the table"; with true it ends at 3, just
		// "the".
		Assert.Equal (new object[] { 0, 9 }, new object[] { ((object[]) m[0])[1], ((object[]) m[0])[2] });
		m = English ().Locate (longest, longest.Grams, t, t.annotations, true);
		Assert.Equal (3, ((object[]) m[0])[2]);
		// Both "a"s fit the literal path, but the second lies inside "a man", which the DET
		// man/EXCLUDE path rejects, so only the match at 0 remains.
		Grammar exclude = MakeGrammar ("Main", new[] { "<E>", "2 3", "", "", "<DET>", "4", "a", "1", "man/EXCLUDE", "1" });
		t = Analysed ("a table and a man");
		m = English ().Locate (exclude, exclude.Grams, t, t.annotations, false);
		Assert.Single (m);
		Assert.Equal (0, ((object[]) m[0])[1]);
	}

	[Fact]
	public void LexicalConstraintKeepsOrRefuses()
	{
		Grammar g = MakeGrammar ("Main", new[] { "<E>", "2", "", "", "$(X", "3", "<N>+<V>", "4", "$)/<$X=:V>", "1" });
		Ntext t = Analysed ("loves table");
		Engine e = English ();
		Assert.Single (e.Solve (g, g.Grams, t, t.annotations, 1, 0, false));
		// Solving from 0 ("loves") gives one solution, while 6, the offset of "table", gives none
		// because the constraint needs $X to be a V.
		Assert.Empty (e.Solve (g, g.Grams, t, t.annotations, 1, 6, false));
		// a lexeme value equals its own form: "=" holds and "!=" fails
		MethodInfo solve = typeof (Engine).GetMethod ("New_SolveConstraint", BindingFlags.NonPublic | BindingFlags.Instance);
		ArrayList lexeme = new ArrayList (new[] { "<loves,love,V>" }), form = new ArrayList (new[] { "loves" });
		Assert.True ((bool) solve.Invoke (e, new object[] { "$X", lexeme, form, "=", false, g, null, new ArrayList (), null }));
		Assert.False ((bool) solve.Invoke (e, new object[] { "$X", lexeme, form, "!=", false, g, null, new ArrayList (), null }));
	}

	[Fact]
	public void GrammarsAddSyntacticAnnotations()
	{
		FormMain fm = new FormMain ();
		Engine e = fm.NewEngine (new Language ("en"));
		string err;
		// Unlike English(), this engine also loads the grammars listed in lsyn, which ApplySyntax
		// applies.
		Assert.True (e.LoadResources ((ArrayList) fm.preferences.ldic["en"], (ArrayList) fm.preferences.lsyn["en"], true, out err), err);
		Ntext t = new Ntext ("en");
		t.buffer = "The artist loves the table.";
		t.mft = e.Delimit (t);
		Assert.True (e.Tokenize (null, t, t.annotations, new Hashtable (), out err));
		Assert.True (e.ApplySyntax (null, t, t.annotations, out err), err);
		Assert.Equal (3, t.hPhrases.Count);
		int np = (int) t.hPhrases["the table,SYNTAX,NP"];
		bool found = false;
		// The NP must appear as a transition in unit 1 with items 0 and 2 equal to 1700 and 2600
		// and item 1 equal to its annotation index.
		foreach (int[] tr in t.mft.transitions[1]) found |= tr[1] == np && tr[0] == 1700 && tr[2] == 2600;
		Assert.True (found);
		Assert.Contains (np, t.aColors.ToArray ());
		// XML tags between the words of a phrase are skipped
		Ntext x = new Ntext ("en");
		x.buffer = "<s>The artist loves the <b>table</b>.</s>";
		x.XmlNodes = new[] { "s" };
		x.DelimitXmlTextUnitsAndImportXmlTags (null, e, x.XmlNodes, x.annotations, x.hLexemes, x.hPhrases);
		Assert.True (e.Tokenize (null, x, x.annotations, new Hashtable (), out err));
		Assert.True (e.ApplySyntax (null, x, x.annotations, out err), err);
		found = false;
		// With tags between the words the same NP is still found, now with 2900 in place of 2600.
		foreach (int[] tr in x.mft.transitions[1]) found |= ((string) x.annotations[tr[1]]).EndsWith (",SYNTAX,NP") && tr[0] == 1700 && tr[2] == 2900;
		Assert.True (found);
	}

	[Fact]
	public void LocateFillsTheConcordanceAndAnnotates()
	{
		FormMain fm = new FormMain ();
		fm.Show ();
		string file = Path.Combine (Path.GetTempPath (), "loc" + Guid.NewGuid ().ToString ("N") + ".txt");
		File.WriteAllText (file, "The man helps the artist.\nA man stirs.\nHe loves.");
		FormText ft = fm.OpenText (file);
		string err;
		Assert.True (ft.LinguisticAnalysis (out err), err);
		// The timer clears message boxes that Locate or Annotate may show, and it runs until after
		// the last annotation.
		Timer timer = ConcordanceTests.DismissMessageBoxes ();
		FormLocate fl = new FormLocate (fm, ft, null);
		fl.rbRegex.Checked = true;
		fl.tbRegex.Text = "<DET> man";
		// "<DET> man" matches The man and A man, so the concordance holds two rows, the second
		// showing A man.
		fl.Locate ();
		Assert.Equal (2, ft.formConcordance.lvConcordance.Items.Count);
		Assert.Equal ("A man", ft.formConcordance.lvConcordance.Items[1].SubItems[2].Text.Trim ());

		Grammar g = MakeGrammar ("Main", new[] { "<E>", "2", "", "", "<E>/<VP", "3", "<V>", "4", "<E>/>", "5", "<DET>/<DET>", "1" });
		g.Save (file + ".nog");
		fl.rbGrammar.Checked = true;
		fl.tbGrammar.Text = file + ".nog";
		fl.Locate ();
		Assert.Single (ft.formConcordance.lvConcordance.Items);
		// a structure whose every tag is a hidden variable or a ':' tag has no tree
		FormSyntacticTree st = new FormSyntacticTree (fm, ft.formConcordance);
		Assert.Null (typeof (FormSyntacticTree).GetMethod ("ParseSyntacticAnalysis", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (st, new object[] { "$N0#:NP#", false }));
		int before = ft.MyText.mft.transitions[1].Count;
		ft.formConcordance.mAnnotate_Click (null, EventArgs.Empty);
		ArrayList a = ft.MyText.annotations;
		Assert.Contains ("helps,SYNTAX,VP", a.ToArray ());
		// "helps" gains VP, and the filter <DET> at "the" keeps its DET reading only (it has no other)
		Assert.Equal (before + 1, ft.MyText.mft.transitions[1].Count);

		// a filter in the third unit: "loves" keeps its verb reading only
		MakeGrammar ("Main", new[] { "<E>", "2", "", "", "loves/<V>", "1" }).Save (file + ".nog");
		// The grammar file is overwritten under the same name, so Locate reads the new one without
		// any change to the dialog.
		fl.Locate ();
		before = ft.MyText.mft.transitions[3].Count;
		ft.formConcordance.mAnnotate_Click (null, EventArgs.Empty);
		timer.Stop ();
		Assert.Equal (before - 1, ft.MyText.mft.transitions[3].Count);
	}

	[Fact]
	public void MorphologicalGrammarAnalyzesUnknownWords()
	{
		string doc = Path.Combine (Path.GetTempPath (), "nom" + Guid.NewGuid ().ToString ("N"));
		string la = Path.Combine (doc, "en", "Lexical Analysis");
		Directory.CreateDirectory (la);
		string src = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "docdir", "en", "Lexical Analysis");
		foreach (string f in new[] { "english.nod", "english.nof" }) File.Copy (Path.Combine (src, f), Path.Combine (la, f));
		// The grammar takes re plus an infinitive and outputs the captured lemma with V+RE; it is
		// saved beside the copied dictionary and listed after it.
		MakeGrammar ("Main", new[] { "<E>", "2", "", "", "re", "3", "$(V", "4", "<V+INF>", "5", "$)/$V,V+RE", "1" }).Save (Path.Combine (la, "re.nom"));
		Engine e = new Engine (new Language ("en"), null, doc, null, false, new Preferences (), false, null);
		string err;
		Assert.True (e.LoadResources (new ArrayList { "01english.nod", "02re.nom" }, null, true, out err), err);
		Ntext t = new Ntext ("en");
		t.buffer = "They rehelp or relove.";
		t.mft = e.Delimit (t);
		Assert.True (e.Tokenize (null, t, t.annotations, new Hashtable (), out err));
		Assert.Contains ("rehelp,help,V+RE", t.annotations.ToArray ());
		Assert.Contains ("relove,love,V+RE", t.annotations.ToArray ());
		string[] unknowns = (string[]) new ArrayList (t.hUnknowns.Keys).ToArray (typeof (string));
		// hUnknowns is a Hashtable with no fixed order, so the keys are sorted ordinally, which
		// puts the uppercase They before or.
		Array.Sort (unknowns, StringComparer.Ordinal);
		Assert.Equal (new[] { "They", "or" }, unknowns);
		Directory.Delete (doc, true);
	}
}
