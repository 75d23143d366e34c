using System.IO;

namespace Utils.Parsing.Ngs.Positions
{
	/// <summary>
	/// The counts of one sample at one position: bases, inserted strings and deletion lengths.
	/// </summary>
	public interface IPosition
	{
		void Get(out Element<char>[] bases, out Element<string>[] insertions, out Element<ushort>[] deletions);
		void Get(out Element<string>[] insertions);
		void Write(BinaryWriter writer);
	}
}
