using System;
using System.IO;

namespace Utils.Parsing.Ngs.Positions
{
	/// <summary>
	/// One record of a position file: int32 chromosome index, int32 coordinate, a bitmap of the
	/// samples present (sample i in byte i >> 3 under mask 0x80 >> (i &amp; 7)), int32 payload length,
	/// then the payload: the positions of the present samples in sample order.
	/// </summary>
	public class PositionRecord
	{
		public int RefId { get; }
		public int Coordinate { get; }
		public IPosition[] MultiPosition { get; }

		public PositionRecord(int refId, int coordinate, IPosition p)
		{
			RefId = refId;
			Coordinate = coordinate;
			MultiPosition = new[] {p};
		}

		public PositionRecord(BinaryReader br, Func<BinaryReader, IPosition> readPosition, int sampleCount)
		{
			RefId = br.ReadInt32();
			Coordinate = br.ReadInt32();
			byte[] bitmap = br.ReadBytes(((sampleCount - 1) >> 3) + 1);
			br.ReadInt32();
			MultiPosition = new IPosition[sampleCount];
			for (int i = 0; i < sampleCount; i++)
			{
				if ((bitmap[i >> 3] & (0x80 >> (i & 7))) != 0)
				{
					MultiPosition[i] = readPosition(br);
				}
			}
		}
	}
}
