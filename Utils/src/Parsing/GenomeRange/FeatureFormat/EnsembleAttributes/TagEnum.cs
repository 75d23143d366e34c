/*
 * Transcript saves these as int, so reordering members changes saved files.
 */
namespace Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes
{
	public enum TagEnum
	{
		Unknown,
		Basic,
		Ccds,
		CdsStartNf,
		CdsEndNf,
		MRnaStartNf,
		MRnaEndNf
	}
}
