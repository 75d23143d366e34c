namespace Utils.Parsing.GenomeRange.FeatureFormat
{
	/// <summary>
	/// The feature column of an annotation line: "exon", "CDS" or anything else.
	/// </summary>
	public class FeatureType
	{
		public FeatureEnum Value { get; }

		public FeatureType(string s)
		{
			Value = s == "exon" ? FeatureEnum.Exon : s == "CDS" ? FeatureEnum.Cds : FeatureEnum.Other;
		}
	}
}
