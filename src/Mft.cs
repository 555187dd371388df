using System;
using System.Collections;

namespace Nooj
{
	/// <summary>
	/// Mft: the text units of a text (absolute addresses and lengths in its buffer, numbered from 1)
	/// and, for each unit, its annotation transitions { begin*100, annotation id, end*100 }, the
	/// positions relative to the unit's start.
	/// </summary>
	[Serializable]
	public class Mft
	{
		public int[]		tuAddresses;
		public int[]		tuLengths;
		public ArrayList[]	transitions;
		public int			lasttunb;	// text unit last worked on

		//------------------------------------------------------------------
		// Mft.Mft
		//------------------------------------------------------------------
		public Mft(ArrayList addresses, ArrayList lengths)
		{
			tuAddresses	= new int[addresses.Count + 1];
			tuLengths	= new int[addresses.Count + 1];
			transitions	= new ArrayList[addresses.Count + 1];
			for (int i = 1; i <= addresses.Count; i++)
			{
				tuAddresses[i]	= (int) addresses[i - 1];
				tuLengths[i]	= (int) lengths[i - 1];
				transitions[i]	= new ArrayList ();
			}
		}

		//------------------------------------------------------------------
		// Mft.AddTransition: false if the unit already has it
		//------------------------------------------------------------------
		public bool AddTransition(int tunb, int beg, int id, int end)
		{
			lasttunb = tunb;
			foreach (int[] t in transitions[tunb])
				if (t[0] == beg && t[1] == id && t[2] == end) return false;
			transitions[tunb].Add (new int[] { beg, id, end });
			return true;
		}
	}
}
