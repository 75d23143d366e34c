namespace Utils.Parsing.Bgzf
{
	/// <summary>
	/// The CRC-32 of gzip (polynomial 0xEDB88320).
	/// </summary>
	public static class Crc32
	{
		private static readonly uint[] table = MakeTable();

		private static uint[] MakeTable()
		{
			uint[] t = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					// Reflected update: shift right, and fold in the polynomial when the dropped
					// low bit was one.
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				t[i] = c;
			}
			return t;
		}

		public static uint Compute(byte[] data, int offset, int count)
		{
			// Starts at all ones and inverts at the end, as gzip does; with count zero the result
			// is 0.
			uint c = 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			}
			return c ^ 0xFFFFFFFF;
		}
	}
}
