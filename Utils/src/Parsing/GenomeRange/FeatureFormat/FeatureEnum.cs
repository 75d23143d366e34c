/*
 * Other, value 0, covers every feature besides exon and CDS.
 */
namespace Utils.Parsing.GenomeRange.FeatureFormat
{
	public enum FeatureEnum
	{
		Other,
		Exon,
		Cds
	}
}
