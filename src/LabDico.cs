using System;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// LabDico: measures of a dictionary's text.
	/// </summary>
	public class LabDico
	{
		//------------------------------------------------------------------
		// LabDico.Count: the entries: the lines that are neither empty nor comments
		//------------------------------------------------------------------
		public static int Count(RichTextBox rtb)
		{
			int n = 0;
			foreach (string line in rtb.Text.Split ('\n'))
				if (line.Trim () != "" && !line.StartsWith ("#")) n++;
			return n;
		}
	}
}
