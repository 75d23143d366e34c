using System.Collections.Generic;
using System.IO;

namespace Utils.Parsing.Ngs.Positions
{
	/// <summary>
	/// A position file is the header (int32 count, then the sample names), the records, and the
	/// header again.
	/// </summary>
	public static class PositionFileUtils
	{
		public static void ReadHeader(BinaryReader br, out string[] fileNames)
		{
			fileNames = new string[br.ReadInt32()];
			for (int i = 0; i < fileNames.Length; i++)
			{
				fileNames[i] = br.ReadString();
			}
		}

		public static void Write(BinaryWriter bw, string[] fileNames)
		{
			bw.Write(fileNames.Length);
			foreach (string f in fileNames)
			{
				bw.Write(f);
			}
		}

		/// <summary>
		/// Writes the header before the first record is asked for, and each single-sample record
		/// before the next one.
		/// </summary>
		public static void Write(BinaryWriter bw, string[] fileNames, IEnumerable<PositionRecord> records)
		{
			Write(bw, fileNames);
			foreach (PositionRecord r in records)
			{
				MemoryStream payload = new MemoryStream();
				r.MultiPosition[0].Write(new BinaryWriter(payload));
				bw.Write(r.RefId);
				bw.Write(r.Coordinate);
				bw.Write((byte) 0x80);
				bw.Write((int) payload.Length);
				bw.Write(payload.ToArray());
			}
			Write(bw, fileNames);
		}
	}
}
