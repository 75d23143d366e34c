/*
 * Where a variant lies relative to a transcript and its coding effect.
 */
namespace Utils.Ngs.Calling
{
	public enum VariantClass
	{
		None,
		Intergenic,
		RNA,
		Intron,
		Flank5,
		Flank3,
		UTR5,
		UTR3,
		TranslationStartSite,
		TranslationStopSite,
		Synonymous,
		NonSynonymous,
		NonSense
	}
}
