using System.Collections.Generic;

namespace Utils.Parsing.Dna
{
	/// <summary>
	/// A BAM sequence: two 4-bit codes a byte, the first in the high half, read as
	/// "=ACMGRSVTWYHKDBN". Positions are 0-based offsets in the read.
	/// </summary>
	public class BitArray16
	{
		private const string codes = "=ACMGRSVTWYHKDBN";
		private readonly byte[] data;
		private readonly int offset;

		public BitArray16(byte[] data, int offset)
		{
			this.data = data;
			this.offset = offset;
		}

		public char this[int pos] => codes[(data[offset + (pos >> 1)] >> ((pos & 1) == 0 ? 4 : 0)) & 0xF];

		public IEnumerable<char> this[int start, int length]
		{
			get
			{
				for (int i = start; i < start + length; i++)
				{
					yield return this[i];
				}
			}
		}
	}
}
