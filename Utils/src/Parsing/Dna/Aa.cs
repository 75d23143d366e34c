using System.Collections.Generic;

namespace Utils.Parsing.Dna
{
	/// <summary>
	/// The standard genetic code; '*' is a stop. Codon2AaRevComp translates the reverse complement
	/// of the forward-strand triplet it is given.
	/// </summary>
	public static class Aa
	{
		public static readonly Dictionary<string, char> Codon2Aa = new Dictionary<string, char>();
		public static readonly Dictionary<string, char> Codon2AaRevComp = new Dictionary<string, char>();

		static Aa()
		{
			const string bases = "TCAG";
			const string aas = "FFLLSSSSYY**CC*WLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG";
			for (int i = 0; i < 64; i++)
			{
				Codon2Aa.Add("" + bases[i >> 4] + bases[(i >> 2) & 3] + bases[i & 3], aas[i]);
			}
			foreach (KeyValuePair<string, char> kv in Codon2Aa)
			{
				char[] rc = new char[3];
				for (int i = 0; i < 3; i++)
				{
					rc[2 - i] = "AGTC"[bases.IndexOf(kv.Key[i])];
				}
				Codon2AaRevComp.Add(new string(rc), kv.Value);
			}
		}
	}
}
