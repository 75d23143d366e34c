/*
 * Bit set packed into 32-bit words, with bit pos stored in word pos >> 5 at bit pos & 31;
 * Site.Transcripts and Edge.Partition use it to mark which transcripts include a site or edge.
 * Binary operations loop over this instance's words and index the other operand at the same
 * positions, so that operand needs at least as many words. Some operations return a new set,
 * others write into a given result or into this instance. CompareTo orders by Length, then by word
 * values.
 */
using System;
using System.Collections.Generic;

namespace Utils.Ngs.SiteGraph
{
	public class BitArrayM : IComparable<BitArrayM>, ICloneable
	{
		/// <summary>
		/// 32 bits per word; MAX1 masks the bit index and MMAX is the shift, as 2 to the 5th is 32.
		/// </summary>
		static int MAX = 32, MAX1 = MAX - 1, MMAX = 5;
		public uint[] Data;
		// We need to set it privately, as otherwise we can't do Resize properly
		public int Length { get; private set; }
		/// <summary>
		/// Example: pos 37 reads word 1, bit 5.
		/// </summary>
		public bool this[int pos] => (Data[pos >> MMAX] >> (pos & MAX1) & 1) == 1;

		public void SetValue(int pos, bool value)
		{
			var slot = pos >> MMAX;
			// Mixing uint and int makes the expression long; the cast keeps the low 32 bits, so
			// bit 31 is set and cleared correctly.
			Data[slot] = (uint)(value ? Data[slot] | (1 << (pos & MAX1)) : Data[slot] & ~(1 << (pos & MAX1)));
		}

		public BitArrayM(uint[] a, int length)
		{
			Data = a;
			Length = length;
		}

		public BitArrayM(bool[] a)
		{
			Length = a.Length;
			// Word count is (n - 1 >> 5) + 1, e.g. 32 gives 1, 33 gives 2 and 0 gives 0.
			Data = new uint[(a.Length - 1 >> MMAX) + 1];
			for (var i = 0; i < a.Length; i++)
			{
				var slot = i >> MMAX;
				if (a[i]) Data[slot] |= (1u << (i & MAX1));
			}
		}

		public BitArrayM(int length, bool b = false)
		{
			Length = length;
			Data = new uint[(length - 1 >> MMAX) + 1];
			for (var i = 0; i < Data.Length; i++)
			{
				Data[i] = (uint)(b ? -1 : 0);
			}
			if (b)
			{
				// Bits past Length are cleared so CountBits, IsSame and CompareTo ignore them,
				// e.g. length 40 leaves the last word as 0xFF.
				var r = Length % MAX;
				if (r != 0)
				{
					Data[Data.Length - 1] = (1u << r) - 1;
				}
			}
		}

		/// <summary>
		/// Grows Data only, filling new words with zero; shrinking keeps the old words and any bits
		/// set past the new Length.
		/// </summary>
		public void Resize(int newSize)
		{
			Length = newSize;
			newSize = (newSize - 1 >> MMAX) + 1;
			if (newSize > Data.Length)
			{
				Array.Resize(ref Data, newSize);
			}
		}

		/// <summary>
		/// A null other sorts first; words compare as unsigned values starting at index 0.
		/// </summary>
		public int CompareTo(BitArrayM other)
		{
			if (other == null) return 1;

			var res = Length.CompareTo(other.Length);
			if (res != 0) return res;
			for (var i = 0; i < Data.Length; i++)
			{
				res = Data[i].CompareTo(other.Data[i]);
				if (res != 0) return res;
			}

			return 0;
		}

		public BitArrayM And(BitArrayM other)
		{
			if (other == null) return null;

			var a = new uint[Data.Length];
			for (var i = 0; i < Data.Length; i++)
			{
				a[i] = Data[i] & other.Data[i];
			}

			return new BitArrayM(a, Length);
		}

		/// <summary>
		/// Returns whether the result is all zero, or true without writing when either argument is
		/// null; result needs at least as many words.
		/// </summary>
		public bool And(BitArrayM other, BitArrayM result)
		{
			if (other == null || result == null) return true;

			var isEmpty = true;

			for (var i = 0; i < Data.Length; i++)
			{
				result.Data[i] = Data[i] & other.Data[i];
				isEmpty &= result.Data[i] == 0;
			}

			return isEmpty;
		}

		public void Or(BitArrayM other)
		{
			if (other == null) return;

			for (var i = 0; i < Data.Length; i++)
			{
				Data[i] = Data[i] | other.Data[i];
			}
		}

		public void Or(BitArrayM other, BitArrayM result)
		{
			if (other == null || result == null) return;

			for (var i = 0; i < Data.Length; i++)
			{
				result.Data[i] = Data[i] | other.Data[i];
			}
		}

		public BitArrayM Xor(BitArrayM other)
		{
			if (other == null) return null;

			var a = new uint[Data.Length];

			for (var i = 0; i < Data.Length; i++)
			{
				a[i] = Data[i] ^ other.Data[i];
			}

			return new BitArrayM(a, Length);
		}

		public bool Xor(BitArrayM other, BitArrayM result)
		{
			// Returns whether the result is all zero, that is, whether the two sets have equal
			// words.
			if (other == null) return true;

			var isEmpty = true;

			for (var i = 0; i < Data.Length; i++)
			{
				result.Data[i] = Data[i] ^ other.Data[i];
				isEmpty &= result.Data[i] == 0;
			}

			return isEmpty;
		}

		public bool IsIntersectEmpty(BitArrayM other)
		{
			for (var i = 0; i < Data.Length; i++)
			{
				if ((Data[i] & other.Data[i]) != 0)
				{
					return false;
				}
			}

			return true;
		}

		public bool IsPartOf(BitArrayM other)
		{
			for (var i = 0; i < Data.Length; i++)
			{
				// (a & b) - a is zero only when every bit of a is also in b, e.g. a = 101 and b =
				// 100 gives 100 - 101, non-zero, so false.
				if ((Data[i] & other.Data[i]) - Data[i] != 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only words are compared, not Length.
		/// </summary>
		public bool IsSame(BitArrayM other)
		{
			for (var i = 0; i < Data.Length; i++)
			{
				if (Data[i] != other.Data[i])
				{
					return false;
				}
			}

			return true;
		}

		public object Clone()
		{
			return new BitArrayM((uint[])Data.Clone(), Length);
		}

		/// <summary>
		/// Copies words only; other's Length is unchanged and other needs at least as many words.
		/// </summary>
		public void CopyTo(BitArrayM other)
		{
			Data.CopyTo(other.Data, 0);
		}

		public int CountBits()
		{
			var res = 0;
			for (var i = 0; i < Data.Length; i++)
			{
				var v = Data[i];
				//Calculate number of setted bits
				while (v != 0)
				{
					// v & (v - 1) clears the lowest set bit, e.g. 1100 becomes 1000, so the loop
					// runs once per set bit.
					v &= (v - 1);
					res++;
				}
			}
			return res;
		}
	}
}
