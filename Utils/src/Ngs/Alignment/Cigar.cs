/*
 * Converts alignment CIGAR strings between SAM text such as "12M3D" and packed 32-bit words. Each
 * word holds an operation code in its low 4 bits and a length in its upper 28 bits, and is read
 * and written with BitConverter in machine byte order. Text is parsed by scanning a digit run up
 * to its operation character, and words are decoded through the Parameters table, whose character
 * order gives codes 0 to 8. One constructor keeps only runs that cover the reference, merged by
 * CigarImpl. The static helpers total the lengths that consume read or template bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utils.Parsing.Dna;

namespace Utils.Ngs.Alignment
{
	public class Cigar
	{
		/// <summary>
		/// Position in this string is the operation code, so M is 0, D is 2, N is 3, = is 7 and X
		/// is 8, matching the numeric cases in GetReadLen and GetTemplateLen.
		/// </summary>
		public static readonly Parameters Parameters = new Parameters("MIDNSHP=X".ToCharArray(), 0);

		public char[] Types { get; }
		public int[] Values { get; set; }

		public Cigar(char[] types, int[] values)
		{
			Types = types;
			Values = values;
		}

		public Cigar(string s)
		{
			// An empty string or SAM's "*" yields zero operations.
			if (s.Length == 0 || s[0] == '*')
			{
				Types = new char[0];
				Values = new int[0];
				return;
			}

			var tmpTypes = new List<char>();
			var tmpValues = new List<int>();

			var i = 0;
			while (i < s.Length)
			{
				var j = i;
				// Each digit run must be followed by an operation character; e.g. "12M3D" gives M
				// 12, i then moves to 3, and the next pass gives D 3.
				while (char.IsDigit(s[j]))
				{
					j++;
				}
				tmpTypes.Add(s[j]);
				tmpValues.Add(int.Parse(s.Substring(i, j - i)));
				i = j + 1;
			}

			Types = tmpTypes.ToArray();
			Values = tmpValues.ToArray();
		}

		public Cigar(byte[] b)
		{
			// One operation per 4-byte word; bytes past the last full multiple of four are not
			// read.
			Types = new char[b.Length >> 2];
			Values = new int[Types.Length];
			for (int i = 0, j = 0; i < Types.Length; i++, j += 4)
			{
				var type = BitConverter.ToUInt32(b, j);
				Types[i] = Parameters.B2C[type & 0xF];
				// Masking keeps the upper 28 bits and the shift drops the code, e.g. word 0xA3
				// decodes to code 3 (N) with length 10.
				Values[i] = (int)((type & 0xFFFFFFF0) >> 4);
			}
		}

		/// <summary>
		/// Reads words forward or backward. Only M (= and X count as M), N and D are kept: adjacent M runs are merged
		/// and D is added to the previous entry's length.
		/// </summary>
		public Cigar(byte[] b, bool forward)
		{
			var tmpTypes = new List<char>();
			var tmpValues = new List<int>();

			if (forward)
			{
				for (var j = 0; j < b.Length; j += 4)
				{
					var type = BitConverter.ToUInt32(b, j);
					CigarImpl(Parameters.B2C[type & 0xF], (int)((type & 0xFFFFFFF0) >> 4), ref tmpTypes, ref tmpValues);
				}
			}
			else
			{
				// Walks words from last to first, so the merged runs come out in reverse order.
				for (var j = b.Length - 4; j >= 0; j -= 4)
				{
					var type = BitConverter.ToUInt32(b, j);
					CigarImpl(Parameters.B2C[type & 0xF], (int)((type & 0xFFFFFFF0) >> 4), ref tmpTypes, ref tmpValues);
				}
			}

			Types = tmpTypes.ToArray();
			Values = tmpValues.ToArray();
		}

		/// <summary>
		/// Example: 5M 2D 3X 10N 4M gives M 10, N 10, M 4, since the D and the X join the first M
		/// run; I, S, H and P are dropped. A D adds to whatever entry is last, an N included, so at
		/// least one kept entry must come before it.
		/// </summary>
		private static void CigarImpl(char type, int value, ref List<char> types, ref List<int> values)
		{
			switch (type)
			{
				case 'M':
				case '=':
				case 'X':
					if (types.Count == 0 || types.Last() != 'M')
					{
						types.Add('M');
						values.Add(value);
					}
					else
					{
						values[values.Count - 1] += value;
					}
					break;
				case 'N':
					types.Add(type);
					values.Add(value);
					break;
				case 'D':
					values[values.Count - 1] += value;
					break;
			}
		}

		public Cigar(byte[] b, int index, int length)
		{
			// Decodes length words starting at byte offset index, rather than the whole array.
			Types = new char[length];
			Values = new int[length];
			for (int i = 0, j = index; i < length; i++, j += 4)
			{
				var type = BitConverter.ToUInt32(b, j);
				Types[i] = Parameters.B2C[type & 0xF];
				Values[i] = (int)((type & 0xFFFFFFF0) >> 4);
			}
		}

		public static byte[] GetBytes(string s)
		{
			if (s.Length == 0 || s[0] == '*') return new byte[0];

			var res = new List<byte>();

			var begin = 0;
			while (begin < s.Length)
			{
				var end = begin;
				while (char.IsDigit(s[end]))
				{
					end++;
				}
				// Packs length << 4 with the code, e.g. "10N" becomes 163, written as four bytes.
				res.AddRange(BitConverter.GetBytes((int.Parse(s.Substring(begin, end - begin)) << 4) | Parameters.C2B[s[end]]));
				begin = end + 1;
			}

			return res.ToArray();
		}

		public static string GetString(byte[] b)
		{
			var sb = new StringBuilder();
			for (var i = 0; i < b.Length; i += 4)
			{
				var typeValue = BitConverter.ToUInt32(b, i);
				// Inverse of GetBytes: word 163 appends "10N"; an empty array gives an empty
				// string.
				sb.Append(typeValue >> 4);
				sb.Append(Parameters.B2C[typeValue & 0xF]);
			}
			return sb.ToString();
		}

		/// <summary> Just consumes read sequence </summary>
		public static int GetReadLen(byte[] b)
		{
			// Example: 5S 10M 2D 3I gives 18 here and 12 from GetTemplateLen; H and P (codes 5 and
			// 6) count in neither.
			var sum = 0;

			for (var i = 0; i < b.Length; i += 4)
			{
				var typeValue = BitConverter.ToUInt32(b, i);
				switch (typeValue & 0xF)
				{
					case 0: //M
					case 1: //I
					case 4: //S
					case 7: //=
					case 8: //X
						sum += (int)(typeValue >> 4);
						break;
				}
			}

			return sum;
		}

		/// <summary> Just consumes template sequence </summary>
		public static int GetTemplateLen(byte[] b)
		{
			var sum = 0;

			for (var i = 0; i < b.Length; i += 4)
			{
				var typeValue = BitConverter.ToUInt32(b, i);
				switch (typeValue & 0xF)
				{
					case 0: //M
					case 2: //D
					case 3: //N
					case 7: //=
					case 8: //X
						sum += (int)(typeValue >> 4);
						break;
				}
			}

			return sum;
		}
	}
}
