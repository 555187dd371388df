using System;
using System.Security.Cryptography;
using System.Text;

namespace Nooj
{
	/// <summary>
	/// Utilities: small shared helpers.
	/// </summary>
	public class Utilities
	{
		//------------------------------------------------------------------
		// Utilities.ComputeHash: one-way digest (SHA-256, hex) of a password
		//------------------------------------------------------------------
		public static string ComputeHash(string text)
		{
			byte[] digest;
			using (SHA256 sha = SHA256.Create ())
				digest = sha.ComputeHash (Encoding.UTF8.GetBytes (text));
			StringBuilder sb = new StringBuilder ();
			foreach (byte b in digest)
				sb.Append (b.ToString ("x2"));
			return sb.ToString ();
		}
	}
}
