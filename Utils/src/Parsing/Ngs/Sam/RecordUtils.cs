using System;
using System.Collections.Generic;
using System.IO;

namespace Utils.Parsing.Ngs.Sam
{
	public static class RecordUtils
	{
		/// <summary>
		/// The records of a BAM body, each with its int32 block_size in front.
		/// </summary>
		public static IEnumerable<byte[]> GetBlock(Stream stream)
		{
			byte[] buffer = new byte[0];
			int n;
			while ((n = GetBlock(stream, ref buffer)) != 0)
			{
				byte[] b = new byte[n];
				Array.Copy(buffer, b, n);
				yield return b;
			}
		}

		/// <summary>
		/// Reads the next record with its block_size into the buffer, growing it if needed, and
		/// returns its length in bytes, or 0 at the end.
		/// </summary>
		public static int GetBlock(Stream stream, ref byte[] buffer)
		{
			byte[] size = new byte[4];
			if (stream.Read(size, 0, 4) < 4)
			{
				return 0;
			}
			int n = BitConverter.ToInt32(size, 0) + 4;
			if (buffer.Length < n)
			{
				buffer = new byte[n];
			}
			Array.Copy(size, buffer, 4);
			if (stream.Read(buffer, 4, n - 4) < n - 4)
			{
				throw new EndOfStreamException();
			}
			return n;
		}
	}
}
