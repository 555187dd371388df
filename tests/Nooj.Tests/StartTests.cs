/*
 * Checks small start-up pieces: the corpus list comparers, the hashing in the password dialog, the
 * demo restriction on lock types, preference round trips and language properties.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Nooj;
using Xunit;

public class StartTests
{
	static ListViewItem Row(string name, string nb, string date)
	{
		return new ListViewItem (new string[] { name, nb, date });
	}

	[Fact]
	public void CorpusListSortsByNameDateAndNumber()
	{
		ListViewItem a = Row ("beta.txt", "9", "2020-01-02"), b = Row ("alpha.txt", "10", "2021-05-01");
		// By name alpha comes before beta, and by date the earlier date comes first.
		Assert.True (new CorpusItemStComparer ().Compare (a, b) > 0);
		Assert.True (new CorpusItemDtComparer ().Compare (a, b) < 0);
		// as numbers 9 < 10, though "9" > "10" as text
		Assert.True (new CorpusItemNbComparer ().Compare (a, b) < 0);
		Assert.Equal (0, new CorpusItemNbComparer ().Compare (a, a));
		// An empty count cannot be parsed as a number, so the number comparer throws
		// FormatException.
		Assert.Throws<FormatException> (() => new CorpusItemNbComparer ().Compare (a, Row ("x", "", "")));
	}

	[Fact]
	public void PasswordHashIsStableAndDistinct()
	{
		DialogEnterPassword d = new DialogEnterPassword (new FormMain ());
		d.tbPassword.Text = "secret";
		string h1 = d.ComputePassword ();
		Assert.Equal (h1, d.ComputePassword ());
		Assert.NotEqual ("secret", h1);
		d.tbPassword.Text = "secreT";
		Assert.NotEqual (h1, d.ComputePassword ());
	}

	[Fact]
	public void DemoVersionKeepsCommunityLockOff()
	{
		FormMain fm = new FormMain ();
		Assert.True (fm.DemoVersion);
		DialogEnterPassword d = new DialogEnterPassword (fm);
		d.cbLock.Checked = true;
		// In the demo version, locking keeps the no-display option but leaves the community option
		// disabled.
		Assert.True (d.rbNoDisplay.Enabled);
		Assert.False (d.rbCommunity.Enabled);
	}

	[Fact]
	public void PreferencesSurviveSaveAndLoad()
	{
		Preferences p = new FormMain ().preferences;
		Assert.Equal ("en", p.deflanguage);
		p.languages.Add ("fr");
		p.ldic["fr"] = new System.Collections.ArrayList (new string[] { "01french.nod" });
		string file = Path.GetTempFileName ();
		p.Save (file);
		Preferences q = Preferences.Load (file);
		Assert.Equal (new object[] { "en", "fr" }, q.languages.ToArray ());
		Assert.Equal ("01french.nod", ((System.Collections.ArrayList) q.ldic["fr"])[0]);
		Assert.Equal (p.TFont.Name, q.TFont.Name);
		// preferences holding a type the program does not save are refused
		p.languages.Add (new Uri ("http://example.org/"));
		p.Save (file);
		Assert.Null (Preferences.Load (file));
		File.WriteAllText (file, "not soap");
		Assert.Null (Preferences.Load (file));
		File.Delete (file);
	}

	[Fact]
	public void LanguageDirectionAndCulture()
	{
		Assert.False (new Language ("en").RightToLeft);
		Assert.True (new Language ("ar").RightToLeft);
		// The code sp maps to the Spanish culture es, and an unknown code still yields a culture.
		Assert.Equal ("es", new Language ("sp").CultureInfo.Name);
		Assert.NotNull (new Language ("zz").CultureInfo);
		// Word forms match across a change of case but not across a missing accent.
		Assert.True (new Language ("fr").DoWordFormsMatch ("Été", "été"));
		Assert.False (new Language ("fr").DoWordFormsMatch ("ete", "été"));
		Assert.Contains ("en", Language.GetAllLanguages ());
	}
}
