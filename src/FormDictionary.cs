/*
 * Shows a dictionary source as plain editable text in a child window of the main form, with a
 * label at the bottom giving its number of entries. A new dictionary starts from the header that
 * BuildHeader makes for its language, while LoadFromFile takes a file's text, path, window title
 * and entry count. Save writes the text back to the path that LoadFromFile set, so FullName stays
 * null until a load has run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormDictionary: the window of a dictionary source (.dic): its text and its number of entries.
	/// </summary>
	public class FormDictionary : Form
	{
		public RichTextBox	rtbText;
		public Label		Label;
		public string		FullName;
		private string		isoLanguage;

		//------------------------------------------------------------------
		// FormDictionary.FormDictionary
		//------------------------------------------------------------------
		public FormDictionary(FormMain fm, string isoLanguage)
		{
			this.isoLanguage = isoLanguage;
			rtbText = new RichTextBox ();
			rtbText.Dock = DockStyle.Fill;
			// The font is cloned, so this box gets its own Font object rather than sharing the
			// preferences' instance.
			rtbText.Font = (Font) fm.preferences.DFont.Clone ();
			rtbText.WordWrap = false;
			Label = new Label ();
			Label.Dock = DockStyle.Bottom;
			// The filling box is added before the bottom label, so the label is docked first and
			// the box fills only the space left above it.
			Controls.Add (rtbText);
			Controls.Add (Label);
			ClientSize = new Size (600, 400);
			MdiParent = fm;
			Text = "Dictionary";
		}

		//------------------------------------------------------------------
		// FormDictionary.BuildHeader: the comment lines that start a .dic
		//------------------------------------------------------------------
		public static string BuildHeader(string isoLanguage)
		{
			// For isoLanguage "fr" this gives three lines, each ended by "\n": "# Language is:
			// fr", "#", then the line that describes the entry format.
			return "# Language is: " + isoLanguage + "\n#\n# Dictionary: each line is \"entry,lemma,CATEGORY+features\"\n";
		}

		//------------------------------------------------------------------
		// FormDictionary.InitLoad: a new dictionary
		//------------------------------------------------------------------
		public void InitLoad()
		{
			rtbText.Text = BuildHeader (isoLanguage);
		}

		//------------------------------------------------------------------
		// FormDictionary.LoadFromFile
		//------------------------------------------------------------------
		public void LoadFromFile(string fullname)
		{
			rtbText.Text = File.ReadAllText (fullname);
			FullName = fullname;
			Text = Path.GetFileName (fullname);
			// The count is taken from the box right after loading; FormMain sets it again after
			// each save of the dictionary.
			Label.Text = LabDico.Count (rtbText) + " entries.";
		}

		//------------------------------------------------------------------
		// FormDictionary.Save
		//------------------------------------------------------------------
		public void Save()
		{
			// Windows line ends "\r\n" become "\n", and the file is written as UTF-8 with no byte
			// order mark.
			File.WriteAllText (FullName, rtbText.Text.Replace ("\r\n", "\n"), new UTF8Encoding (false));
			Text = Path.GetFileName (FullName);
		}
	}
}
