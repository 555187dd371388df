/*
 * Checks grammar files and the grammar editor: a sample grammar is loaded, edited, locked, saved
 * and reloaded, then the alignment dialog and the password lock are driven through a shown main
 * window. Open is the shared setup for the window tests, and it leaves nodes 3 and 4 selected,
 * which the alignment assertions rely on.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Nooj;
using Xunit;

public class GrammarTests
{
	static string Sample()
	{
		return Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "docdir", "en", "Syntactic Analysis", "np.nog");
	}

	[Fact]
	public void GrammarSavesAndLoadsBack()
	{
		string err;
		Grammar g = Grammar.Load (Sample (), out err);
		Assert.Null (err);
		Assert.Equal (GramType.SYNTAX, g.GramType);
		Graph main = (Graph) g.Graphs[0];
		main.PosX[3] = 190;
		// ChangeLock returns null on success; the reloaded copy must then keep lock type 2 and the
		// same password hash.
		Assert.Null (g.ChangeLock (2, Utilities.ComputeHash ("pw")));
		string file = Path.GetTempFileName ();
		g.Save (file);
		Grammar h = Grammar.Load (file, out err);
		Graph main2 = (Graph) h.Graphs[0];
		Assert.Equal (190, main2.PosX[3]);
		Assert.Equal ("<E>/<NP", main2.Labels[2]);
		Assert.Equal (new object[] { 3, 4 }, ((ArrayList) main2.Transitions[2]).ToArray ());
		Assert.Equal (2, h.LockType);
		Assert.Equal (g.Password, h.Password);
		Gram gram = (Gram) h.Grams["Main"];
		Assert.Equal (6, gram.States.Count);
		// A grammar with no graph named Main is refused: Load returns null and the error text
		// names the missing graph.
		File.WriteAllText (file, "<grammar type=\"SYNTAX\"><graph name=\"Other\"><node label=\"\" x=\"0\" y=\"0\"/><node label=\"\" x=\"0\" y=\"0\"/></graph></grammar>");
		Assert.Null (Grammar.Load (file, out err));
		Assert.Contains ("Main", err);
	}

	static FormGrammar Open(FormMain fm)
	{
		fm.Show ();
		FormGrammar fg = fm.OpenGrammar (Sample ());
		Graph g = fg.CurrentGraph;
		// nodes 3 (<DET>) and 4 (<N>) selected
		g.Selected[3] = true;
		g.Selected[4] = true;
		return fg;
	}

	static void Click(DialogAlignment d, string button)
	{
		// The click handlers are private, so reflection calls them with a null sender, as a click
		// would.
		typeof (DialogAlignment).GetMethod (button, BindingFlags.NonPublic | BindingFlags.Instance).Invoke (d, new object[] { null, EventArgs.Empty });
	}

	[Fact]
	public void AlignmentButtonsMoveTheSelectedNodes()
	{
		FormMain fm = new FormMain ();
		FormGrammar fg = Open (fm);
		Graph g = fg.CurrentGraph;
		DialogAlignment d = new DialogAlignment (fm, fg);
		int h3 = (int) g.Hei[3], h4 = (int) g.Hei[4];
		Click (d, "bHTop_Click");
		Assert.Equal ((int) g.PosY[3] - h3, (int) g.PosY[4] - h4);
		// Node 3 sits at PosY 60 in the sample, so after top alignment node 4's top equals 60 -
		// h3.
		Assert.Equal (60 - h3, (int) g.PosY[4] - h4);
		Click (d, "bHBottom_Click");
		Assert.Equal ((int) g.PosY[3] + h3, (int) g.PosY[4] + h4);
		Click (d, "bHCenter_Click");
		Assert.Equal (g.PosY[3], g.PosY[4]);
		Click (d, "bVLeft_Click");
		Assert.Equal (180, g.PosX[4]);
		Click (d, "bVRight_Click");
		Assert.Equal ((int) g.PosX[3] + (int) g.Wid[3], (int) g.PosX[4] + (int) g.Wid[4]);
		Click (d, "bVCenter_Click");
		// Centring can leave half a pixel over, so the doubled positions are compared with a
		// tolerance of 1.
		Assert.Equal ((int) g.PosX[3] * 2 + (int) g.Wid[3], (int) g.PosX[4] * 2 + (int) g.Wid[4], 1.0);
		// Node 2 is not selected, so alignment leaves it at 100.
		Assert.Equal (100, g.PosY[2]);
		Assert.True (fg.Modified);
		CheckBox grid = (CheckBox) typeof (DialogAlignment).GetField ("cbGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (d);
		g.PosX[2] = 87;
		// Turning the grid on sets DispGrid and moves node 2 from 87 to 80.
		grid.Checked = true;
		Assert.True (fg.Grammar.DispGrid);
		Assert.Equal (80, g.PosX[2]);
	}

	[Fact]
	public void LockNeedsTheRightPassword()
	{
		FormMain fm = new FormMain ();
		DialogEnterPassword d = new DialogEnterPassword (fm);
		Grammar g = Open (fm).Grammar;
		d.tbPassword.Text = "secret";
		Assert.Null (g.ChangeLock (1, d.ComputePassword ()));
		Assert.Equal (1, g.LockType);
		d.tbPassword.Text = "*****";
		Assert.NotNull (g.ChangeLock (0, d.ComputePassword ()));
		Assert.Equal (1, g.LockType);
		d.tbPassword.Text = "secret";
		Assert.Null (g.ChangeLock (0, d.ComputePassword ()));
		Assert.Equal (0, g.LockType);
	}
}
