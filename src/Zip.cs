using System;
using ICSharpCode.SharpZipLib.Zip;

namespace Nooj
{
	/// <summary>
	/// Zip: a folder packed into one archive (corpora, projects), and back.
	/// </summary>
	public class Zip
	{
		//------------------------------------------------------------------
		// Zip.CompressDir: every file of dirName, with its subfolders, into zipFileName
		//------------------------------------------------------------------
		public static void CompressDir(string dirName, string zipFileName)
		{
			new FastZip ().CreateZip (zipFileName, dirName, true, null);
		}

		//------------------------------------------------------------------
		// Zip.UncompressDir: the archive zipFileName into dirName, with the files' times
		//------------------------------------------------------------------
		public static void UncompressDir(string dirName, string zipFileName)
		{
			FastZip fz = new FastZip ();
			fz.RestoreDateTimeOnExtract = true;
			fz.ExtractZip (zipFileName, dirName, null);
		}
	}
}
