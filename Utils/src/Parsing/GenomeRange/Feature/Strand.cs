/*
 * Reads a strand character; only '+' is positive, anything else negative.
 */
namespace Utils.Parsing.GenomeRange.Feature
{
	public class Strand
	{
		public bool IsPositive { get; }

		public Strand(char c)
		{
			IsPositive = c == '+';
		}
	}
}
