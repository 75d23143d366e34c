using System.Collections.Generic;

namespace Utils.Parsing.Ngs.Positions
{
	/// <summary>
	/// The positions of one chromosome that have counts; the indexer gives null for others.
	/// </summary>
	public interface IPositions : IEnumerable<KeyValuePair<int, IPosition>>
	{
		IPosition this[int pos] { get; }
		void Add(int pos, char b);
		void Add(int pos, string insertion);
		void Add(int pos, ushort deletionLength);
		void Remove(int pos);
		void Clear();
	}
}
