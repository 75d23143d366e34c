using System.Collections.Generic;
using System.IO;

namespace Utils.Parsing.GenomeRange.FeatureFormat
{
	/// <summary>
	/// Reads a GTF annotation: nine tab-separated columns a line; lines starting with # are
	/// comments.
	/// </summary>
	public class Gtf
	{
		public IEnumerable<GtfRecord> GetIEnumerable(Stream stream)
		{
			StreamReader reader = new StreamReader(stream);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.Length != 0 && line[0] != '#')
				{
					yield return new GtfRecord(line);
				}
			}
		}
	}
}
