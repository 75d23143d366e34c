using System.Collections.Generic;

namespace Utils.Parsing.Dna
{
	/// <summary>
	/// A chromosome sequence packed two 4-bit alphabet codes a byte, the first in the low half.
	/// Positions are 0-based.
	/// </summary>
	public class BitArrayX
	{
		private readonly byte[] data;
		private readonly char[] symbols;

		public BitArrayX(byte[] data, char[] symbols)
		{
			this.data = data;
			this.symbols = symbols;
		}

		public char this[long pos] => symbols[(data[pos >> 1] >> ((pos & 1) == 0 ? 0 : 4)) & 0xF];

		public IEnumerable<char> this[long start, long length]
		{
			get
			{
				for (long i = start; i < start + length; i++)
				{
					yield return this[i];
				}
			}
		}
	}
}
