/*
 * Splice site with a position, a type and the set of transcripts containing it; sites order by
 * position, then by SiteType value, which is how Graph places nodes.
 */
using System;

namespace Utils.Ngs.SiteGraph
{
	public class Site : IComparable<Site>
	{
		public int Position;
		public SiteType Type;
		public BitArrayM Transcripts;
		public static char StartTypeChar = '[';
		public static char EndTypeChar = ']';

		/// <summary>
		/// GetSiteTypeChar indexes this string by the SiteType's integer value, so only values 0 to
		/// 4 have a character.
		/// </summary>
		private static string siteType2Char = "(){}*";

		public Site(int pos, SiteType type, BitArrayM transcripts)
		{
			Position = pos;
			Type = type;
			Transcripts = transcripts;
		}

		public int CompareTo(Site other)
		{
			if (other == null) return 1;

			var res = Position.CompareTo(other.Position);
			return res == 0 ? Type.CompareTo(other.Type) : res;
		}

		public static char GetSiteTypeChar(SiteType st) => siteType2Char[(int)st];
	}
}
