/*
 * Checks how annotations attach to a delimited text. Each added lexeme or syntax string lands once
 * in the text's annotation list and becomes a transition of unit 1. Filters, xref checks and XML
 * export then work on those transitions. Positions are character offsets times 100, so "old" in
 * "the old man" spans 400-700.
 */
using System;
using System.Collections;
using System.IO;
using Nooj;
using Xunit;

public class AnnotationTests
{
	/// <summary>
	/// Builds a text with delimited units and an empty annotation list, ready for transitions to be
	/// added.
	/// </summary>
	static Ntext Text(string buffer)
	{
		Ntext t = new Ntext ("en");
		t.buffer = buffer;
		t.mft = new Engine (t.Lan).Delimit (t);
		return t;
	}

	[Fact]
	public void AnnotationsAreRegisteredOnceWithTheirTransitions()
	{
		Ntext t = Text ("the old man");
		Engine e = new Engine (t.Lan);
		ArrayList colors = new ArrayList ();
		e.AddLexemeToText (t.annotations, t.hPhrases, "old,ADJ", t.mft, 1, 400, 700);
		e.AddSyntaxToCorpus (t.annotations, colors, t.hPhrases, "the old man,SYNTAX,NP", t.mft, 1, 0, 1100, false);
		e.AddSyntaxToCorpus (t.annotations, colors, t.hPhrases, "the old man,SYNTAX,NP", t.mft, 1, 0, 1100, false);
		e.AddLexemeToCorpus (t.annotations, t.hPhrases, "old,ADJ", t.mft, 1, 400, 700);
		// Adding the same string twice, through either the text or the corpus methods, registers
		// it once and adds no second transition.
		Assert.Equal (new object[] { "old,ADJ", "the old man,SYNTAX,NP" }, t.annotations.ToArray ());
		Assert.Equal (2, t.mft.transitions[1].Count);
		// The two identical syntax additions leave a single entry, 1, in colors.
		Assert.Equal (new object[] { 1 }, colors.ToArray ());
	}

	[Fact]
	public void ZeroWidthFilterRemovesDisagreeingAnnotations()
	{
		Ntext t = Text ("knight commander sleeps");
		Engine e = new Engine (t.Lan);
		ArrayList a = t.annotations;
		e.AddLexemeToText (a, t.hPhrases, "knight commander,N+Hum", t.mft, 1, 0, 1600);
		e.AddLexemeToText (a, t.hPhrases, "knight,N+s", t.mft, 1, 0, 600);
		e.AddLexemeToText (a, t.hPhrases, "knight,V", t.mft, 1, 0, 600);
		e.AddLexemeToText (a, t.hPhrases, "commander,N+s", t.mft, 1, 700, 1600);
		e.AddLexemeToText (a, t.hPhrases, "sleeps,sleep,V+PR", t.mft, 1, 1700, 2300);
		bool xref;
		// At position 0 the filter keeps the compound, which carries +Hum, and removes both
		// "knight" readings, hence 2.
		Assert.Equal (2, t.mft.FilterTransitions (a, 1, 0, "<N+Hum>", out xref));
		Assert.False (xref);
		// "commander" now starts inside the compound with nothing leading to it
		Assert.Equal (1, t.mft.RemoveOrphans (1));
		Assert.Equal (2, t.mft.transitions[1].Count);
		// sleeps is a V, so "<!N>" removes nothing, while "<sleep,N>" removes it because no
		// reading there matches.
		Assert.Equal (0, t.mft.FilterTransitions (a, 1, 1700, "<!N>", out xref));
		Assert.Equal (1, t.mft.FilterTransitions (a, 1, 1700, "<sleep,N>", out xref));
	}

	[Fact]
	public void IncompleteXrefGroupsAreRemoved()
	{
		Ntext t = Text ("he gave it up");
		Engine e = new Engine (t.Lan);
		e.AddLexemeToText (t.annotations, t.hPhrases, "gave,give,V+XREF=3.2", t.mft, 1, 300, 700);
		e.AddLexemeToText (t.annotations, t.hPhrases, "up,XREF=3.2", t.mft, 1, 1100, 1300);
		e.AddLexemeToText (t.annotations, t.hPhrases, "it,PRO+XREF=4.2", t.mft, 1, 800, 1000);
		// One of the three XREF-tagged transitions is removed, leaving two.
		Assert.Equal (1, t.mft.FilterInconsistentXrefs (t.annotations, 1));
		Assert.Equal (2, t.mft.transitions[1].Count);
	}

	[Fact]
	public void UnitIsWrittenWithNestedXmlElements()
	{
		Ntext t = Text ("the old man sleeps");
		Engine e = new Engine (t.Lan);
		e.AddLexemeToText (t.annotations, t.hPhrases, "the old man,SYNTAX,NP+Hum", t.mft, 1, 0, 1100);
		e.AddLexemeToText (t.annotations, t.hPhrases, "old man,SYNTAX,N+type=x", t.mft, 1, 400, 1100);
		e.AddLexemeToText (t.annotations, t.hPhrases, "sleeps,sleep,V+TRANS=dort", t.mft, 1, 1200, 1800);
		e.AddLexemeToText (t.annotations, t.hPhrases, "the old,SYNTAX,X", t.mft, 1, 0, 700);
		StringWriter sw = new StringWriter ();
		t.BuildXmlTaggedText (t.buffer, 0, false, sw, 1, t.annotations, new[] { "<NP>", "<N>", "<V>" }, t.Lan, false);
		// Feature strings become attributes: +Hum goes into FEATURES, type=x into its own
		// attribute, and the lemma and TRANS of sleeps into LEMMA and TRANS. The X annotation is
		// not written, since only elements named in the filter list appear.
		Assert.Equal ("<NP FEATURES=\"+Hum\">the <N type=\"x\">old man</N></NP> <V LEMMA=\"sleep\" TRANS=\"dort\">sleeps</V>", sw.ToString ());
		sw = new StringWriter ();
		t.BuildXmlTaggedText (t.buffer, 0, true, sw, 1, t.annotations, new[] { "<V+TRANS>" }, t.Lan, false);
		// With true as the third argument, only the value of the requested property is written,
		// followed by a line break.
		Assert.Equal ("dort" + Environment.NewLine, sw.ToString ());
		sw = new StringWriter ();
		t.BuildXmlTaggedText (t.buffer, 0, false, sw, 1, t.annotations, new[] { "<SYNTAX>" }, t.Lan, false);
		// "the old" crosses "old man": the element that opens first is kept
		Assert.Equal ("<NP FEATURES=\"+Hum\"><X>the old</X> man</NP> sleeps", sw.ToString ());
	}

	[Fact]
	public void AmbiguitiesOfACorpusNameTheirTexts()
	{
		string dir = Path.Combine (Path.GetTempPath (), "amb" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		File.WriteAllText (Path.Combine (dir, "one.txt"), "He loves.");
		File.WriteAllText (Path.Combine (dir, "two.txt"), "A man.\nShe helps.");
		FormMain fm = new FormMain ();
		FormCorpus fc = fm.NewCorpus (Path.Combine (dir, "c.noc"), "en", "\\n", null);
		fc.AddTexts (new[] { Path.Combine (dir, "one.txt"), Path.Combine (dir, "two.txt") });
		string err;
		Assert.True (fc.LinguisticAnalysis (out err), err);
		fm.ComputeAmbiguities (fc);
		// Each entry holds start, end, text file and unit: "He loves." puts loves at 3-8 in unit 1
		// of one.not.
		Assert.Equal (new object[] { 3, 8, "one.not", 1 }, ((ArrayList) fc.Corpus.hAmbiguities["<love,N+p><love,V+tr+PR+3+s>"]).ToArray ());
		// The "\n" delimiter makes "She helps." unit 2. helps starts at 11, after "A man.\n" (7
		// characters) and "She " (4).
		Assert.Equal (new object[] { 11, 16, "two.not", 2 }, ((ArrayList) fc.Corpus.hAmbiguities["<help,N+p><help,V+tr+PR+3+s>"]).ToArray ());
		Directory.Delete (dir, true);
	}
}
