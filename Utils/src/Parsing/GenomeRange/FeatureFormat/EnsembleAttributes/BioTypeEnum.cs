/*
 * Saved as int, Unknown being 0; reordering members changes saved files.
 */
namespace Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes
{
	public enum BioTypeEnum
	{
		Unknown,
		ProteinCoding,
		LincRna,
		ProcessedTranscript,
		RetainedIntron,
		NonsenseMediatedDecay,
		Pseudogene
	}
}
