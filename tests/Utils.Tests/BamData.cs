/*
 * Builds BAM alignment records and whole BAM files byte by byte, so reads with chosen positions,
 * flags, CIGARs and bases can be fed to the readers without external files.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Utils.Ngs.Alignment;
using Utils.Parsing.Bgzf;

namespace Utils.Tests
{
    /// <summary>
    /// BAM records and files as the specification lays them out, written with the library's BGZF
    /// writer. All bases have quality 30.
    /// </summary>
    internal static class BamData
    {
        public static byte[] Rec(string name, int refId, int pos, int flag, int mapq, string cigar, string seq,
            int matePos = -1)
        {
            byte[] n = Encoding.ASCII.GetBytes(name + "\0");
            byte[] c = Cigar.GetBytes(cigar);
            byte[] s = new byte[(seq.Length + 1) / 2];
            for (int i = 0; i < seq.Length; i++)
            {
                // A base's index in this alphabet is its 4-bit code. Even positions fill the high
                // nibble, so "ACG" packs to 0x12, 0x40.
                s[i >> 1] |= (byte) ("=ACMGRSVTWYHKDBN".IndexOf(seq[i]) << ((i & 1) == 0 ? 4 : 0));
            }
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The block size excludes itself: 32 bytes of fixed fields follow it, then the name,
            // the CIGAR, the packed bases and one quality byte per base.
            w.Write(32 + n.Length + c.Length + s.Length + seq.Length);
            w.Write(refId);
            w.Write(pos);
            // Name length, mapping quality and a bin of 0 fill the 32-bit bin/mapq/name-length
            // field, low byte first.
            w.Write((byte) n.Length);
            w.Write((byte) mapq);
            w.Write((ushort) 0);
            // Each CIGAR operation takes four bytes, and the operation count comes before the
            // flag.
            w.Write((ushort) (c.Length / 4));
            w.Write((ushort) flag);
            w.Write(seq.Length);
            // Without a mate, the mate reference is -1; with one, it is the read's own reference.
            // The template length is 0.
            w.Write(matePos < 0 ? -1 : refId);
            w.Write(matePos);
            w.Write(0);
            w.Write(n);
            w.Write(c);
            w.Write(s);
            w.Write(Enumerable.Repeat((byte) 30, seq.Length).ToArray());
            return ms.ToArray();
        }

        public static void WriteBam(string file, string[] refs, params byte[][] records)
        {
            using (BinaryWriter w = new BinaryWriter(new BgzfStream(File.Create(file), CompressionMode.Compress)))
            {
                w.Write(Encoding.ASCII.GetBytes("BAM\u0001"));
                // There is no header text. Each reference then gets its name length including the
                // NUL, the name, and a length of 100000.
                w.Write(0);
                w.Write(refs.Length);
                foreach (string r in refs)
                {
                    w.Write(r.Length + 1);
                    w.Write(Encoding.ASCII.GetBytes(r + "\0"));
                    w.Write(100000);
                }
                foreach (byte[] r in records)
                {
                    w.Write(r);
                }
            }
        }
    }
}
