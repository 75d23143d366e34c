/*
 * Represents a protein as its coding segments and serializes it. The constructors that take an id
 * or a ProteinMaker sort segments by start. ProteinMaker accumulates segments while records are
 * read and is then handed to Protein.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
    public class Protein : ISavable
    {
        /// <summary>
        /// Start and End rely on Cdss being sorted by start and on at least one segment existing;
        /// with none they throw.
        /// </summary>
        public uint Start => Cdss[0].Start;

        public uint End => Cdss[Cdss.Length - 1].End;

        /// <summary>
        /// Sums segment lengths starting from 0u, so an empty array gives 0.
        /// </summary>
        public uint Length => Cdss.Aggregate(0u, (current, cds) => current + cds.Length);

        public string Id { get; }

        public string TranscriptId { get; }

        public Cds[] Cdss { get; }

        public string Sequence { get; set;}

        public Protein(string id, string transcriptId, Cds[] cdss, string sequence = "")
        {
            Id = id;
            TranscriptId = transcriptId;
            Cdss = cdss.OrderBy(x => x.Start).ToArray();
            Sequence = sequence;
        }

        public Protein(ProteinMaker maker, string sequence = "")
        {
            Id = maker.Id;
            TranscriptId = maker.TranscriptId;
            Cdss = maker.Cdss.OrderBy(x => x.Start).ToArray();
            Sequence = sequence;
        }

        /// <summary>
        /// Reads fields in the order Write emits them and keeps the stored segment order without
        /// sorting again.
        /// </summary>
        public Protein(BinaryReader reader)
        {
            Id = reader.ReadString();
            TranscriptId = reader.ReadString();
            int size = reader.ReadInt32();
            Cdss = new Cds[size];
            for (int i = 0; i < size; i++)
            {
                Cdss[i] = new Cds(reader);
            }

            Sequence = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(TranscriptId);
            writer.Write(Cdss.Length);
            for (int i = 0; i < Cdss.Length; i++)
            {
                Cdss[i].Write(writer);
            }
            writer.Write(Sequence);
        }
    }

    /// <summary>
    /// Mutable collector whose Cdss list is filled in any order; the Protein built from it sorts
    /// the segments.
    /// </summary>
    public class ProteinMaker
    {
        public string Id { get; }

        public string TranscriptId { get; }

        public readonly List<Cds> Cdss = new List<Cds>();

        public ProteinMaker(string id, string transcriptId)
        {
            Id = id;
            TranscriptId = transcriptId;
        }
    }
}
