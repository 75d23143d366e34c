namespace Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes
{
	/// <summary>
	/// A tag attribute value such as "CCDS" or "cds_start_NF"; other text gives Unknown.
	/// </summary>
	public class Tag
	{
		public TagEnum Value { get; }

		public Tag(string s)
		{
			switch (s)
			{
				case "basic":
					Value = TagEnum.Basic;
					break;
				case "CCDS":
					Value = TagEnum.Ccds;
					break;
				case "cds_start_NF":
					Value = TagEnum.CdsStartNf;
					break;
				case "cds_end_NF":
					Value = TagEnum.CdsEndNf;
					break;
				case "mRNA_start_NF":
					Value = TagEnum.MRnaStartNf;
					break;
				case "mRNA_end_NF":
					Value = TagEnum.MRnaEndNf;
					break;
				default:
					Value = TagEnum.Unknown;
					break;
			}
		}
	}
}
