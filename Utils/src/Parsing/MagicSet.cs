/*
 * Byte signatures, one per format, held as static readonly arrays.
 */
namespace Utils.Parsing
{
	/// <summary>
	/// File signatures.
	/// </summary>
	public static class MagicSet
	{
		public static readonly byte[] Gzip = {0x1F, 0x8B};
		public static readonly byte[] GenomeBioMap = {(byte) 'G', (byte) 'B', (byte) 'M', 1};
	}
}
