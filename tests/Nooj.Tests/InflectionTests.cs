/*
 * Checks the inflection operators and the inflection engine. Apply runs Gram.ProcessInflection
 * with English rules and marks the returned cursor with '|', so each expectation fixes both the
 * string and the cursor. The later tests load the English dictionaries named in the preferences.
 */
using System;
using System.Collections;
using Nooj;
using Xunit;

public class InflectionTests
{
	static string Apply(string word, string command)
	{
		int cursor;
		string s = Gram.ProcessInflection (new Language ("en"), word, command, out cursor);
		// A cursor of 3 on "izlled" gives "izl|led"; a cursor at the end gives a trailing '|'.
		return s.Substring (0, cursor) + "|" + s.Substring (cursor);
	}

	[Fact]
	public void OperatorsRewriteTheWord()
	{
		Assert.Equal ("tables|", Apply ("table", "s"));
		Assert.Equal ("accessories|", Apply ("accessory", "<B>ies"));
		Assert.Equal ("woman|", Apply ("man", "<B3>woman"));
		Assert.Equal ("is|", Apply ("be", "<BW>is"));
		Assert.Equal ("stirred|", Apply ("stir", "<D>ed"));
		Assert.Equal ("chevaux|", Apply ("cheval", "<B>ux"));
		Assert.Equal ("lèvent|", Apply ("lever", "<B><L2><B>è<RW>nt"));
		Assert.Equal ("lèvent|", Apply ("lever", "<B><L2><À><RW>nt"));
		Assert.Equal ("jóvenes|", Apply ("joven", "es<L5><Á><RW>"));
		Assert.Equal ("bacallans|", Apply ("bacallà", "<A>ns"));
		Assert.Equal ("ruppi|", Apply ("rompere", "<B6>uppi"));
		Assert.Equal ("izl|led", Apply ("izgled", "<L4><S>l"));
		// The backslash-escaped quotes are added as plain characters, giving a"b" with the cursor
		// at 4; <L3> then moves it back to 1.
		Assert.Equal ("a|\"b\"", Apply ("a", "\\\"b\\\"<L3>"));
	}

	[Fact]
	public void OperatorsMoveBetweenWords()
	{
		// After <P> the next suffix goes on the word before, so both words take s and the cursor
		// ends after knights.
		Assert.Equal ("knights| commanders", Apply ("knight commander", "s<P>s"));
		Assert.Equal ("cousines germaines|", Apply ("cousin germain", "es<P>es<NW>"));
		Assert.Equal ("flori|-de-nu-mă-uita", Apply ("floare-de-nu-mă-uita", "<PW><B><L><B><R>i"));
		Assert.Equal ("a b| c", Apply ("a b c", "<P2><N>"));
	}

	[Fact]
	public void CursorOutsideTheWordStopsTheCommand()
	{
		// When an operator would take the cursor out of the word, or is not recognised or not
		// closed, processing stops and the unread rest of the command follows the cursor.
		Assert.Equal ("man|<R>s", Apply ("man", "<R>s"));
		Assert.Equal ("|<B2>", Apply ("a", "<B2>"));
		Assert.Equal ("ab|<X>", Apply ("ab", "<X>"));
		Assert.Equal ("ab|<B", Apply ("ab", "<B"));
	}

	[Fact]
	public void ExpressionsGiveFormsAndOutputs()
	{
		string[] forms, suffixes;
		string err;
		// <B3> leaves "a" of avea, giving am and ai, and <B>m gives avem; each form is paired with
		// the output after its slash.
		Gram g = new Regexp ("<B3> (m/Pr+1+s | i/Pr+2+s) + <B>m/Pr+1+p").Grm.PrepareForParsing ();
		Assert.True (g.Inflect (new Language ("ro"), "avea", out forms, out suffixes, null, out err));
		Assert.Equal (new[] { "am", "ai", "avem" }, forms);
		Assert.Equal (new[] { "Pr+1+s", "Pr+2+s", "Pr+1+p" }, suffixes);
		// An unbalanced parenthesis, and a <B9> longer than cat, both make Inflect return false
		// with an error.
		Assert.False (new Regexp ("<E>/s+0 | <B>и/pl+0)").Grm.Inflect (new Language ("bg"), "x", out forms, out suffixes, null, out err));
		Assert.NotNull (err);
		Assert.False (new Regexp ("<B9>s/p").Grm.Inflect (new Language ("en"), "cat", out forms, out suffixes, null, out err));
		Assert.NotNull (err);
	}

	static Engine EnglishEngine()
	{
		FormMain fm = new FormMain ();
		Engine e = fm.NewEngine (new Language ("en"));
		string err;
		Assert.True (e.LoadResources ((ArrayList) fm.preferences.ldic["en"], null, true, out err), err);
		return e;
	}

	[Fact]
	public void DictionaryLookupAndInflection()
	{
		Engine e = EnglishEngine ();
		ArrayList entries = e.LookupAllSDics ("accessories");
		Assert.Equal (new object[] { "accessory,N+FLX=ACCESSORY" }, entries.ToArray ());
		// InflectSolutions lists each form followed by its entry line, so one noun gives a
		// singular pair and a plural pair.
		Assert.Equal (new object[] { "accessory", "accessory,N+s", "accessories", "accessory,N+p" }, e.InflectSolutions (entries).ToArray ());
		Assert.NotNull (e.LookupAllSDics ("knights commanders"));
		Assert.Null (e.LookupAllSDics ("unknownword"));
		Assert.Contains ("stopped", e.InflectSolutions (e.LookupAllSDics ("stop")).ToArray ());
	}

	[Fact]
	public void ParadigmsThatFitAnEntry()
	{
		Engine e = EnglishEngine ();
		// city fits ACCESSORY and grab fits STIR, while no paradigm gives oxen from ox, so that
		// list is empty.
		Assert.Equal (new object[] { "ACCESSORY" }, e.GetInflectionalParadigms (e.Lan, "city", new[] { "city", "cities" }).ToArray ());
		Assert.Equal (new object[] { "STIR" }, e.GetInflectionalParadigms (e.Lan, "grab", new[] { "grab", "V", "grabbed" }).ToArray ());
		Assert.Empty (e.GetInflectionalParadigms (e.Lan, "ox", new[] { "ox", "oxen" }));
		string err;
		Engine bad = new FormMain ().NewEngine (new Language ("en"));
		Assert.False (bad.LoadResources (new ArrayList { "01missing.nod" }, null, true, out err));
		Assert.NotNull (err);
	}
}
