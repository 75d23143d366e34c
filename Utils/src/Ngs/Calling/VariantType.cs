/*
 * Kind of change: single nucleotide, insertion or deletion.
 */
namespace Utils.Ngs.Calling
{
	public enum VariantType
	{
		Snp,
		Ins,
		Del
	}
}
