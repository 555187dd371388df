using System;

namespace Nooj
{
	/// <summary>
	/// Charlist: the characters of a corpus (declared by Corpus, which does not fill it yet).
	/// </summary>
	public class Charlist
	{
	}
}
