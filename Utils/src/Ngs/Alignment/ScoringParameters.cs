/*
 * Holds mutable integer alignment scoring defaults: match, mismatch, separate open and extend
 * values for insertions and deletions, 5' and 3' clipping, and unpaired read pairs.
 */
namespace Utils.Ngs.Alignment
{
	public class ScoringParameters
	{
		public int Match = 1;
		public int Mismatch = 4;
		public int InsOpnPen = 6;
		public int InsExtPen = 1;
		public int DelOpnPen = 6;
		public int DelExtPen = 1;
		public int Clp5Pen = 5;
		public int Clp3Pen = 5;
		public int UnpairedReadPair = 17;
	}
}
