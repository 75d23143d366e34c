using System.Collections.Generic;

namespace Utils.Parsing.Ngs.Sam
{
	/// <summary>
	/// Header text and reference index-to-name map, filled by Bam's constructor.
	/// </summary>
	public class BamHeader
	{
		public string Text { get; set; }
		public Dictionary<int, string> Id2RefName { get; } = new Dictionary<int, string>();
	}
}
