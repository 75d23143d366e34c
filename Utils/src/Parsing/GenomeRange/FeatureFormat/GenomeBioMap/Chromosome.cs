/*
 * Holds one chromosome's genes in transcript-start order and groups overlapping genes into
 * clusters. The builder path sorts the maker's parallel lists. The loading path reads only the
 * name and gene ids, then rebuilds starts and ends from the gene dictionary. Both paths then
 * compute the clusters, so clusters are never saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// The genes of one chromosome sorted by transcript start, grouped into clusters of genes whose
	/// transcript spans overlap.
	/// </summary>
	public class Chromosome : ISavable
	{
		public string Name { get; }
		public string[] GeneIds { get; }
		public uint[] GeneTranscriptStarts { get; }
		public uint[] GeneTranscriptEnds { get; }
		public Cluster[] TranscriptsClusters { get; }

		public Chromosome(ChromosomeMaker maker)
		{
			Name = maker.Name;
			// Indices are sorted once and applied to all three lists so they stay aligned; OrderBy
			// is stable, so equal starts keep maker order.
			int[] order = Enumerable.Range(0, maker.GeneIds.Count).OrderBy(i => maker.GeneTranscriptStarts[i]).ToArray();
			GeneIds = order.Select(i => maker.GeneIds[i]).ToArray();
			GeneTranscriptStarts = order.Select(i => maker.GeneTranscriptStarts[i]).ToArray();
			GeneTranscriptEnds = order.Select(i => maker.GeneTranscriptEnds[i]).ToArray();
			TranscriptsClusters = MakeClusters();
		}

		public Chromosome(BinaryReader reader, Dictionary<string, Gene> genes)
		{
			Name = reader.ReadString();
			GeneIds = new string[reader.ReadInt32()];
			for (int i = 0; i < GeneIds.Length; i++)
			{
				GeneIds[i] = reader.ReadString();
			}
			// The genes dictionary must hold every saved id, or this throws.
			GeneTranscriptStarts = GeneIds.Select(g => genes[g].TranscriptStart).ToArray();
			GeneTranscriptEnds = GeneIds.Select(g => genes[g].TranscriptEnd).ToArray();
			TranscriptsClusters = MakeClusters();
		}

		/// <summary>
		/// Example: starts [0,5,12], ends [10,8,20]. i=2: max stays 0 because 8&lt;10, and
		/// 12&gt;=10 closes Cluster(0,2,0). The end closes Cluster(2,3,2). With no genes, this
		/// returns an empty array.
		/// </summary>
		private Cluster[] MakeClusters()
		{
			List<Cluster> clusters = new List<Cluster>();
			int from = 0;
			for (int i = 1; i <= GeneIds.Length; i++)
			{
				int max = from;
				for (int j = from + 1; j < i; j++)
				{
					if (GeneTranscriptEnds[j] > GeneTranscriptEnds[max])
					{
						max = j;
					}
				}
				// Ends are exclusive, so a start equal to the running maximum end begins a new
				// cluster.
				if (i == GeneIds.Length || GeneTranscriptStarts[i] >= GeneTranscriptEnds[max])
				{
					clusters.Add(new Cluster(from, i, max));
					from = i;
				}
			}
			return clusters.ToArray();
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(Name);
			writer.Write(GeneIds.Length);
			foreach (string g in GeneIds)
			{
				writer.Write(g);
			}
		}
	}
}
