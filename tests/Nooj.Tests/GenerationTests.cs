/*
 * Tests paraphrase generation from grammars. The transformation window writes the phrases it
 * builds into a .dic beside the grammar. A hand-built grammar is generated, compiled, saved as
 * .sft and reloaded. Grammars are first copied into fresh temporary folders, so edits and output
 * files never touch the copies under the base directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Nooj;
using Xunit;

public class GenerationTests
{
	static string Copy(string name)
	{
		string dir = Path.Combine (Path.GetTempPath (), "gen" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		string file = Path.Combine (dir, name);
		// The source grammar sits in the docdir beside the test binaries.
		File.Copy (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "docdir", "en", "Syntactic Analysis", name), file);
		return file;
	}

	[Fact]
	public void TransformationsOfAPhrase()
	{
		FormMain fm = new FormMain ();
		fm.Show ();
		FormGrammar fg = fm.OpenGrammar (Copy ("passive.nog"));
		FormTransformation ft = new FormTransformation (fm, fg);
		string dic = Path.ChangeExtension (fg.FullName, ".dic");
		Transform (ft, "The man helps the artist");
		string text = File.ReadAllText (dic);
		Assert.Contains ("the artist is helped by The man,Passive", text);
		Assert.Contains ("The man helps the artist,Active", text);
		// The active dictionary window must hold the two generated lines.
		Assert.Equal (2, LabDico.Count (((FormDictionary) fm.ActiveMdiChild).rtbText));
		// "stop" is not transitive: the constraint <$V=:V+tr> refuses the passive
		Transform (ft, "The man stops the artist");
		Assert.DoesNotContain ("Passive", File.ReadAllText (dic));
		Get<RadioButton> (ft, "rbConstructOne").Checked = true;
		// With one construction chosen and +Passive as the filter, only the passive form is
		// written.
		Get<TextBox> (ft, "tbFilter").Text = "+Passive";
		Transform (ft, "A man loves the table");
		text = File.ReadAllText (dic);
		Assert.Contains ("the table is loved by A man,Passive", text);
		Assert.DoesNotContain ("Active", text);
		// an output left empty by its +ONCE marker keeps its phrase paired
		string once = Copy ("passive.nog");
		File.WriteAllText (once, File.ReadAllText (once).Replace ("$)/+Active", "$)/+ONCE"));
		fg = fm.OpenGrammar (once);
		Transform (new FormTransformation (fm, fg), "The man helps the artist");
		text = File.ReadAllText (Path.ChangeExtension (once, ".dic"));
		// The unchanged phrase is then written with NOANALYSIS.
		Assert.Contains ("The man helps the artist,NOANALYSIS", text);
		Assert.Contains ("the artist is helped by The man,Passive", text);
		// the window opens for a grammar whose language is not set
		fg.Lan = null;
		new FormTransformation (fm, fg).Show ();
	}

	static T Get<T>(FormTransformation ft, string field)
	{
		// Reads a private field by name. GetField returns null for a wrong name, and the call then
		// throws.
		return (T) typeof (FormTransformation).GetField (field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (ft);
	}

	static void Transform(FormTransformation ft, string phrase)
	{
		Get<TextBox> (ft, "tbText").Text = phrase;
		// The click handler is invoked directly, with a null sender.
		typeof (FormTransformation).GetMethod ("bParaphrases_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (ft, new object[] { null, EventArgs.Empty });
	}

	[Fact]
	public void LanguageOfAGrammar()
	{
		string err;
		Grammar g = SyntaxTests.MakeGrammar ("Main", new[] { "<E>", "2 3", "", "", "the/DET", "3", "<N>/N", "4", "a+b", "1 4" });
		Gram main = (Gram) g.Grams["Main"];
		string file = Path.GetTempFileName ();
		int n = 0;
		using (StreamWriter sw = new StreamWriter (file))
			main.GenerateParaphrases (null, 1, 1, g.Grams, DateTime.MaxValue, GramType.SYNTAX, new Language ("en"), false, sw, ref n);
		// Generation must set missingsome, and the written lines still contain the <N> symbol.
		Assert.True (main.missingsome);
		string[] lines = File.ReadAllLines (file);
		Assert.Contains ("the <N> a,DETN", lines);
		Assert.Contains ("<N> b b,N", lines);
		n = 0;
		using (StreamWriter sw = new StreamWriter (file))
			main.GenerateParaphrases (null, 1, -1, g.Grams, DateTime.MaxValue, GramType.SYNTAX, new Language ("en"), false, sw, ref n);
		// With -1 in place of 1, nothing is generated.
		Assert.Equal (0, n);
		// Compilation is expected to return null for this grammar.
		Assert.Null (g.CompileAndComputeFirst (new Engine (new Language ("en")), false));
		g.Save (file);
		string sft = file + ".sft";
		g.OptimizeGrammar ();
		Assert.True (g.SaveFSTGrammar (sft, true, out err));
		Grammar h = Grammar.LoadFSTGrammar (sft, null, GramType.SYNTAX, false, "en", out err);
		Assert.Null (err);
		// The reloaded graph must keep as many labels as the original.
		Assert.Equal (main.Labels.Count, ((Gram) h.Grams["Main"]).Labels.Count);
		// an .sft holding a type the program does not save is refused
		((Gram) h.Grams["Main"]).Labels.Add (new Uri ("http://example.org/"));
		Assert.True (h.SaveFSTGrammar (sft, true, out err));
		// Saving succeeds, but loading that file fails and returns null.
		Assert.Null (Grammar.LoadFSTGrammar (sft, null, GramType.SYNTAX, false, "en", out err));
		// a graph that calls a missing graph: Generate reports it and stops, and the window is ready again
		FormMain fm = new FormMain ();
		FormGenerate fgen = new FormGenerate (fm, new FormGrammar (fm, SyntaxTests.MakeGrammar ("Main", new[] { "<E>", "2", "", "", ":NP", "1" })));
		((CheckBox) typeof (FormGenerate).GetField ("cbExplore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (fgen)).Checked = false;
		Timer t = ConcordanceTests.DismissMessageBoxes ();
		fgen.Generate ();
		// After the reported error, ReactivateOps must run without failing.
		fgen.ReactivateOps ();
		t.Stop ();
	}
}
