using System;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Nooj
{
	/// <summary>
	/// Engine: its settings, and the delimitation of texts into text units.
	/// </summary>
	public partial class Engine
	{
		public Language			Lan;
		public string			applicationDir;
		public string			docDir;
		public string			projectDir;
		public bool				projectMode;
		public Preferences		preferences;
		public bool				backgroundWorking;
		public BackgroundWorker	backgroundWorker;

		//------------------------------------------------------------------
		// Engine.Engine: an engine with no resources
		//------------------------------------------------------------------
		public Engine(Language lan)
		{
			Lan = lan;
		}

		//------------------------------------------------------------------
		// Engine.Engine
		//------------------------------------------------------------------
		public Engine(Language lan, string applicationdir, string docdir, string projectdir, bool projectmode,
			Preferences prefs, bool backgroundworking, BackgroundWorker backgroundworker)
		{
			Lan					= lan;
			applicationDir		= applicationdir;
			docDir				= docdir;
			projectDir			= projectdir;
			projectMode			= projectmode;
			preferences			= prefs;
			backgroundWorking	= backgroundworking;
			backgroundWorker	= backgroundworker;
		}

		//------------------------------------------------------------------
		// Engine.Delimit: the text units of a plain text, between the matches of its DelimPattern,
		// without their surrounding blanks; empty units are skipped
		//------------------------------------------------------------------
		public Mft Delimit(Ntext text)
		{
			ArrayList addresses = new ArrayList (), lengths = new ArrayList ();
			string buffer = text.buffer;
			int beg = 0;
			Match m = Regex.Match (buffer, text.DelimPattern);
			while (beg <= buffer.Length)
			{
				int end = m.Success ? m.Index : buffer.Length;
				int address = beg;
				MoveBegAddressOutOfSpaces (buffer, false, ref address);
				int last = end;
				while (last > address && Char.IsWhiteSpace (buffer[last - 1])) last--;
				if (last > address)
				{
					addresses.Add (address);
					lengths.Add (last - address);
				}
				if (!m.Success) break;
				beg = m.Index + Math.Max (m.Length, 1);
				m = m.NextMatch ();
			}
			return new Mft (addresses, lengths);
		}

		//------------------------------------------------------------------
		// Engine.MoveBegAddressOutOfSpaces: moves address past blanks (and XML tags); true if it moved
		//------------------------------------------------------------------
		public bool MoveBegAddressOutOfSpaces(string buffer, bool isXml, ref int address)
		{
			int start = address;
			while (address < buffer.Length)
			{
				if (Char.IsWhiteSpace (buffer[address]))
					address++;
				else if (isXml && buffer[address] == '<' && buffer.IndexOf ('>', address) != -1)
					address = buffer.IndexOf ('>', address) + 1;
				else
					break;
			}
			return address != start;
		}

		//------------------------------------------------------------------
		// Engine.AddLexemeToText: registers the annotation once (hPhrases: string -> id) and adds its
		// transition [beg100, end100) in unit tunb
		//------------------------------------------------------------------
		public int AddLexemeToText(ArrayList annotations, Hashtable hPhrases, string annotation, Mft mft, int tunb, int beg100, int end100)
		{
			if (hPhrases[annotation] == null)
			{
				hPhrases[annotation] = annotations.Count;
				annotations.Add (annotation);
			}
			int id = (int) hPhrases[annotation];
			mft.AddTransition (tunb, beg100, id, end100);
			return id;
		}

		//------------------------------------------------------------------
		// Engine.AddLexemeToCorpus: the same, in the corpus's annotations
		//------------------------------------------------------------------
		public void AddLexemeToCorpus(ArrayList annotations, Hashtable hPhrases, string annotation, Mft mft, int tunb, int beg100, int end100)
		{
			AddLexemeToText (annotations, hPhrases, annotation, mft, tunb, beg100, end100);
		}

		//------------------------------------------------------------------
		// Engine.AddSyntaxToCorpus: the same for a syntactic annotation, whose id joins aColors (the
		// annotations shown in colour)
		//------------------------------------------------------------------
		public void AddSyntaxToCorpus(ArrayList annotations, ArrayList aColors, Hashtable hPhrases, string annotation, Mft mft, int tunb, int beg100, int end100, bool flag)
		{
			int id = AddLexemeToText (annotations, hPhrases, annotation, mft, tunb, beg100, end100);
			if (aColors != null && !aColors.Contains (id)) aColors.Add (id);
		}
	}
}
