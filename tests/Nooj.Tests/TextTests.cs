/*
 * Checks text handling: a plain text is split into units on opening, saved as .not and reopened;
 * XML units import their inner tags as annotations; the begin address skips blanks and tags; and a
 * corpus adds texts, saves, rebuilds its folder and reopens, refusing files that hold unexpected
 * types. TempDir gives each test its own folder, deleted at the end.
 */
using System;
using System.Collections;
using System.IO;
using Nooj;
using Xunit;

public class TextTests
{
	static string TempDir()
	{
		string dir = Path.Combine (Path.GetTempPath (), "txt" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		return dir;
	}

	[Fact]
	public void TextOpensDelimitedSavesAndReopens()
	{
		string dir = TempDir ();
		string txt = Path.Combine (dir, "a.txt");
		File.WriteAllText (txt, "  The cat sleeps.\r\n\nA dog barks. \n");
		FormMain fm = new FormMain ();
		FormText ft = fm.OpenText (txt);
		// Entry 0 is empty and real units start at 1: unit 1 starts at 2, after the leading
		// blanks, and is 15 long; unit 2 starts at 20, after the blank lines, and its 12
		// characters leave out the trailing space.
		Assert.Equal (new[] { 0, 2, 20 }, ft.MyText.mft.tuAddresses);
		Assert.Equal (new[] { 0, 15, 12 }, ft.MyText.mft.tuLengths);
		Assert.Equal (2, ft.MyText.nbOfTextUnits);
		// Address 1, before the first unit, gives 0; addresses 2 to 19, including the line breaks
		// after unit 1, give 1; 20 starts unit 2.
		Assert.Equal (0, ft.LocateTextUnit (1));
		Assert.Equal (1, ft.LocateTextUnit (2));
		Assert.Equal (1, ft.LocateTextUnit (19));
		Assert.Equal (2, ft.LocateTextUnit (20));
		ft.FullName = Path.Combine (dir, "a.not");
		ft.Save ();
		FormText ft2 = fm.OpenText (ft.FullName);
		Assert.Equal (ft.MyText.buffer, ft2.MyText.buffer);
		Assert.Equal (new[] { 0, 2, 20 }, ft2.MyText.mft.tuAddresses);
		Assert.Equal ("en", ft2.MyText.Lan.IsoName);
		Directory.Delete (dir, true);
	}

	[Fact]
	public void XmlUnitsImportTheirTags()
	{
		Ntext t = new Ntext ("en");
		t.buffer = "<doc><s>The <NP type=\"Hum\">old man</NP> sleeps.</s>\n<p>x</p><s> A <NP>dog</NP></s></doc>";
		ArrayList annotations = new ArrayList ();
		Hashtable hPhrases = new Hashtable ();
		t.DelimitXmlTextUnitsAndImportXmlTags (null, new Engine (t.Lan), new[] { "s" }, annotations, new Hashtable (), hPhrases);
		Assert.Equal (2, t.nbOfTextUnits);
		// Only s elements become units; the first unit's content starts at 8, just after <doc><s>.
		Assert.Equal (8, t.mft.tuAddresses[1]);
		Assert.Equal ("The <NP type=\"Hum\">old man</NP> sleeps.", t.buffer.Substring (t.mft.tuAddresses[1], t.mft.tuLengths[1]));
		// NP tags become SYNTAX annotations of their inner text, with attributes turned into
		// +name=value features.
		Assert.Equal (new object[] { "old man,SYNTAX,NP+type=Hum", "dog,SYNTAX,NP" }, annotations.ToArray ());
		int[] tr = (int[]) t.mft.transitions[1][0];
		Assert.Equal (new[] { 1900, 0, 2600 }, tr);
		// hPhrases maps each annotation to its index in the annotations list, so dog's is 1.
		Assert.Equal (1, hPhrases["dog,SYNTAX,NP"]);
	}

	[Fact]
	public void BeginAddressMovesOutOfBlanksAndTags()
	{
		Engine e = new Engine (new Language ("en"));
		int a = 0;
		Assert.True (e.MoveBegAddressOutOfSpaces (" \t<b> <i>word", true, ref a));
		// With true the blanks and both tags are skipped, stopping at 9 on word; with false it
		// stops at the first tag, 1.
		Assert.Equal (9, a);
		a = 0;
		Assert.True (e.MoveBegAddressOutOfSpaces (" <b>word", false, ref a));
		Assert.Equal (1, a);
		a = 4;
		// Starting at 4, the end of "ab" plus two spaces, nothing is left, so it returns false.
		Assert.False (e.MoveBegAddressOutOfSpaces ("ab  ", false, ref a));
	}

	[Fact]
	public void CorpusGetsTextsSavesAndReopens()
	{
		string dir = TempDir ();
		File.WriteAllText (Path.Combine (dir, "one.txt"), "First line.\nSecond line.\n");
		File.WriteAllText (Path.Combine (dir, "two.txt"), "Only one line.");
		Ntext saved = new Ntext ("en");
		saved.buffer = "A saved text.\nIn two units.";
		saved.Save (Path.Combine (dir, "three.not"));
		FormMain fm = new FormMain ();
		string noc = Path.Combine (dir, "c.noc");
		FormCorpus fc = fm.NewCorpus (noc, "en", "\\n", null);
		fc.AddTexts (new[] { Path.Combine (dir, "one.txt"), Path.Combine (dir, "two.txt"), Path.Combine (dir, "three.not") });
		DateTime added = new DateTime (2020, 1, 2, 3, 4, 6);
		File.SetLastWriteTime (Path.Combine (noc + "_dir", "one.not"), added);
		fc.Save ();
		fc.Close ();
		// Deleting the _dir folder makes OpenCorpus rebuild it from c.noc, and the write time set
		// above must come back unchanged.
		Directory.Delete (noc + "_dir", true);
		FormCorpus fc2 = fm.OpenCorpus (noc);
		Assert.Equal (3, fc2.lvTexts.Items.Count);
		Ntext one = Ntext.LoadForCorpus (Path.Combine (noc + "_dir", "one.not"), fc2.Corpus.Lan);
		Assert.Equal (2, one.nbOfTextUnits);
		Assert.Empty (one.annotations);
		Assert.Equal (added, File.GetLastWriteTime (Path.Combine (noc + "_dir", "one.not")));
		Ntext three = Ntext.LoadForCorpus (Path.Combine (noc + "_dir", "three.not"), fc2.Corpus.Lan);
		Assert.Equal (saved.buffer, three.buffer);
		Assert.Equal (2, three.nbOfTextUnits);
		// a failed save leaves the corpus's annotations as they were
		fc2.Corpus.listOfResources = new ArrayList (new object[] { new Uri ("http://example.org/") });
		int count = fc2.Corpus.annotations.Count;
		Assert.ThrowsAny<IOException> (() => fc2.Corpus.SaveIn (Path.Combine (dir, "none")));
		Assert.Equal (count, fc2.Corpus.annotations.Count);
		// a corpus.bin or a .not text holding a type the program does not save is refused
		fc2.Corpus.SaveIn (noc + "_dir");
		// The Uri left in listOfResources is saved in corpus.bin, so reopening the corpus returns
		// null.
		Assert.Null (Corpus.Load (noc, "en"));
		three.aColors.Add (new Uri ("http://example.org/"));
		three.Save (Path.Combine (dir, "v.not"));
		Assert.Null (Ntext.LoadForCorpus (Path.Combine (dir, "v.not"), fc2.Corpus.Lan));
		Directory.Delete (dir, true);
	}
}
