/*
 * Lists alternative splice event kinds; Other is first, so it is the default value zero.
 */
namespace Utils.Ngs.SiteGraph
{
	public enum AlternativeSpliceEventEnum
	{
		Other,
		FirstExon,
		FirstExonMutuallyExcluded,
		LastExon,
		LastExonMutuallyExcluded,
		SkippedExon,
		RetainedIntron,
		AltAcceptor,
		AltDonor,
		MutuallyExclusiveExons
	}
}
