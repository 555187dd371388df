/*
 * Drives the concordance, statistics and ambiguity windows on small analysed texts. Private
 * handlers and fields are reached through reflection. DismissMessageBoxes lets commands that show
 * message boxes run to their end, and each caller stops its timer afterwards.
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

public class ConcordanceTests
{
	// closes the message boxes that a command shows, so that it runs to its end
	internal static Timer DismissMessageBoxes()
	{
		// A Windows Forms timer ticks on the UI thread, and a shown message box runs its own
		// message loop, so ticks still arrive while the box waits.
		Timer t = new Timer ();
		t.Interval = 50;
		t.Tick += delegate {
			// The open forms are copied first, because closing one changes Application.OpenForms
			// during the loop.
			foreach (Form f in new ArrayList (Application.OpenForms))
				if (f.GetType ().Name.IndexOf ("MessageBox") != -1) f.Close ();
		};
		t.Start ();
		return t;
	}

	static FormText AnalysedText(FormMain fm, string content)
	{
		string file = Path.Combine (Path.GetTempPath (), "conc" + Guid.NewGuid ().ToString ("N") + ".txt");
		File.WriteAllText (file, content);
		FormText ft = fm.OpenText (file);
		string err;
		Assert.True (ft.LinguisticAnalysis (out err), err);
		return ft;
	}

	[Fact]
	public void AmbiguitiesOfAText()
	{
		FormMain fm = new FormMain ();
		FormText ft = AnalysedText (fm, "The artist loves the table.\nHe helps and loves.");
		fm.ComputeAmbiguities (ft);
		ArrayList loves = (ArrayList) ft.MyText.hAmbiguities["<love,N+p><love,V+tr+PR+3+s>"];
		// Start, end and unit for each occurrence. The first line is 27 characters plus the
		// newline, so the second loves, at 13 in its line, sits at 41-46.
		Assert.Equal (new object[] { 11, 16, 1, 41, 46, 2 }, loves.ToArray ());
		Assert.Equal (2, ft.MyText.hAmbiguities.Count);
	}

	[Fact]
	public void ConcordanceSortsSavesAndReloads()
	{
		FormMain fm = new FormMain ();
		FormText ft = AnalysedText (fm, "The artist loves the table.\nA man helps.");
		FormConcordance fc = new FormConcordance (ft, fm);
		string[][] rows = { new[] { "", "ax", "loves", "" }, new[] { "", "bz", "helps", "" }, new[] { "", "cy", "loves", "" } };
		foreach (string[] r in rows)
		{
			ListViewItem lvi = new ListViewItem (r);
			lvi.ForeColor = Color.Red;
			lvi.Tag = new ArrayList { 1, new ArrayList { 0, "<love,V>", 0, 0, 0, "<V>", 500 }, 11, 16 };
			fc.lvConcordance.Items.Add (lvi);
			// Each row adds four entries to TheItems: query name, item, a flag and the lexeme.
			// Three rows therefore give the 12 items counted after reloading.
			fc.TheItems.AddRange (new object[] { "query", lvi, true, "<love,V>" });
		}
		fm.Show ();
		fc.Show ();
		typeof (FormConcordance).GetMethod ("lvConcordance_ColumnClick", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke (fc, new object[] { fc.lvConcordance, new ColumnClickEventArgs (1) });
		// "Before" sorts on the characters nearest the match: ax, cy, bz
		Assert.Equal ("cy", fc.lvConcordance.Items[1].SubItems[1].Text);
		// Sorting on the nearest characters x, y and z puts bz last.
		Assert.Equal ("bz", fc.lvConcordance.Items[2].SubItems[1].Text);

		FormStats fs = new FormStats (fm, ft, null, fc);
		typeof (FormStats).GetMethod ("ComputeFrequency", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (fs, null);
		ArrayList freq = (ArrayList) typeof (FormStats).GetField ("freq_sortedterms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (fs);
		// Frequencies come from the match cells, most frequent first: loves twice, helps once.
		Assert.Equal (new object[] { "loves", 2, "helps", 1 }, freq.ToArray ());

		string ncc = Path.GetTempFileName ();
		new ConcordanceData (ft.FullName, fc.TheItems).Save (ncc);
		ConcordanceData cd = ConcordanceData.Load (ncc);
		Assert.Equal (12, cd.TheItems.Count);
		// The reloaded item must keep its colour and the nested filter list inside its Tag.
		ListViewItem back = (ListViewItem) cd.TheItems[1];
		Assert.True (back.ForeColor == Color.Red);
		Assert.Equal ("<V>", ((ArrayList) ((ArrayList) back.Tag)[1])[5]);
		Assert.NotSame (((ListViewItem) cd.TheItems[1]).Tag, ((ListViewItem) cd.TheItems[5]).Tag);
		File.WriteAllText (ncc, "garbage");
		// A file that does not parse makes Load return null rather than throw.
		Assert.Null (ConcordanceData.Load (ncc));

		// a refresh that stops at a match past the text's end leaves its rows drawn, and a
		// rebuilt row still names its query
		BindingFlags np = BindingFlags.NonPublic | BindingFlags.Instance;
		// The text is 40 characters long, so a match at 90-95 lies past its end.
		fc.TheItems.AddRange (new object[] { "query", new ListViewItem (new[] { "", "", "", "" }) { Tag = new ArrayList { 1, null, 90, 95 } }, true, "" });
		Timer t = DismissMessageBoxes ();
		fc.RefreshConcordance ();
		t.Stop ();
		// A non-zero width shows the row is still laid out after the refresh stopped.
		Assert.NotEqual (0, fc.lvConcordance.Items[2].Bounds.Width);
		fc.lvConcordance.Items[2].Selected = true;
		Assert.Equal ("query", ((Label) typeof (FormConcordance).GetField ("lQueryName", np).GetValue (fc)).Text);

		// row 0 holds two filters, row 1 a different one at the second filter's place
		fc.lvConcordance.Items.Clear ();
		fc.lvConcordance.Items.Add ("a").Tag = new ArrayList { 1, new ArrayList { 1, "<DET>", 0, 0, 0, "<DET>", 0, 400, "<N>", 400 }, 0, 0 };
		fc.lvConcordance.Items.Add ("b").Tag = new ArrayList { 1, new ArrayList { 1, "<V>", 0, 0, 400, "<V>", 400 }, 0, 0 };
		int prev, cur;
		Assert.False (fc.CheckDisambConsistency (out prev, out cur));
		// The check reports the two rows it found at odds, 0 then 1.
		Assert.Equal (new[] { 0, 1 }, new[] { prev, cur });

		// the frequency and standard score charts of an empty concordance
		fc.lvConcordance.Items.Clear ();
		foreach (string m in new[] { "Frequency", "StandardScore" })
		{
			typeof (FormStats).GetMethod ("Compute" + m, np).Invoke (fs, null);
			// Computing and painting on an empty list must not throw; painting goes into an 800 by
			// 600 bitmap instead of a window.
			typeof (FormStats).GetMethod ("Paint" + m, np).Invoke (fs, new object[] { Graphics.FromImage (new Bitmap (800, 600)) });
		}

		// the corpus size is the same after Standard Score, then Relevance
		string dir = Path.Combine (Path.GetTempPath (), "st" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		File.WriteAllText (Path.Combine (dir, "one.txt"), "He loves.");
		FormCorpus fco = fm.NewCorpus (Path.Combine (dir, "c.noc"), "en", "\\n", null);
		fco.AddTexts (new[] { Path.Combine (dir, "one.txt") });
		FormStats cs = new FormStats (fm, null, fco, new FormConcordance (fco, fm));
		foreach (string m in new[] { "ComputeStandardScore", "ComputeTfidf" }) typeof (FormStats).GetMethod (m, np).Invoke (cs, null);
		// Both computations must leave sizeofcorpus at 9 for this one-text corpus.
		Assert.Equal (9, typeof (FormStats).GetField ("sizeofcorpus", np).GetValue (cs));
		Directory.Delete (dir, true);
	}

	[Fact]
	public void AmbiguityLocateFillsTheConcordance()
	{
		FormMain fm = new FormMain ();
		FormText ft = AnalysedText (fm, "The artist loves the table.\nHe helps and loves.");
		FormAmbiguities fa = new FormAmbiguities (fm, ft, ft.MyText.Lan);
		fa.ComputeTheData (false);
		fa.FillInTheTokens (false);
		fm.Show ();
		fa.Show ();
		ListView lv = (ListView) typeof (FormAmbiguities).GetField ("lvAmbiguities", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (fa);
		// Selects only the rows whose analysis column starts with "<love".
		foreach (ListViewItem li in lv.Items) li.Selected = li.SubItems[1].Text.StartsWith ("<love");
		ComboBox cb = (ComboBox) typeof (FormAmbiguities).GetField ("cbAnalysis", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (fa);
		cb.Text = "<love,V+tr+PR+3+s>";
		Button red = new Button ();
		red.BackColor = Color.Red;
		Timer t = DismissMessageBoxes ();
		// The red button is passed as the sender of the Locate click.
		typeof (FormAmbiguities).GetMethod ("bLocate_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (fa, new object[] { red, EventArgs.Empty });
		t.Stop ();
		// Both occurrences of loves in the text must become concordance rows.
		Assert.Equal (2, ft.formConcordance.lvConcordance.Items.Count);
		Assert.Equal ("loves", ft.formConcordance.lvConcordance.Items[0].SubItems[2].Text.Split ('/')[0].Trim ());
		// a right-to-left row holds its right context in cell 1; the same match again is dropped
		FormConcordance fc = ft.formConcordance;
		typeof (FormConcordance).GetField ("NoojRightToLeft", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (fc, true);
		fc.AddData (ft.MyText, "", Color.Blue, 1, 0, 4, 10, null, false, "q");
		// A second call with the same text, unit and positions adds nothing and returns false.
		Assert.False (fc.AddData (ft.MyText, "", Color.Blue, 1, 0, 4, 10, null, false, "q"));
	}
}
