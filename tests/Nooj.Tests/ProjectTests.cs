/*
 * Builds a project in a fresh temporary folder from a text window and a grammar window, saves it,
 * reopens it and checks that the windows come back with their paths, positions and sizes, that
 * analysis works inside the project folder, and that closing clears everything. It also checks
 * that a file that is not a project, and a project.xml holding an unexpected type, are refused,
 * with message boxes dismissed by a timer.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Nooj;
using Xunit;

public class ProjectTests
{
	[Fact]
	public void ProjectSavesAndReopensItsWindows()
	{
		string dir = Path.Combine (Path.GetTempPath (), "prj" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		File.WriteAllText (Path.Combine (dir, "t.txt"), "The man helps the artist.");
		string nog = Path.Combine (dir, "np.nog");
		File.Copy (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "docdir", "en", "Syntactic Analysis", "np.nog"), nog);
		FormMain fm = new FormMain ();
		fm.Show ();
		FormText ft = fm.OpenText (Path.Combine (dir, "t.txt"));
		ft.Location = new System.Drawing.Point (30, 40);
		FormGrammar fg = fm.OpenGrammar (nog);
		fg.Size = new System.Drawing.Size (420, 300);
		ListView lv = new ListView ();
		lv.Items.AddRange (fm.ProjectItems ());
		Assert.Equal (2, lv.Items.Count);
		RichTextBox readme = new RichTextBox ();
		readme.Text = "Two windows";
		string nop = Path.Combine (dir, "p.nop");
		// The fifth argument decides whether -en-LA-00english.nof goes into the project; only the
		// later save with true brings it in.
		fm.SaveProject (lv.Items, readme, nop, false, false);

		fm.OpenProject (nop);
		Assert.True (fm.projectMode);
		// Opening unpacks into the project file's path plus _dir, and the reopened windows point
		// into that folder.
		Assert.Equal (nop + "_dir", fm.projectDir);
		FormText ft2 = null;
		FormGrammar fg2 = null;
		foreach (Form f in fm.MdiChildren)
		{
			if (f is FormText && f != ft) ft2 = (FormText) f;
			if (f is FormGrammar && f != fg) fg2 = (FormGrammar) f;
		}
		Assert.Equal (Path.Combine (fm.projectDir, "t.txt"), ft2.FullName);
		Assert.Equal (new System.Drawing.Point (30, 40), ft2.Location);
		Assert.Equal (420, fg2.Size.Width);
		string err;
		Assert.True (ft2.LinguisticAnalysis (out err), err);
		Assert.Contains ("The man,SYNTAX,NP", ft2.MyText.annotations.ToArray ());
		Assert.True (File.Exists (Path.Combine (fm.projectDir, "-en-LA-01english.nod")));
		Assert.False (File.Exists (Path.Combine (fm.projectDir, "-en-LA-00english.nof")));
		// Closing ends project mode and closes every child window.
		fm.CloseProject ();
		Assert.False (fm.projectMode);
		Assert.Empty (fm.MdiChildren);
		fm.SaveProject (lv.Items, readme, nop, false, true);
		fm.OpenProject (nop);
		Assert.True (File.Exists (Path.Combine (fm.projectDir, "-en-LA-00english.nof")));
		fm.CloseProject ();
		// a file that is not a project: a message, and no project
		File.WriteAllText (nop, "not a zip");
		Timer timer = ConcordanceTests.DismissMessageBoxes ();
		fm.OpenProject (nop);
		timer.Stop ();
		Assert.False (fm.projectMode);
		// a project.xml holding a type the program does not save is refused
		Project foreign = new Project ();
		foreign.ListOfFiles = new ArrayList (new object[] { new Uri ("http://example.org/") });
		// Project.Load is given this same folder, where the file is written.
		using (FileStream fs = File.Create (Path.Combine (dir, "project.xml")))
			new System.Runtime.Serialization.Formatters.Soap.SoapFormatter ().Serialize (fs, foreign);
		timer = ConcordanceTests.DismissMessageBoxes ();
		Assert.Null (Project.Load (dir));
		timer.Stop ();
		Directory.Delete (dir, true);
	}
}
