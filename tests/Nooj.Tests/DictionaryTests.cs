/*
 * Exercises the static parsing helpers of Dictionary on DELAF lines, lexical symbols, feature
 * lists and variable names. It then checks the layout of a TuGraph, and saving a project to a
 * zipped archive and loading it back. The string tests check exact outputs, so they fix the
 * escaping, bracket nesting and null conventions these helpers keep.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nooj;
using Xunit;

public class DictionaryTests
{
	[Fact]
	public void DelafLinesParse()
	{
		string e, l, info, cat;
		string[] fs;
		Assert.True (Dictionary.ParseDELAF ("tables,table,N+p", out e, out l, out info));
		Assert.Equal (new[] { "tables", "table", "N+p" }, new[] { e, l, info });
		Assert.True (Dictionary.ParseDELAF ("ANNOTATION,ERROR", out e, out l, out info));
		Assert.Equal ("ANNOTATION", l);
		Assert.True (Dictionary.ParseDELAF ("1\\,000,NUM", out e, out l, out info));
		// A backslash before a comma keeps the comma inside the entry, and the backslash itself is
		// dropped.
		Assert.Equal ("1,000", e);
		Assert.True (Dictionary.ParseDELAF ("a b,SYNTAX,XREF=12.2+Hum", out e, out l, out cat, out fs));
		// When the info starts with XREF=..., XREF comes back as the category, and the remaining
		// +Hum is the only feature.
		Assert.Equal ("XREF", cat);
		Assert.Equal (new[] { "Hum" }, fs);
		Assert.True (Dictionary.ParseDELAF ("eats,eat,V+Pass=<eaten,eat,V+PP>", out e, out l, out cat, out fs));
		// Angle brackets protect the nested lexeme, so its inner comma and plus do not split the
		// feature.
		Assert.Equal (new[] { "Pass=<eaten,eat,V+PP>" }, fs);
		Assert.True (Dictionary.ParseDELAF ("cat,N", out e, out l, out cat, out fs));
		// With no features this overload returns null, unlike ParseLexemeSymbol, which returns an
		// empty array.
		Assert.Null (fs);
		string raw;
		Assert.True (Dictionary.ParseDELAF ("cats,cat,N+Hum+p", out e, out l, out cat, out raw));
		// This overload returns the features as one string, leading plus included.
		Assert.Equal ("+Hum+p", raw);
		foreach (string bad in new[] { "$(1", "$)", ":Main", "+NPr", "", null, "a,+b" })
			Assert.False (Dictionary.IsALexicalAnnotation (bad));
	}

	[Fact]
	public void LexemeSymbolsAndConstraints()
	{
		string e, l, cat;
		string[] fs;
		Assert.True (Dictionary.IsALexeme ("<tables,table,N+p>"));
		Assert.False (Dictionary.IsALexeme ("<N+Hum>"));
		Assert.False (Dictionary.IsALexicalSymbol ("<NP"));
		Assert.True (Dictionary.ParseLexemeSymbol ("<eat,V>", out e, out l, out cat, out fs));
		Assert.Equal ("eat", l);
		Assert.Empty (fs);
		Assert.Equal (new[] { "<a,N>", "<b,V+p>", "word" }, Dictionary.ParseSequenceOfSymbols ("<a,N><b,V+p> word"));
		Assert.Equal (new[] { "<x,N+Pass=<y,V>>" }, Dictionary.ParseSequenceOfSymbols (" <x,N+Pass=<y,V>> "));
		// An unclosed symbol makes the whole sequence fail with null.
		Assert.Null (Dictionary.ParseSequenceOfSymbols ("<a,N"));
		bool flat;
		string[] f;
		Dictionary.ParseLexicalConstraintRightSide ("!eats,eat,V+tr-Hum", out cat, out l, out f, out flat);
		// A leading "!" gives true as the last output, and the features keep their signs.
		Assert.Equal (new object[] { "V", "eat", true }, new object[] { cat, l, flat });
		Assert.Equal (new[] { "+tr", "-Hum" }, f);
		Dictionary.ParseLexicalConstraintRightSide ("eat", out cat, out l, out f, out flat);
		// A bare lemma yields no category and no feature array.
		Assert.Equal (new object[] { null, "eat", null }, new object[] { cat, l, f });
	}

	[Fact]
	public void PropertiesAndFeatures()
	{
		string[] fs = { "Hum", "XREF=12.2", "FXC", "FLX=TABLE" };
		Assert.Equal ("12.2", Dictionary.LookFor ("XREF", fs));
		Assert.Equal ("12.2", Dictionary.LookForAtBeg ("XREF", "XREF=12.2+Hum"));
		// Only the exact name matches, so XREFS is not taken for XREF.
		Assert.Null (Dictionary.LookForAtBeg ("XREF", "XREFS+Hum"));
		// A bare feature without "=" still gives a non-null result.
		Assert.NotNull (Dictionary.LookFor ("FXC", fs));
		Assert.Null (Dictionary.LookFor ("p", fs));
		// The first call drops FXC and FLX=TABLE but keeps XREF. The Plus version drops XREF too,
		// and returns an empty string for null.
		Assert.Equal ("+Hum+XREF=12.2", Dictionary.GetRidOfSpecialFeatures (fs));
		Assert.Equal ("+Hum", Dictionary.GetRidOfSpecialFeaturesPlus (fs));
		Assert.Equal ("", Dictionary.GetRidOfSpecialFeaturesPlus (null));
		Assert.Equal ("<eaten,eat,V+PP>", Dictionary.GetPropertyValue ("Pass", "V+tr+Pass=<eaten,eat,V+PP>+s"));
		Assert.Equal (new[] { "INF", "np" }, Dictionary.getallfeatureswithoutplus ("+INF+np"));
		Assert.Equal (new[] { "+Passive", "-Neg", "+Pro" }, Dictionary.splitallfeatureswithplusorminus ("Passive -Neg+Pro"));
		Assert.Equal ("+Passive", Dictionary.ONCERemove ("+ONCE$X+Passive"));
		// Occurrences inside quotes are skipped: the quoted +ONE starts at 1, and the counted one
		// at 6.
		Assert.Equal (6, Dictionary.IndexOf ("+ONE", "\"+ONE\"+ONE$X"));
		// A match preceded by a backslash is ignored, giving -1.
		Assert.Equal (-1, Dictionary.IndexOf ("EXCLUDE", "a\\EXCLUDE"));
		Assert.True (Dictionary.IsThereALexicalConstraint (new ArrayList { null, "NP<$1=:N+Hum>" }));
		Assert.False (Dictionary.IsThereALexicalConstraint (new ArrayList { "NP+Hum" }));
		// The comma is escaped, and the run of newline, tab and space becomes one space.
		Assert.Equal ("a\\, b", Dictionary.CleanupText ("a,\n\t b", false));
	}

	[Fact]
	public void VariableNames()
	{
		int next;
		Assert.Equal ("N$Nlz", Dictionary.getFullVariableName ("x $N$Nlz y", 2, out next));
		// next is the index of the space that ends the name, 8.
		Assert.Equal (8, next);
		Assert.Equal ("1_V", Dictionary.getFullVariableName ("$1_V#s", 0, out next));
		// A name ending at '#' gives next just past the '#', so 5 rather than 4.
		Assert.Equal (5, next);
		Assert.Equal ("$X", Dictionary.getFullVariableName ("$$X+Hum", 0, out next));
		// A doubled '$' yields a name starting with '$', and next stops at the '+' at index 3.
		Assert.Equal (3, next);
	}

	[Fact]
	public void TuGraphLaysOutAnnotations()
	{
		TuGraph tg = new TuGraph ();
		ArrayList annotations = new ArrayList { "the,DET", "cat,N+s", "the cat,SYNTAX,NP", "x,NW" };
		tg.AddTransition (400, 1, 700);
		tg.AddTransition (0, 0, 300);
		tg.AddTransition (0, 2, 700);
		tg.AddTransition (0, 2, 700);
		// a row whose first transition's token id lies outside the annotations
		tg.AddTransition (300, 9, 700);
		tg.AddTransition (300, 3, 400);
		// The two identical transitions leave two entries in this list.
		Assert.Equal (2, ((ArrayList) tg.transitions[2]).Count);
		using (Panel p = new Panel ())
		using (Graphics g = p.CreateGraphics ())
		{
			tg.ComputeDrawing (annotations, p, g);
			Assert.Equal (new[] { 2, 3, 0, 1 }, tg.stateNumber);
			Assert.True (tg.gWidth > 60 && tg.gHeight > 0);
		}
	}

	[Fact]
	public void ProjectSavesAndLoadsThroughZip()
	{
		string root = Path.Combine (Path.GetTempPath (), "prj" + Guid.NewGuid ().ToString ("N"));
		string la = Path.Combine (root, "docdir", "en", "Lexical Analysis");
		Directory.CreateDirectory (la);
		File.WriteAllText (Path.Combine (la, "small.nod"), "cat,N+FLX=TABLE\n");
		File.WriteAllText (Path.Combine (la, "small.dic"), "#use nouns.nof\ncat,N+FLX=TABLE\n");
		File.WriteAllText (Path.Combine (la, "nouns.nof"), "TABLE = <E>/s | s/p;\n");
		File.WriteAllText (Path.Combine (root, "a.not"), "text");
		FormMain fm = new FormMain ();
		fm.docDir = Path.Combine (root, "docdir");
		ListView lv = new ListView ();
		ListViewItem item = new ListViewItem (new[] { "Text", "a.not", root });
		item.Tag = new WindowPosition (10, 20, 300, 200);
		lv.Items.Add (item);
		string zip = Path.Combine (root, "p.noj");
		new Project ().Save (lv.Items, new RichTextBox (), fm, zip, fm.docDir,
			new ArrayList { "en", "small.nod", 1 }, new ArrayList (), false, true, false);
		// Saving renames the selected dictionary in the preferences with a "01" prefix.
		Assert.Equal ("01small.nod", ((ArrayList) fm.preferences.ldic["en"])[0]);

		string dir = zip + "_dir";
		Zip.UncompressDir (dir, zip);
		Project p = Project.Load (dir);
		Assert.Equal ("a.not", p.ListOfFiles[1]);
		Assert.Equal (300, ((WindowPosition) p.ListOfFiles[2]).Width);
		Assert.NotNull (p.ListOfForms);
		// The .nof named by the #use line of small.dic is stored too, and each language file gets
		// the "-en-LA-" prefix.
		foreach (string f in new[] { "a.not", "-en-LA-01small.nod", "-en-LA-01small.dic", "-en-LA-00nouns.nof", "Preferences.noj" })
			Assert.True (File.Exists (Path.Combine (dir, f)), f);
		Directory.Delete (root, true);
	}
}
