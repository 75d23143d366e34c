using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Utils.Parsing.Ngs
{
	/// <summary>
	/// The index (.ind) of a position file: one line "name TAB offset TAB count" per chromosome.
	/// </summary>
	public class ChrInfos
	{
		public ChrInfo[] Chrs { get; }

		public ChrInfos(ChrInfo[] chrs)
		{
			Chrs = chrs;
		}

		public ChrInfos(TextReader reader)
		{
			List<ChrInfo> chrs = new List<ChrInfo>();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] w = line.Split('\t');
				chrs.Add(new ChrInfo(w[0], long.Parse(w[1], CultureInfo.InvariantCulture),
					int.Parse(w[2], CultureInfo.InvariantCulture)));
			}
			Chrs = chrs.ToArray();
		}

		public void Write(TextWriter writer)
		{
			foreach (ChrInfo c in Chrs)
			{
				writer.WriteLine(c.ChrName + "\t" + c.Offset.ToString(CultureInfo.InvariantCulture) + "\t" +
					c.Count.ToString(CultureInfo.InvariantCulture));
			}
		}
	}
}
