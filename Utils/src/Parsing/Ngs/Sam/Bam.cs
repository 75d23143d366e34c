using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Utils.Parsing.Ngs.Sam
{
	/// <summary>
	/// A BAM file read from its (BGZF) stream: the header on opening, then the records in file
	/// order. Unmapped, secondary and supplementary records are left out unless includeUnmapped is
	/// set (then only secondary and supplementary ones are).
	/// </summary>
	public class Bam : IDisposable
	{
		public BamHeader Head { get; }
		public Stream Stream { get; }

		public Bam(Stream bgzf)
		{
			Stream = bgzf;
			BinaryReader br = new BinaryReader(bgzf);
			if (Encoding.ASCII.GetString(br.ReadBytes(4)) != "BAM\u0001")
			{
				throw new InvalidDataException("Not a BAM file.");
			}
			Head = new BamHeader {Text = Encoding.ASCII.GetString(br.ReadBytes(br.ReadInt32()))};
			int nRef = br.ReadInt32();
			for (int i = 0; i < nRef; i++)
			{
				string name = Encoding.ASCII.GetString(br.ReadBytes(br.ReadInt32()));
				br.ReadInt32();
				Head.Id2RefName.Add(i, name.TrimEnd('\0'));
			}
		}

		public IEnumerable<T> GetAlignmentSe<T>(Func<byte[], T> create, bool includeUnmapped)
		{
			foreach (byte[] b in RecordUtils.GetBlock(Stream))
			{
				if (Accept(b, includeUnmapped))
				{
					yield return create(b);
				}
			}
		}

		/// <summary>
		/// Mates mapped to the same reference are paired by read name; a pair comes out at the
		/// place of its left mate once the right one has been read, so the order of the left mates
		/// is kept. A mate whose partner does not come before the reference ends stays single.
		/// </summary>
		public IEnumerable<Alignment<T>> GetAlignment<T>(Func<byte[], T> create, bool includeUnmapped) where T : class
		{
			Queue<Alignment<T>> queue = new Queue<Alignment<T>>();
			Dictionary<string, Alignment<T>> open = new Dictionary<string, Alignment<T>>();
			HashSet<Alignment<T>> waiting = new HashSet<Alignment<T>>();
			int refId = int.MinValue;
			foreach (byte[] b in RecordUtils.GetBlock(Stream))
			{
				if (!Accept(b, includeUnmapped))
				{
					continue;
				}
				int id = BitConverter.ToInt32(b, 4);
				if (id != refId)
				{
					open.Clear();
					waiting.Clear();
					while (queue.Count > 0)
					{
						yield return queue.Dequeue();
					}
					refId = id;
				}
				int flag = BitConverter.ToUInt16(b, 18);
				bool paired = (flag & 0x1) != 0 && (flag & 0x8) == 0 && id >= 0 && BitConverter.ToInt32(b, 24) == id;
				string name = paired ? Encoding.ASCII.GetString(b, 36, b[12]) : null;
				if (paired && open.TryGetValue(name, out Alignment<T> a))
				{
					a.SeqR = create(b);
					open.Remove(name);
					waiting.Remove(a);
				}
				else
				{
					a = new Alignment<T>(create(b));
					queue.Enqueue(a);
					if (paired)
					{
						open.Add(name, a);
						waiting.Add(a);
					}
				}
				while (queue.Count > 0 && !waiting.Contains(queue.Peek()))
				{
					yield return queue.Dequeue();
				}
			}
			while (queue.Count > 0)
			{
				yield return queue.Dequeue();
			}
		}

		private static bool Accept(byte[] b, bool includeUnmapped)
		{
			int flag = BitConverter.ToUInt16(b, 18);
			if ((flag & 0x900) != 0)
			{
				return false;
			}
			return includeUnmapped || (flag & 0x4) == 0 && BitConverter.ToInt32(b, 4) >= 0;
		}

		public void Dispose()
		{
			Stream.Dispose();
		}
	}
}
