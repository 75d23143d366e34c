namespace Utils.Ngs.Calling
{
	/// <summary>
	/// The transcript a variant hits, and the protein change if any.
	/// </summary>
	public class TranscriptHit
	{
		public string GeneId { get; }
		public string TranscriptId { get; }
		public ProteinChange Protein { get; }

		public TranscriptHit(string geneId, string transcriptId, ProteinChange protein)
		{
			GeneId = geneId;
			TranscriptId = transcriptId;
			Protein = protein;
		}

		public override string ToString() => GeneId + "/" + TranscriptId + (Protein == null ? "" : "/" + Protein);
	}
}
