/*
 * Packs a workspace into one archive and reads its description back. The two save methods copy
 * each language's lexical and syntactic resources, the readme and the file behind every listed
 * window into a staging directory. They then write this Project to project.xml with a
 * SoapFormatter and zip the directory to projname. Load deserializes project.xml from a directory
 * through Corpus.Binder. ListOfFiles holds flat triples of window type, file name and a
 * WindowPosition or DialogStatus, while ListOfForms is never stored and is recreated after
 * loading.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace Nooj
{
   /// <summary>
   /// Screen rectangle of one window, carried in a ListViewItem Tag and stored as the third item of
   /// a ListOfFiles triple.
   /// </summary>
   [System.Serializable]
   public class WindowPosition
   {
      public int PosX;
      public int PosY;
      public int Width;
      public int Height;

      public WindowPosition(int posx, int posy, int width, int height)
      {
	 PosX = posx;
	 PosY = posy;
	 Width = width;
	 Height = height;
      }
   }

   /// <summary>
   /// State of a Locate dialog, stored in place of a WindowPosition for "Locate" entries so the
   /// query can be restored with the project.
   /// </summary>
   [System.Serializable]
   public class DialogStatus
   {
      public WindowPosition winp;
      public string rexp;                   // regular expression of the query
      public string gram;                   // name of the graph
      public string radioQuery;             // normal query, raw, analysis or identified
      public string parentWindowName;       // name of window where the dialog was created

      public DialogStatus(string parentwindowfullname, WindowPosition wp, string re, string gr, string rb)
      {
	 winp = wp;
	 rexp = re;
	 gram = gr;
	 radioQuery = rb;
	 // Only the last path component is kept, so "C:\docs\a.not" is stored as "a.not" and the
	 // record does not depend on the folder the parent came from.
	 parentWindowName = Path.GetFileName(parentwindowfullname);
      }
   }

   [System.Serializable]
   public class Project // used to save project (list of txt and html file + position of windows)
   {
      /// <summary>
      /// Flat list read in steps of three: window type, file name (empty for "Locate"), then a
      /// WindowPosition or DialogStatus.
      /// </summary>
      public ArrayList ListOfFiles;
      [NonSerialized]
      public ArrayList ListOfForms;   // cannot be saved by xml

      public Project()
      {
	 this.ListOfForms = new ArrayList();
      }

      /// <summary>
      /// Returns null after showing a message box when project.xml is missing or cannot be
      /// deserialized, so callers must test the result.
      /// </summary>
      public static Project Load(string prjdir)
      {
	 FileStream fs = null;
	 Project p = null;

	 try
	 {
	    fs = new FileStream(Path.Combine(prjdir, "project.xml"),FileMode.Open,FileAccess.Read);
	    System.Runtime.Serialization.Formatters.Soap.SoapFormatter formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
	    // The binder is assigned before Deserialize, so every type named in the XML is resolved
	    // through Corpus.Binder.
	    formatter.Binder = new Corpus.Binder();
	    p = (Project) formatter.Deserialize(fs);		
	    fs.Close();
	 }
	 catch (Exception e)
	 {
	    if(fs!=null) fs.Close();
	    MessageBox.Show(e.Message, "NooJ: cannot load project");
	 }

	 // The formatter does not run the constructor and the field is NonSerialized, so ListOfForms
	 // would otherwise be null after loading.
	 if (p != null) p.ListOfForms = new ArrayList();
	 return p;
      }

      /// <summary>
      /// Stages into projname + "_dir" with one subfolder per language and analysis kind, and
      /// leaves that folder in place after zipping.
      /// </summary>
      public void OldSave(ListView.ListViewItemCollection items, RichTextBox rtbText, FormMain fm, string projname, string docdir, ArrayList languagesResourcesLex, ArrayList languagesResourcesSyn)
      {
	 string tempdir = projname + "_dir";

	 if (!Directory.Exists(tempdir))
	     {
		 Directory.CreateDirectory(tempdir);
	     }


	 ArrayList ListOfLanguages = new ArrayList();

	 // for each file "ua" we save only two of the resources: the last-version-modified 
	 // and the user's current version

	 for (int pos = 0; pos < languagesResourcesLex.Count; pos += 3)
	 {
	    // languagesResourcesLex is read as triples: language name, file name, and an int version
	    // number.
	    string language = (string) languagesResourcesLex[pos];

	    string language_dir = Path.Combine(tempdir, language);

	    if (!Directory.Exists(language_dir))
	       {
		   Directory.CreateDirectory(language_dir);
	       }

	    // ListOfLanguages keeps each language once, in order of first appearance.
	    bool listed = false;

	    foreach (Object o in ListOfLanguages)
	    {
		if ((string) o == language)
		{
		    listed = true;
		    break;
		}
	    }
	    if (listed == false)
	       ListOfLanguages.Add(language);
		


	    string file = (string) languagesResourcesLex[pos+1];
	    // The sign of number chooses the name prefix: -1 gives "-1" (current dictionary), 3 gives
	    // "03" (last update), so "a.nod" is staged as "-1a.nod" or "03a.nod".
	    int number = (int) languagesResourcesLex[pos+2];
	    
	    string lastlangdir = Path.Combine(docdir, Path.Combine(language, "Lexical Analysis"));
	    language_dir = Path.Combine(tempdir, Path.Combine(language, "Lexical Analysis"));

	    if (!Directory.Exists(language_dir))
	       {
		   Directory.CreateDirectory(language_dir);
	       }

	    string lastfile = Path.Combine(lastlangdir, file);
	    string savefile;
	    if (number < 0)
	    {	// current dictionary
		savefile = Path.Combine(language_dir, number.ToString("d1") + file); 
	    }
	    else
	    {	// last-update dictionary
		savefile = Path.Combine(language_dir, number.ToString("d2") + file); 
	    }

	    // A resource is copied only if its source exists and no file of that name is staged yet; a
	    // missing source is skipped without a message.
	    if (File.Exists(lastfile) && !File.Exists(savefile))
	    {
		File.Copy(lastfile, savefile);
	    }
	 }

	 for (int pos = 0; pos < languagesResourcesSyn.Count; pos+=3)
	 {
	     string language = (string) languagesResourcesSyn[pos];

	     string language_dir = Path.Combine(tempdir, language);

	    if (!Directory.Exists(language_dir))
	       {
		   Directory.CreateDirectory(language_dir);
	       }

	    bool listed = false;
	    foreach ( Object o in ListOfLanguages)
	    {
		if ((string) o == language)
		{
		    listed=true; 
		    break;
		}
	    }
	    if (listed == false)
	       ListOfLanguages.Add(language);
	    
	    
	     string file = (string) languagesResourcesSyn[pos+1];
	     int number = (int) languagesResourcesSyn[pos+2];
	    
	     string lastlangdir = Path.Combine(docdir, Path.Combine(language, "Syntactic Analysis"));
	     language_dir = Path.Combine(tempdir, Path.Combine(language, "Syntactic Analysis"));

	    if (!Directory.Exists(language_dir))
	       {
		   Directory.CreateDirectory(language_dir);
	       }

	     string lastfile = Path.Combine(lastlangdir, file);
	     string savefile;
	     // Syntactic resources always use the two-digit prefix, even when number is negative.
	     savefile = Path.Combine(language_dir,  number.ToString("d2") + file);

	     if (File.Exists(lastfile) && !File.Exists(savefile))
	     {
		 File.Copy(lastfile, savefile);
	     }
	    
	 }


	 // OldSave keeps the readme as RTF, while Save writes plain text.
	 rtbText.SaveFile(Path.Combine(tempdir,"ReadMe.rtf"));

	 ListOfFiles = new ArrayList();
	 foreach (ListViewItem item in items)
	 {
	    string windowtype = item.SubItems[0].Text;
	    // "Locate" rows have no file behind them, so an empty name and the dialog state are stored
	    // instead of copying anything.
	    if (windowtype == "Locate")
	    {
	       DialogStatus ds = (DialogStatus) item.Tag;
		ListOfFiles.Add(windowtype);
		ListOfFiles.Add("");
		ListOfFiles.Add(ds);
	       continue;
	    }

	    string file = item.SubItems[1].Text;
	    string dir = item.SubItems[2].Text;
	    WindowPosition wp = (WindowPosition) item.Tag;

	    ListOfFiles.Add(windowtype);
	    ListOfFiles.Add(file);
	    ListOfFiles.Add(wp);

	    string complete = Path.Combine(dir, file);
	    string complete2 = Path.Combine(tempdir, file);

	    // A file that already lies in the staging directory would be copied onto itself, so it is
	    // skipped.
	    if (complete == complete2) continue;

	    if (!File.Exists(complete))
	    {
	       MessageBox.Show("Cannot find file " + complete);
	       continue;
	    }
	    File.Copy(complete, complete2,true);
	 }

	 FileStream fs = null;

	 try
	 {
	    fs = File.Create(Path.Combine(tempdir,"project.xml"));
	    System.Runtime.Serialization.Formatters.Soap.SoapFormatter formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
	    formatter.Serialize(fs, this);
	    fs.Close();
	 }
	 catch(Exception ex)
	 {
	    if(fs!=null) fs.Close();
	    MessageBox.Show(ex.Message, "NooJ: cannot save project");
	    return;
	 }

	 // The old archive is removed first so CompressDir starts from a fresh file.
	 if (File.Exists(projname))
	     File.Delete(projname);

	 Zip.CompressDir(tempdir, projname);
      }

      /// <summary>
      /// Builds a flat staging folder named temp_dir under fm.docDir, rebuilds fm.preferences to
      /// list exactly the exported resources, then zips the folder to projname and deletes it. When
      /// a source is missing or a staged name already exists, it returns at once without writing an
      /// archive.
      /// </summary>
      public void Save(ListView.ListViewItemCollection items, RichTextBox rtbText, FormMain fm, string projname, string docdir, ArrayList languagesResourcesLex, ArrayList languagesResourcesSyn, bool saveCharVariants, bool savesources, bool editmode)
      {
	 string projectDir = Path.Combine(fm.docDir, "temp_dir");

	 // Leftovers from an earlier export are removed so the existence checks below see only files
	 // of this run.
	 if (Directory.Exists(projectDir))
	     Directory.Delete(projectDir, true);
	 Directory.CreateDirectory(projectDir);
	 
	 // The language list is replaced; ldic and lsyn entries are reset the first time each language
	 // is met in either loop.
	 fm.preferences.languages = new ArrayList();
	 
	 ArrayList ListOfLanguages = new ArrayList();

	 // for each file "ua" we save only two of the resources: the last-version-modified 
	 // and the user's current version

	 for (int pos = 0; pos < languagesResourcesLex.Count; pos += 3)
	 {
	    string language = (string) languagesResourcesLex[pos];
	    
	    if (!fm.preferences.languages.Contains(language))
	    {
		fm.preferences.languages.Add(language);
		fm.preferences.ldic[language] = new ArrayList();
		fm.preferences.lsyn[language] = new ArrayList();
	    }

	    bool listed = false;

	    foreach (Object o in ListOfLanguages)
	    {
		if ((string) o == language)
		{
		    listed = true;
		    break;
		}
	    }
	    if (listed == false)
	       ListOfLanguages.Add(language);
		


	    string file = (string) languagesResourcesLex[pos+1];
	    // Same triple layout as in OldSave: language, file name or full path, version number.
	    int number = (int) languagesResourcesLex[pos+2];

	    string prefix;

	    // Example: -1 gives prefix "-1", 7 gives "07".
	    if (number < 0)
		   prefix = number.ToString("d1");
	    else
		   prefix = number.ToString("d2");

	    // file may be a file name or a full path
	    string filename = Path.GetFileName(file);

	    // A bare file name has an empty directory part, which is how the two cases below are told
	    // apart.
	    string filedir = Path.GetDirectoryName(file);
	    
	    string lastfile;

	    if (filedir == "")
	    {
		// just a file name
		if (editmode)
		    lastfile = Path.Combine(docdir, Path.Combine(language, Path.Combine("Lexical Analysis", filename)));
		else
		    lastfile = Path.Combine(docdir, Path.Combine(language, Path.Combine("Lexical Analysis", filename)));

	    }
	    else
	    {
		// full path
		lastfile = file;
	    }

	    // All resources share one folder, so language and kind are encoded in the name: "en", "07"
	    // and "x.nom" give "-en-LA-07x.nom".
	    string savefile = Path.Combine(projectDir, "-" + language + "-LA-"+ prefix + filename);

	    
	    
	    string ext = Path.GetExtension(filename);
	    // Only .nom, .mft and .nod are exported; files with any other extension are passed over.
	    if (ext == ".nom" || ext == ".mft")
	    {
		 // The preferences record prefix + filename, without the "-language-LA-" part of the
		 // staged name.
		 if (File.Exists(lastfile) && !File.Exists(savefile))
		    {
			File.Copy(lastfile, savefile);
			 ((ArrayList) fm.preferences.ldic[language]).Add(prefix + filename);
		    }
		 else if (!File.Exists(lastfile))
		 {
		     MessageBox.Show("File "+lastfile + " does not exist");
		     return;
		 }
		 else if (File.Exists(savefile))
		 {
		     MessageBox.Show("File "+ savefile + " already in project");
		     return;
		 }
	    }
	    else if (ext == ".nod")
	    {
		// With savesources, the .dic with the same base name is exported as well, looked up in the
		// same folder as the .nod.
		if (savesources)
		{
		    string source = Path.GetFileNameWithoutExtension(filename) + ".dic";
		    
		    string sourcefile;
		    
		    if (filedir == "")
		    {
			// just a file name
			if (editmode)
			    sourcefile = Path.Combine( Path.Combine(docdir, Path.Combine(language, "Lexical Analysis")), source);
			else
			    sourcefile = Path.Combine(Path.Combine(docdir, Path.Combine(language, "Lexical Analysis")), source);
		    }
		    else
		    {
			// full path
			sourcefile = Path.Combine(filedir, source); ;
		    }


		    // The source is staged under the .nod's prefix, so "07x.nod" brings "-en-LA-07x.dic".
		    string sourcesavefile = Path.Combine(projectDir, "-" + language + "-LA-"+ prefix + source);

		    
		    if (File.Exists(sourcefile) && !File.Exists(sourcesavefile))
		    {
			// Files listed by Dictionary.GetAllNofFiles are looked up beside the .dic and always
			// staged with prefix "00".
			File.Copy(sourcefile, sourcesavefile);

			// save the source nof's
			foreach(string s in Dictionary.GetAllNofFiles(sourcefile))
			{
			    string nffile = Path.Combine(Path.GetDirectoryName(sourcefile), s);
			    string nfsavefile = Path.Combine(projectDir, "-" + language + "-LA-"+ "00" + s);
			    if (File.Exists(nffile) && !File.Exists(nfsavefile))
				File.Copy(nffile, nfsavefile);
			}

		    }
		    else if (File.Exists(sourcesavefile))
		    {
			// A missing .dic is skipped without a message; only a name clash stops the export.
			MessageBox.Show("File "+ sourcesavefile + " already in project");
			return;
		    }
		}


		 // now .nod
			savefile = Path.Combine(projectDir, "-" + language + "-LA-"+ prefix + filename);
		    // The .nod itself follows the same copy-or-stop rules as .nom and .mft.
		    if (File.Exists(lastfile) && !File.Exists(savefile))
		    {
			File.Copy(lastfile, savefile);
			 ((ArrayList) fm.preferences.ldic[language]).Add(prefix + filename);

			// save the output nog
			string lastfilefrozen = Path.Combine(Path.GetDirectoryName(lastfile), Path.GetFileNameWithoutExtension(lastfile) + ".nog");				
			// The .nog with the same base name is copied when present; its absence is not an
			// error.
			savefile = Path.Combine(projectDir, "-" + language + "-LA-"+ prefix + Path.GetFileNameWithoutExtension(lastfilefrozen) + ".nog"); 
			if (File.Exists(lastfilefrozen) && !File.Exists(savefile))
			    File.Copy(lastfilefrozen, savefile);
		    }
		    else if (!File.Exists(lastfile))
		    {
			MessageBox.Show("File "+ lastfile + " does not exist");
			return;
		    }
		    else if (File.Exists(savefile))
		    {
			MessageBox.Show("File "+ savefile + " already in project");
			return;
		    }

	    }
	    
	  		
	 }

	 // Syntactic triples are handled like lexical ones but with "-SA-", a two-digit prefix and
	 // entries added to lsyn.
	 for (int pos = 0; pos < languagesResourcesSyn.Count; pos+=3)
	 {
	     string language = (string) languagesResourcesSyn[pos];
	    
	     if (!fm.preferences.languages.Contains(language))
	     {
		 fm.preferences.languages.Add(language);
		 fm.preferences.ldic[language] = new ArrayList();
		 fm.preferences.lsyn[language] = new ArrayList();
	     }

	    bool listed = false;
	    foreach ( Object o in ListOfLanguages)
	    {
		if ((string) o == language)
		{
		    listed=true; 
		    break;
		}
	    }
	    if (listed == false)
	       ListOfLanguages.Add(language);
	 
	    string file = (string) languagesResourcesSyn[pos+1];
	    int number = (int) languagesResourcesSyn[pos+2];

	    string prefix;
	    prefix = number.ToString("d2");

	     string filename = Path.GetFileName(file);

	     string filedir = Path.GetDirectoryName(file);
	    
	    string lastfile;

	    if (filedir == "")
	    {
		// just a file name
		if (editmode)
		    lastfile = Path.Combine(docdir, Path.Combine(language, Path.Combine("Syntactic Analysis", filename)));
		else
		    lastfile = Path.Combine(docdir, Path.Combine(language, Path.Combine("Syntactic Analysis", filename)));

	    }
	    else
	    {
		// full path
		lastfile = file;
	    }

	    string savefile;
	    savefile = Path.Combine(projectDir,  "-" + language + "-SA-"+ prefix + filename);

	     if (File.Exists(lastfile) && !File.Exists(savefile))
	     {
		 File.Copy(lastfile, savefile);
		 ((ArrayList) fm.preferences.lsyn[language]).Add(prefix + filename);
	     }
	     else if (!File.Exists(lastfile))
	     {
		     MessageBox.Show("File "+lastfile + " does not exist");
		     return;
	     }
	     else if (File.Exists(savefile))
	     {
		     MessageBox.Show("File "+ savefile + " already in project");
		     return;
	     }
	    
	 }
	 
	 // save preferences
	 fm.preferences.Save(Path.Combine(projectDir,"Preferences.noj"));


	 // save properties.def
	 foreach(string l in ListOfLanguages)
	 {
	     // properties.def is tried first and _properties.def second; whichever is found is staged
	     // as "-language-_properties.def".
	     string propertiesfile = Path.Combine(docdir, Path.Combine(l, Path.Combine("Lexical Analysis", "properties.def")));
	     // try first properties.def
	     
	     if (!File.Exists(propertiesfile))	// now try "_properties.def" 
		 propertiesfile = Path.Combine(docdir, Path.Combine(l, Path.Combine("Lexical Analysis", "_properties.def")));
	     
	     string savefile = Path.Combine(projectDir, "-" + l + "-_properties.def");
	     if (File.Exists(propertiesfile) && !File.Exists(savefile))
	     {
		 File.Copy(propertiesfile, savefile);
	     }
	 }

	 // save char variants (if asked in the export dialog box)
	 if (saveCharVariants) 
	 {
	     // Uses the same fallback as properties.def, trying charvariants.txt before
	     // _charvariants.txt.
	     foreach(string l in ListOfLanguages)
	     {
		 string charvariantsfile = Path.Combine(docdir, Path.Combine(l, Path.Combine("Lexical Analysis", "charvariants.txt")));
		 // try first charvariants.txt
		 if (!File.Exists(charvariantsfile))	// now try "_charvariants.txt" 
		     charvariantsfile = Path.Combine(docdir, Path.Combine(l, Path.Combine("Lexical Analysis", "_charvariants.txt")));
	     
		 string savefile = Path.Combine(projectDir, "-" + l + "-charvariants.txt");
		 if (File.Exists(charvariantsfile) && !File.Exists(savefile))
		 {
		     File.Copy(charvariantsfile, savefile);
		 }
	     }
	 }

	 // Written after the preferences and language files, into the staging folder that is zipped
	 // below.
	 rtbText.SaveFile(Path.Combine(projectDir, "ReadMe.txt"), RichTextBoxStreamType.PlainText);

	 // Rebuilt from the list view on every save, so the archive mirrors the current window list.
	 ListOfFiles = new ArrayList();
	 foreach (ListViewItem item in items)
	 {
	    string windowtype = item.SubItems[0].Text;
	    if (windowtype == "Locate")
	    {
	       DialogStatus ds = (DialogStatus) item.Tag;
		ListOfFiles.Add(windowtype);
		ListOfFiles.Add("");
		ListOfFiles.Add(ds);
	       continue;
	    }

	    string file = item.SubItems[1].Text;
	    string dir = item.SubItems[2].Text;
	    WindowPosition wp = (WindowPosition) item.Tag;

	    ListOfFiles.Add(windowtype);
	    ListOfFiles.Add(file);
	    ListOfFiles.Add(wp);

	    string complete = Path.Combine(dir, file);
	    string complete2 = Path.Combine(projectDir, file);

	    // A file whose path already points into the staging folder is not copied onto itself.
	    if (complete == complete2) continue;

	    if (!File.Exists(complete))
	    {
	       MessageBox.Show("Cannot find file " + complete);
	       continue;
	    }
	    // A missing file is reported but does not stop the save; an existing staged copy is
	    // overwritten.
	    File.Copy(complete, complete2,true);
	 }

	 FileStream fs = null;

	 try
	 {
	    fs = File.Create(Path.Combine(projectDir,"project.xml"));
	    System.Runtime.Serialization.Formatters.Soap.SoapFormatter formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
	    formatter.Serialize(fs, this);
	    fs.Close();
	 }
	 catch(Exception ex)
	 {
	    if(fs!=null) fs.Close();
	    MessageBox.Show(ex.Message, "NooJ: cannot save project");
	    // When serialization fails, the staging folder is removed and no archive is written.
	    Directory.Delete(projectDir, true);
	    return;
	 }

	 if (File.Exists(projname)) 
			File.Delete(projname);

	 // The zip holds every staged file plus project.xml, and the staging folder is removed right
	 // after.
	 Zip.CompressDir(projectDir, projname);

	 Directory.Delete(projectDir, true);
      }
   }
}
