/*
 * Counts of one sample at one position: base characters, inserted strings and deletion lengths,
 * each stored as a ushort. SpileupPositions increments the dictionaries directly through Count.
 * Get copies the counts into Element arrays. Write and the reading constructor use the same order:
 * bases, insertions, deletions, each list starting with an int32 count.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utils.Parsing.Ngs.Positions
{
	/// <summary>
	/// Counts of one sample at one position. Written as three counted lists: bases (byte, count),
	/// insertions (string, count), deletions (length, count).
	/// </summary>
	public class SpileupPosition : IPosition
	{
		/// <summary>
		/// The fields are internal so SpileupPositions can pass them straight to Count.
		/// </summary>
		internal readonly Dictionary<char, ushort> bases = new Dictionary<char, ushort>();
		internal readonly Dictionary<string, ushort> insertions = new Dictionary<string, ushort>();
		internal readonly Dictionary<ushort, ushort> deletions = new Dictionary<ushort, ushort>();

		public SpileupPosition()
		{
		}

		public SpileupPosition(BinaryReader reader)
		{
			for (int n = reader.ReadInt32(); n > 0; n--)
			{
				// Each base is stored as one byte, matching the (byte) cast in Write.
				bases.Add((char) reader.ReadByte(), reader.ReadUInt16());
			}
			for (int n = reader.ReadInt32(); n > 0; n--)
			{
				insertions.Add(reader.ReadString(), reader.ReadUInt16());
			}
			for (int n = reader.ReadInt32(); n > 0; n--)
			{
				deletions.Add(reader.ReadUInt16(), reader.ReadUInt16());
			}
		}

		/// <summary>
		/// A missing key reads as 0 from TryGetValue, so a first sighting stores 1. Past 65535 the
		/// ushort cast wraps the count to 0.
		/// </summary>
		internal static void Count<T>(Dictionary<T, ushort> counts, T key)
		{
			counts.TryGetValue(key, out ushort c);
			counts[key] = (ushort) (c + 1);
		}

		/// <summary>
		/// Makes a fresh array in dictionary enumeration order, which is not sorted by key.
		/// </summary>
		private static Element<T>[] Elements<T>(Dictionary<T, ushort> counts) =>
			counts.Select(kv => new Element<T>(kv.Key, kv.Value)).ToArray();

		public void Get(out Element<char>[] b, out Element<string>[] i, out Element<ushort>[] d)
		{
			b = Elements(bases);
			i = Elements(insertions);
			d = Elements(deletions);
		}

		public void Get(out Element<string>[] i)
		{
			i = Elements(insertions);
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(bases.Count);
			foreach (KeyValuePair<char, ushort> kv in bases)
			{
				writer.Write((byte) kv.Key);
				writer.Write(kv.Value);
			}
			writer.Write(insertions.Count);
			foreach (KeyValuePair<string, ushort> kv in insertions)
			{
				writer.Write(kv.Key);
				writer.Write(kv.Value);
			}
			writer.Write(deletions.Count);
			foreach (KeyValuePair<ushort, ushort> kv in deletions)
			{
				writer.Write(kv.Key);
				writer.Write(kv.Value);
			}
		}
	}
}
