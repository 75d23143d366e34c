using System.Collections.Generic;
using System.Globalization;
using Utils.Parsing.GenomeRange.Feature;

namespace Utils.Parsing.GenomeRange.FeatureFormat
{
	/// <summary>
	/// One GTF line. Start and End are converted from 1-based closed to 0-based half-open; Frame is
	/// -1 for ".". A key repeated in the attributes (such as tag) keeps all its values.
	/// </summary>
	public class GtfRecord
	{
		public string Chr { get; }
		public FeatureType Feature { get; }
		public uint Start { get; }
		public uint End { get; }
		public Strand Strand { get; }
		public sbyte Frame { get; }
		public Dictionary<string, List<string>> Attributes { get; } = new Dictionary<string, List<string>>();

		public GtfRecord(string line)
		{
			string[] w = line.Split('\t');
			Chr = w[0];
			Feature = new FeatureType(w[2]);
			Start = uint.Parse(w[3], CultureInfo.InvariantCulture) - 1;
			End = uint.Parse(w[4], CultureInfo.InvariantCulture);
			Strand = new Strand(w[6][0]);
			Frame = w[7] == "." ? (sbyte) -1 : sbyte.Parse(w[7], CultureInfo.InvariantCulture);
			foreach (string a in w[8].Split(';'))
			{
				string t = a.Trim();
				int i = t.IndexOf(' ');
				if (i < 0)
				{
					continue;
				}
				string key = t.Substring(0, i);
				if (!Attributes.TryGetValue(key, out List<string> values))
				{
					values = new List<string>();
					Attributes.Add(key, values);
				}
				values.Add(t.Substring(i + 1).Trim().Trim('"'));
			}
		}
	}
}
