/*
 * Runs lexical analysis end to end on plain, XML and corpus texts. Each run delimits a text into
 * units, loads the English dictionaries, tokenizes, and then checks counts, annotations, compound
 * spans and unknown words. Annotations are referred to by their index in a shared list, and a
 * transition of unit 1 holds that index between two positions.
 */
using System;
using System.Collections;
using System.IO;
using Nooj;
using Xunit;

public class AnalysisTests
{
	[Fact]
	public void TokenizeAnnotatesWordsCompoundsAndUnknowns()
	{
		FormMain fm = new FormMain ();
		Ntext t = new Ntext ("en");
		t.buffer = "Knights commanders stirred 3 zorgs, tables.";
		Engine e = fm.NewEngine (t.Lan);
		string err;
		Assert.True (e.LoadResources ((ArrayList) fm.preferences.ldic["en"], null, true, out err), err);
		// Tokenize works on the units found here, so Delimit must run first and its result must be
		// stored in mft.
		t.mft = e.Delimit (t);
		Assert.True (e.Tokenize (null, t, t.annotations, new Hashtable (), out err), err);
		// Eight tokens: the five words, "3", the comma and the period. The digit and the
		// punctuation are not counted as words.
		Assert.Equal (8, t.nbOfTokens);
		Assert.Equal (5, t.nbOfWords);
		Assert.Contains ("Knights commanders,knight commander,N+Hum+p", t.annotations.ToArray ());
		Assert.Contains ("stirred,stir,V+PT", t.annotations.ToArray ());
		Assert.Contains ("stirred,stir,V+PP", t.annotations.ToArray ());
		Assert.Contains ("tables,table,N+p", t.annotations.ToArray ());
		int compound = (int) t.hLexemes["Knights commanders,knight commander,N+Hum+p"];
		ArrayList spans = new ArrayList ();
		foreach (int[] tr in t.mft.transitions[1])
			if (tr[1] == compound) spans.Add (tr[0] + "-" + tr[2]);
		// Positions are character offsets times 100, so "Knights commanders", 18 characters long,
		// spans 0-1800.
		Assert.Equal (new object[] { "0-1800" }, spans.ToArray ());
		// "knights" and "commanders" alone are not in the dictionary: unknown, as "zorgs"
		Assert.Equal (new[] { "Knights", "commanders", "zorgs" }, Sorted (t.hUnknowns.Keys));
		// An engine whose resources were never loaded makes Tokenize fail.
		Assert.False (new Engine (t.Lan).Tokenize (null, t, t.annotations, new Hashtable (), out err));
		// in an XML text, the markup inside a unit is neither a token nor an unknown word
		Ntext x = new Ntext ("en");
		x.buffer = "<s>Knights <NP type=\"x\">commanders</NP> stirred 3 zorgs, tables.</s>";
		// Delimits the text by its "s" elements, after which the counts must equal those of the
		// plain text.
		x.DelimitXmlTextUnitsAndImportXmlTags (null, e, new[] { "s" }, x.annotations, x.hLexemes, x.hPhrases);
		x.XmlNodes = new[] { "s" };
		Assert.True (e.Tokenize (null, x, x.annotations, new Hashtable (), out err), err);
		Assert.Equal (8, x.nbOfTokens);
		Assert.Equal (5, x.nbOfWords);
		Assert.Equal (new[] { "Knights", "commanders", "zorgs" }, Sorted (x.hUnknowns.Keys));
		// a second analysis, once the dictionary (a .nod alone, without its .nof) knows "zorg", counts its own unknown words
		string la = Path.Combine (Path.GetTempPath (), "ana" + Guid.NewGuid ().ToString ("N"), "en", "Lexical Analysis");
		Directory.CreateDirectory (la);
		File.WriteAllText (Path.Combine (la, "english.nod"), File.ReadAllText (Path.Combine (fm.docDir, "en", "Lexical Analysis", "english.nod")) + "zorg,N+FLX=TABLE\n");
		// docDir is set two levels above the new folder, so its "en/Lexical Analysis" path holds
		// the extended english.nod.
		fm.docDir = Path.GetDirectoryName (Path.GetDirectoryName (la));
		e = fm.NewEngine (t.Lan);
		Assert.True (e.LoadResources ((ArrayList) fm.preferences.ldic["en"], null, true, out err), err);
		Assert.True (e.Tokenize (null, t, t.annotations, new Hashtable (), out err), err);
		Assert.Equal (new[] { "Knights", "commanders" }, Sorted (t.hUnknowns.Keys));
	}

	/// <summary>
	/// Ordinal order sorts capitals first, so "Knights" (K) comes before "commanders" (c), which
	/// keeps the expected arrays stable.
	/// </summary>
	static string[] Sorted(ICollection c)
	{
		ArrayList l = new ArrayList (c);
		l.Sort (StringComparer.Ordinal);
		return (string[]) l.ToArray (typeof (string));
	}

	[Fact]
	public void CorpusTextsShareOneAnnotationList()
	{
		string dir = Path.Combine (Path.GetTempPath (), "ana" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		File.WriteAllText (Path.Combine (dir, "one.txt"), "The man loves tables.");
		File.WriteAllText (Path.Combine (dir, "two.txt"), "A man helps.");
		FormMain fm = new FormMain ();
		FormCorpus fc = fm.NewCorpus (Path.Combine (dir, "c.noc"), "en", "\\n", null);
		fc.AddTexts (new[] { Path.Combine (dir, "one.txt"), Path.Combine (dir, "two.txt") });
		string err;
		Assert.True (fc.LinguisticAnalysis (out err), err);
		ArrayList annotations = fc.Corpus.annotations;
		// The corpus-wide lexeme index is looked up in each text's own transitions, which only
		// works if the texts share the corpus annotation list.
		int man = (int) fc.Corpus.hLexemes["man,man,N+Hum+s"];
		foreach (string f in new[] { "one.not", "two.not" })
		{
			Ntext t = Ntext.LoadForCorpus (Path.Combine (dir, "c.noc_dir", f), fc.Corpus.Lan);
			bool found = false;
			foreach (int[] tr in t.mft.transitions[1]) found |= tr[1] == man;
			Assert.True (found, f);
		}
		// Nine tokens: four words and a period in the first text, plus three words and a period in
		// the second.
		Assert.Equal (9, fc.Corpus.nbOfTokens);
		fc.Save ();
		fc.Close ();
		// Reopening the saved corpus must restore the same number of annotations.
		Assert.Equal (annotations.Count, fm.OpenCorpus (Path.Combine (dir, "c.noc")).Corpus.annotations.Count);
		Directory.Delete (dir, true);
	}
}
