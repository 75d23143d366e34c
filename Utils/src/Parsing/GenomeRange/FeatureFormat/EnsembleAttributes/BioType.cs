/*
 * Turns a biotype attribute string into a BioTypeEnum, falling back to Unknown for any string not
 * listed.
 */
namespace Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes
{
	/// <summary>
	/// A biotype attribute value such as "protein_coding"; other text gives Unknown.
	/// </summary>
	public class BioType
	{
		public BioTypeEnum Value { get; }

		public BioType(string s)
		{
			// Matching is exact and case-sensitive, so "Protein_Coding" or a null string gives
			// Unknown.
			switch (s)
			{
				case "protein_coding":
					Value = BioTypeEnum.ProteinCoding;
					break;
				case "lincRNA":
					Value = BioTypeEnum.LincRna;
					break;
				case "processed_transcript":
					Value = BioTypeEnum.ProcessedTranscript;
					break;
				case "retained_intron":
					Value = BioTypeEnum.RetainedIntron;
					break;
				case "nonsense_mediated_decay":
					Value = BioTypeEnum.NonsenseMediatedDecay;
					break;
				case "pseudogene":
					Value = BioTypeEnum.Pseudogene;
					break;
				default:
					Value = BioTypeEnum.Unknown;
					break;
			}
		}
	}
}
