using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Parsing.Ngs.Positions
{
	/// <summary>
	/// Sparse per-position counts for one chromosome, keyed by coordinate. Adding at a position
	/// creates its entry on first use, while the indexer only looks up and gives null when the
	/// position is absent.
	/// </summary>
	public class SpileupPositions : IPositions
	{
		private readonly Dictionary<int, SpileupPosition> positions = new Dictionary<int, SpileupPosition>();

		public IPosition this[int pos] => positions.TryGetValue(pos, out SpileupPosition p) ? p : null;

		/// <summary>
		/// Get-or-create, so every Add overload works on a position not seen before.
		/// </summary>
		private SpileupPosition At(int pos)
		{
			if (!positions.TryGetValue(pos, out SpileupPosition p))
			{
				p = new SpileupPosition();
				positions.Add(pos, p);
			}
			return p;
		}

		public void Add(int pos, char b) => SpileupPosition.Count(At(pos).bases, b);

		public void Add(int pos, string insertion) => SpileupPosition.Count(At(pos).insertions, insertion);

		public void Add(int pos, ushort deletionLength) => SpileupPosition.Count(At(pos).deletions, deletionLength);

		public void Remove(int pos) => positions.Remove(pos);

		public void Clear() => positions.Clear();

		/// <summary>
		/// Each value is upcast to IPosition, and positions come in dictionary order, not sorted by
		/// coordinate.
		/// </summary>
		public IEnumerator<KeyValuePair<int, IPosition>> GetEnumerator() =>
			positions.Select(kv => new KeyValuePair<int, IPosition>(kv.Key, kv.Value)).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
