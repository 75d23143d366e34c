/*
 * Represents one event as a set of alternative site paths, sorted on construction, and labels it
 * with a textual code and a type from AlternativeSpliceEventEnumUtils. GetCode numbers the
 * internal sites of all paths (each path minus its first and last site) in sorted order. It writes
 * each path as numbered sites with type characters, joined by commas. Events compare by path
 * count, then path by path, then by code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utils.Ngs.SiteGraph
{
	public class AlternativeSpliceEvent : IComparable<AlternativeSpliceEvent>
	{
		public SitePath[] SitePaths;

		public int D => SitePaths.Length;
		public string Code { get; }
		public AlternativeSpliceEventEnum Type { get; }

		public AlternativeSpliceEvent(SitePath[] sitePaths)
		{
			SitePaths = sitePaths;
			// Sorting first makes Code and Type independent of input order; sitePaths and
			// SitePaths are the same array, so GetCode sees the sorted paths.
			Array.Sort(SitePaths);
			Code = GetCode(sitePaths);
			Type = AlternativeSpliceEventEnumUtils.GetType(SitePaths);
		}

		static string GetCode(SitePath[] sitePaths)
		{
			var internalSites = new SortedSet<Site>();
			foreach (var s in sitePaths)
			{
				for (var i = 1; i < s.Sites.Length - 1; i++)
				{
					internalSites.Add(s.Sites[i]);
				}
			}

			var site2Num = new Dictionary<Site, int>();
			var n = 1;
			foreach (var s in internalSites)
			{
				site2Num.Add(s, n++);
			}

			var ss = new string[sitePaths.Length];
			var sb = new StringBuilder();
			for (var j = 0; j < sitePaths.Length; j++)
			{
				var si = sitePaths[j].Sites;
				var i = 1;
				for (; i < si.Length - 1; i++)
				{
					var num = site2Num[si[i]];

					// Example: Root, A, B, Leaf with A numbered 1 and B numbered 2 gives "1" +
					// StartTypeChar + "2" + EndTypeChar. With a single internal site between Root
					// and Leaf, only the start marker is used, since the Root test comes first.
					if (i == 1 && si[i - 1].Type == SiteType.Root)
					{
						sb.Append(num.ToString() + Site.StartTypeChar);
					}
					else if (i == si.Length - 2 && si[si.Length - 1].Type == SiteType.Leaf)
					{
						sb.Append(num.ToString() + Site.EndTypeChar);
					}
					else
					{
						sb.Append(num.ToString() + Site.GetSiteTypeChar(si[i].Type));
					}
				}

				// i still at 1 means the path had no internal sites, so it is written as "0" and
				// sb, still empty, needs no clearing.
				if (i == 1) ss[j] = "0";
				else
				{
					ss[j] = sb.ToString();
					sb.Clear();
				}
			}

			return string.Join(",", ss);
		}

		public int CompareTo(AlternativeSpliceEvent other)
		{
			var res = SitePaths.Length.CompareTo(other.SitePaths.Length);
			if (res != 0) return res;
			for (var i = 0; i < SitePaths.Length; i++)
			{
				res = SitePaths[i].CompareTo(other.SitePaths[i]);
				if (res != 0) return res;
			}

			return string.Compare(Code, other.Code, StringComparison.Ordinal);
		}
	}
}
