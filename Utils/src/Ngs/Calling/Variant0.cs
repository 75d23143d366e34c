namespace Utils.Ngs.Calling
{
	/// <summary>
	/// The transcript a variant hits, and the protein change if any.
	/// </summary>
	public class Variant0
	{
		public string GeneId { get; }
		public string TranscriptId { get; }
		public Variant6 Protein { get; }

		public Variant0(string geneId, string transcriptId, Variant6 protein)
		{
			GeneId = geneId;
			TranscriptId = transcriptId;
			Protein = protein;
		}

		public override string ToString() => GeneId + "/" + TranscriptId + (Protein == null ? "" : "/" + Protein);
	}
}
