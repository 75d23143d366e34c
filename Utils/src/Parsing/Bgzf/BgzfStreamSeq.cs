using System.IO;
using System.IO.Compression;

namespace Utils.Parsing.Bgzf
{
	/// <summary>
	/// A BGZF file read (FileAccess.Read) or written sequentially. The thread budget is accepted;
	/// the blocks are (de)compressed on the calling thread.
	/// </summary>
	public class BgzfStreamSeq : BgzfStream
	{
		public BgzfStreamSeq(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize,
			int blockBufferSize) : base(new FileStream(path, mode, access, share, bufferSize),
			access == FileAccess.Read ? CompressionMode.Decompress : CompressionMode.Compress)
		{
		}

		public BgzfStreamSeq(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize,
			int blockBufferSize, NumThreads threads) : this(path, mode, access, share, bufferSize, blockBufferSize)
		{
		}
	}
}
