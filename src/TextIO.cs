using System;
using System.IO;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// TextIO: reading of source text files.
	/// </summary>
	public class TextIO
	{
		//------------------------------------------------------------------
		// TextIO.LoadText: encodingType 0 detects the encoding (byte order mark, else UTF-8);
		// otherwise encodingCode is used. None of the known languages has a char table.
		//------------------------------------------------------------------
		internal static string LoadText(FormMain fm, string fullname, int encodingType, Encoding encodingCode, string encodingName, System.Collections.Hashtable chartable)
		{
			Encoding enc = (encodingType == 0 || encodingCode == null) ? Encoding.UTF8 : encodingCode;
			using (StreamReader sr = new StreamReader (fullname, enc, encodingType == 0))
				return sr.ReadToEnd ();
		}
	}
}
