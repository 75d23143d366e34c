using System.Collections.Generic;
using System.IO;
using Utils.Parsing.Dna;

namespace Utils.Parsing.FastA
{
	/// <summary>
	/// A genome in binary form: for each FASTA record its name (the first word of the ">" line),
	/// the alphabet's symbols, the sequence length and the sequence packed as BitArrayX holds it.
	/// </summary>
	public class FastaBinary
	{
		private readonly Dictionary<string, BitArrayX> chrs = new Dictionary<string, BitArrayX>();

		public static void FastaBinaryMaker(TextReader fasta, BinaryWriter output, Parameters alphabet)
		{
			string name = null;
			List<byte> codes = new List<byte>();
			string line;
			while ((line = fasta.ReadLine()) != null)
			{
				if (line.StartsWith(">"))
				{
					WriteRecord(output, name, codes, alphabet);
					name = line.Substring(1).Trim().Split(' ', '\t')[0];
					codes.Clear();
					continue;
				}
				foreach (char c in line.Trim())
				{
					codes.Add(alphabet.C2B[c]);
				}
			}
			WriteRecord(output, name, codes, alphabet);
		}

		private static void WriteRecord(BinaryWriter output, string name, List<byte> codes, Parameters alphabet)
		{
			if (name == null)
			{
				return;
			}
			output.Write(name);
			output.Write(new string(alphabet.B2C));
			output.Write((long) codes.Count);
			byte[] packed = new byte[(codes.Count + 1) / 2];
			for (int i = 0; i < codes.Count; i++)
			{
				packed[i >> 1] |= (byte) (codes[i] << ((i & 1) == 0 ? 0 : 4));
			}
			output.Write(packed);
		}

		public FastaBinary(BinaryReader reader)
		{
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				string name = reader.ReadString();
				char[] symbols = reader.ReadString().ToCharArray();
				long length = reader.ReadInt64();
				chrs[name] = new BitArrayX(reader.ReadBytes((int) ((length + 1) / 2)), symbols);
			}
		}

		/// <summary>
		/// Null for a chromosome the genome does not have.
		/// </summary>
		public BitArrayX this[string chrName] => chrs.TryGetValue(chrName, out BitArrayX x) ? x : null;
	}
}
