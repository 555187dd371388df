/*
 * Holds a corpus: its list of text files, the encoding and delimiting settings used to import
 * them, statistics, and annotation tables, stored as corpus.bin in a directory unpacked from the
 * corpus archive. AddTextFile imports one text into that directory as a .not file and records its
 * name. SaveIn serializes the corpus after pushing hTokens and listOfResources onto the front of
 * annotations as marker/value pairs, because those fields are not serialized. LoadIn strips those
 * pairs back out, rebuilds Lan and recomputes the lexeme and phrase tables. Load makes sure the
 * directory is current before calling LoadIn.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Summary description for Corpus.
	/// </summary>
	[Serializable]
	public class Corpus
	{
		// Source file: corpus.cs
		internal ArrayList			ListOfFileTexts;

	
		internal string				LanguageName;
		/// <summary>
		/// Not serialized, so LoadIn rebuilds it from LanguageName after deserializing.
		/// </summary>
		[NonSerialized] internal Language			Lan; // SPECIFIC TO JAVA

		internal int				EncodingType;
		internal System.Text.Encoding          EncodingCode;
		internal string				EncodingName;
		internal string				DelimPattern;	 // in case of a pure texts
    /// <summary>
    /// When non-null, AddTextFile imports text units and tags from these XML nodes rather than
    /// calling DelimitTextUnits.
    /// </summary>
    internal string[] XmlNodes;

		// STATISTICS
		internal int				nbOfTextUnits,
									nbOfChars,
									nbOfDiffChars,
									nbOfLetters,
									nbOfDiffLetters,
									nbOfDelimiters,
									nbOfDiffDelimiters,		
									nbOfBlanks,
									nbOfDiffBlanks,
									nbOfDigits,
									nbOfDiffDigits,
									nbOfTokens,
									nbOfDiffTokens,
									nbOfWords,
									nbOfDiffWords;

		/// <summary>
		/// None of these tables is written to corpus.bin. hTokens and listOfResources survive a
		/// save only through the marker pairs SaveIn inserts into annotations, and the lexeme,
		/// phrase and unknown tables are recomputed by ComputehLexemes on load.
		/// </summary>
		[NonSerialized] internal Charlist			charlist; //. Chars
		[NonSerialized] internal Hashtable			hTokens;
		[NonSerialized] internal Hashtable		   hAmbiguities;
		[NonSerialized] internal Hashtable			hUnambiguities;
		[NonSerialized] internal Hashtable			hDigrams;
		[NonSerialized] internal Hashtable			hLexemes, hUnknowns, hPhrases; // Words
		[NonSerialized] internal ArrayList			listOfResources;

		/// <summary>
		/// After LoadIn, this holds only annotation strings or nulls, with the marker pairs
		/// stripped, and ComputehLexemes indexes it by position.
		/// </summary>
		internal ArrayList			annotations;

		//---------------------------------------------------------------	
		// Corpus constructor
		//---------------------------------------------------------------	
		internal Corpus (string languagename)
		{
			// Unlike the other constructor, this one leaves annotations, hLexemes and hPhrases
			// null, so SaveIn inserts no marker pairs for a corpus built this way.
			ListOfFileTexts = new ArrayList ();
			DelimPattern	= "\n";
			EncodingType	= 0;
			EncodingCode	= null;
			EncodingName	= "N/A";
			LanguageName	= languagename;
			Lan				= new Language (languagename); // JAVA4			
			// Every statistic starts at -1, which cannot be a real count.
			nbOfTextUnits   = nbOfChars = nbOfDiffChars 
				            = nbOfLetters  = nbOfDiffLetters = nbOfDelimiters = nbOfDiffDelimiters
				            = nbOfBlanks = nbOfDiffBlanks = nbOfDigits = nbOfDiffDigits
				= nbOfTokens = nbOfDiffTokens = nbOfWords = nbOfDiffWords = -1;
		}

		//---------------------------------------------------------------	
		// Corpus constructor
		//---------------------------------------------------------------	
		internal Corpus (string delimpattern, string[] xmlnodes, int encodingtype, System.Text.Encoding encodingcode,
			string encodingname, string languagename)
		{
			ListOfFileTexts= new ArrayList ();
			DelimPattern	= delimpattern;
      XmlNodes    = xmlnodes;
			EncodingType	= encodingtype;
			EncodingCode	= encodingcode;
			EncodingName	= encodingname;
			LanguageName	= languagename;
			Lan				= new Language (languagename); // JAVA4

			// Created here because AddTextFile's XML path fills them while importing.
			annotations		= new ArrayList ();
			hLexemes		= new Hashtable ();
			hPhrases		= new Hashtable ();

			nbOfTextUnits   = nbOfChars = nbOfDiffChars 
				            = nbOfLetters  = nbOfDiffLetters = nbOfDelimiters = nbOfDiffDelimiters
				            = nbOfBlanks = nbOfDiffBlanks = nbOfDigits = nbOfDiffDigits
				            = nbOfTokens = nbOfDiffTokens = nbOfWords = nbOfDiffWords = -1;
		}

		//-------------------------------------------------------------------
		// returns true if success, false if an error occurred (such as
		// access denied or unrecognized format).
		//-------------------------------------------------------------------
		internal bool AddTextFile (FormMain fm, string corpusdirname, string textfullname, Engine engine)
		{
			Ntext ntext = null;
			// An existing .not file in the Default encoding is reloaded as an Ntext. Any other
			// file is read as raw text through TextIO, with this corpus's encoding and the
			// language's character table; read errors return false.
			if (Path.GetExtension (textfullname) == ".not" && EncodingName=="Default") // JAVA STANDARD
			{
				// JAVA WITH REFINEMENT LATER (+4/04/03)
				string	LBuffer;
				ntext = Ntext.Load (textfullname, LanguageName, out LBuffer);
				if (ntext == null)
				{
					return false;
				}
			}
			else
			{
				ntext = new Ntext (this); // initialization + Lan
				try
				{
					ntext.buffer = TextIO.LoadText (fm, textfullname, EncodingType, EncodingCode, EncodingName, Lan.chartable);
				}
				catch(Exception)
				{
					return false;
				}
			}

			// Both branches can end with no buffer, which counts as failure.
			if (ntext.buffer == null)
			{
				return false;
			}

			ntext.DelimPattern = DelimPattern;
      ntext.XmlNodes = XmlNodes;
			if (engine != null)
			{
        if (XmlNodes != null)
          ntext.DelimitXmlTextUnitsAndImportXmlTags (this, engine, XmlNodes, annotations, hLexemes, hPhrases);
        else
				  ntext.DelimitTextUnits (engine);
			}
			// Only the base name is kept, so "c:\in\story.txt" is saved as "story.not" in
			// corpusdirname. Importing another story.txt from a different folder overwrites that
			// file and adds no second list entry.
			string filename = Path.GetFileNameWithoutExtension (textfullname) + ".not";
			ntext.SaveForCorpus (Path.Combine (corpusdirname, filename));

			if (ListOfFileTexts == null)
			{
				ListOfFileTexts = new ArrayList ();
			}
			if (ListOfFileTexts.IndexOf (filename) == -1)
			{
				ListOfFileTexts.Add (filename);
			}
			return true;
		}

		//---------------------------------------------------------------	
		// Corpus.SaveIn
		//---------------------------------------------------------------	
		internal void SaveIn (string resdirname)
		{
			// Counts the marker/value pairs pushed onto annotations so the finally block removes
			// exactly those.
			int nbInsertedPairs = 0; // JAVA4;
			if (annotations != null)
			{
				if (hTokens != null)
				{
					annotations.Insert (0, "$tokens$");
					annotations.Insert (1, hTokens);
					nbInsertedPairs++; // JAVA4
				}
				if (listOfResources != null)
				{
					// Inserted after the tokens pair, so when both exist the list starts with
					// $resources$, its list, $tokens$, its table; LoadIn accepts either order.
					annotations.Insert (0, "$resources$");
					annotations.Insert (1, listOfResources);
					nbInsertedPairs++; // JAVA4
				}
			}

			string	filename	= Path.Combine (resdirname, "corpus.bin");
			Stream	s = null;
			try
			{
				s = File.Create (filename);
				new BinaryFormatter ().Serialize (s, this);
			}
			finally
			{
				if (s != null)
				{
					s.Close ();
				}
				// Runs even when serialization throws, so annotations always returns to the state
				// it had before the call.
				if (nbInsertedPairs>0)
				{
					for (int k=0; k<nbInsertedPairs; k++) // JAVA4
					{
						annotations.RemoveAt (0);
						annotations.RemoveAt (0);
					}
				}
			}
		}

		//---------------------------------------------------------------	
		// Corpus.Load
		//---------------------------------------------------------------
		internal static Corpus Load (string corpusname, string languagename)
		{
			//
			// CHECK IF THIS CORPUS HAS ALREADY BEEN DEZIPED
			//

			string	resdirname	= corpusname + "_dir";
			// A directory older than the archive is deleted so that it is unpacked again below.
			if (Directory.Exists (resdirname))
			{
				DateTime dt1	= File.GetLastWriteTime (resdirname);
				DateTime dt2	= File.GetLastWriteTime (corpusname);
				if (DateTime.Compare (dt1, dt2) < 0)
				{
					Directory.Delete (resdirname, true);
				}
			}

			if (!Directory.Exists (resdirname))
			{
				try
				{
					// On failure, any partly unpacked directory is removed, so the next Load
					// retries extraction instead of using incomplete files.
					Zip.UncompressDir (resdirname, corpusname);
				}
				catch (Exception)
				{
					if (Directory.Exists (resdirname))
					{
						 try {Directory.Delete (resdirname, true);}
						 catch {}
					}
					return null;
				}
			}


			//
			// LOAD CORPUS DATA FROM "a_corpus"
			//

			Corpus	crp	= LoadIn (resdirname, languagename);
			if (crp == null)
			{
				return null;
			}

			// JAVA4
			crp.ListOfFileTexts	= new ArrayList ();
			// JAVA WITH REFINEMENT LATER
			foreach (string fn in Directory.GetFiles (resdirname))
			{
				// The text list is rebuilt from the .not files actually present in the directory,
				// replacing whatever list was serialized.
				if (Path.GetExtension (fn) == ".not" && File.Exists (fn)) // java4.2 ! tester si le fichier existe pour ne pas planter si des .ntx on été enlevés
				{
					crp.ListOfFileTexts.Add (Path.GetFileName (fn));
				}
			}

			return crp;
		}

		#region ComputehLexemes
		//--------------------------------------------------------
		// Corpus.ComputehLexemes
		//--------------------------------------------------------
		static void ComputehLexemes (Corpus crp)
		{
			// Rebuilds all three tables from scratch and leaves hUnknowns empty. Each value is the
			// annotation's index in annotations, so a duplicate annotation keeps the index of its
			// first occurrence.
			crp.hLexemes = new Hashtable ();
			crp.hPhrases = new Hashtable ();
			crp.hUnknowns=new Hashtable ();
			if (crp.annotations.Count>0)
			{
				for (int k=0; k<crp.annotations.Count; k++)
				{
					string	annotation = (string) crp.annotations [k];
					if (annotation!=null)
					{
						string	entry, lemma, info;
						// Entries that fail to parse are logged and skipped. Entries whose lemma
						// is SYNTAX go to hPhrases, and all others go to hLexemes.
						if (!Dictionary.ParseDELAF (annotation, out entry, out lemma, out info))
						{
							ConsoleLog.WriteLog ("Error: invalid annotation: \"" + annotation + "\"");
						}
                        else if (lemma == "SYNTAX")
						{
							if (!crp.hPhrases.Contains (annotation))
							{
								crp.hPhrases.Add (annotation, k);
							}
						}
						else if (!crp.hLexemes.Contains (annotation))
						{
							crp.hLexemes.Add (annotation, k);
						}
					}
				}
			}
		}
		#endregion

		//--------------------------------------------------------
		// Corpus.LoadIn 
		//--------------------------------------------------------
		static Corpus LoadIn (string resdirname, string languagename)
		{
			FileStream	f = null;
			Corpus crp = null;

			string	filename = Path.Combine (resdirname, "corpus.bin");
			try // java.io._1
			{
				f	= new FileStream (filename, FileMode.Open, FileAccess.Read);
				// The Binder limits which types the stream may contain. A refused type, a missing
				// file or a failed cast all land in the catch and give a null result.
				BinaryFormatter	bf	= new BinaryFormatter() ;
				// Assign custom binder
				bf.Binder	= new Binder();
				// Deserialise
				crp	= (Corpus) bf.Deserialize (f);
				f.Close ();
				crp.Lan	= new Language (crp.LanguageName);
			}
			catch (Exception)
			{
				if (f != null)
				{
					f.Close ();
				}
				return null;
			}
			finally
			{
				if (f != null)
				{
					f.Close ();
				}
			}

			if (crp.Lan!=null)
			{
				// Strips leading marker/value pairs: $colors$ and $multiplier$ pairs are
				// discarded, while $resources$ and $tokens$ restore their fields. The loop stops
				// at the first element that is not a known marker, or when the list is empty, so
				// markers are recognised only at the front.
				if (crp.annotations!=null && crp.annotations.Count>0)
				{
					string key;
					do
					{
						key	= (string) crp.annotations [ 0];
						if (key=="$colors$")
						{
							crp.annotations.RemoveAt (0);
							crp.annotations.RemoveAt (0);
						}
						else if (key=="$multiplier$")
						{
							crp.annotations.RemoveAt (0);
							crp.annotations.RemoveAt (0);
						}
						else if (key=="$resources$")
						{
							crp.listOfResources	= (ArrayList) crp.annotations [ 1];
							crp.annotations.RemoveAt (0);
							crp.annotations.RemoveAt (0);
						}
						else if (key=="$tokens$")
						{
							crp.hTokens	= (Hashtable) crp.annotations [ 1];
							crp.annotations.RemoveAt (0);
							crp.annotations.RemoveAt (0);
						}
					}
					while (crp.annotations.Count>0 && (key=="$tokens$" || key=="$colors$" 
						|| key=="$multiplier$" || key=="$resources$"));
				}
				if (crp.annotations != null)
				{
					// Also runs on an empty list, which leaves the three tables empty.
					ComputehLexemes (crp);
				}
				return crp;
			}
			return null;
		}

		//-------------------------------------------------------------------
		//  Class Corpus.Binder
		//
		//  Class contains code to find the type of an object by its name,
		//  among the types that the program itself saves in corpus.bin,
		//  .not texts, project.xml, Preferences.noj and .sft grammars; any other type is refused.
		//-------------------------------------------------------------------
		internal class Binder : SerializationBinder
		{
			/// <summary>
			/// Types are matched by full name only, ignoring the assembly name. Any other name
			/// makes BindToType throw SerializationException, which LoadIn turns into a null
			/// corpus.
			/// </summary>
			static readonly Type[] allowed = { typeof(Corpus), typeof(Ntext), typeof(Mft), typeof(Project),
				typeof(WindowPosition), typeof(DialogStatus), typeof(ArrayList), typeof(Hashtable),
				typeof(Preferences), typeof(Gram), typeof(System.Drawing.Font), typeof(System.Drawing.FontStyle), typeof(System.Drawing.GraphicsUnit) };
			internal Binder (){}
			public override Type BindToType(string assemblyName, string typeName)
			{
				foreach (Type t in allowed)
					if (t.FullName == typeName)
						return t;
				throw new SerializationException ("Type not allowed in a saved file: " + typeName);
			}
		}
	}
}
