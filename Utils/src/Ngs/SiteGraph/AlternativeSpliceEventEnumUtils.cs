/*
 * Classifies an event from its site paths and derives per-sample junction scores for two-path
 * events. GetType looks at the types of the first path's end sites, at path lengths and, for
 * first- and last-exon cases, at GetJunction; more than two paths always gives Other. GetJunction
 * collects, for each path, site pairs where an ExonEnd is directly followed by an ExonStart. It
 * also adds self-pairs for sites that lie inside an exon interval of the other path, found by
 * SearchSiteIn. GetCount looks those pairs up in the counts table and averages their scores.
 */
using System.Collections.Generic;
using FeatureEdge = Utils.Parsing.GenomeRange.FeatureFormat.Edge;

namespace Utils.Ngs.SiteGraph
{
	public static class AlternativeSpliceEventEnumUtils
	{
		/// <summary>
		/// Sites are matched by the HashSet's default equality, which for Site as shown is
		/// reference identity; the first and last site of each path are not checked.
		/// </summary>
		static bool AreInternalSitesUnique(SitePath[] sps)
		{
			var set = new HashSet<Site>();
			foreach (var sp in sps)
			{
				for (var i = sp.Sites.Length - 2; i > 0; i--)
				{
					if (set.Contains(sp.Sites[i]))
						return false;
					else
						set.Add(sp.Sites[i]);
				}
			}
			return true;
		}

		static bool GetJunction(SitePath p0, SitePath p1, out Site[] j0, out Site[] j1)
		{
			var j0List = new List<Site>();
			var j1List = new List<Site>();
			int j;
			for (var i = 0; i < p0.Sites.Length; i++)
			{
				if (p0.Sites[i].Type == SiteType.Root || p0.Sites[i].Type == SiteType.Leaf) continue;

				if (p0.Sites[i].Type == SiteType.ExonEnd
					&& i + 1 != p0.Sites.Length
					&& p0.Sites[i + 1].Type == SiteType.ExonStart)
				{
					j0List.Add(p0.Sites[i]);
					j0List.Add(p0.Sites[i + 1]);
				}

				// A site of p0 lying strictly inside an interval of p1 that neither starts at Root
				// nor ends at Leaf is added twice, pairing the site with itself for the counts
				// lookup.
				if ((j = SearchSiteIn(p1, p0.Sites[i])) != -1 && p1.Sites[j].Type != SiteType.Root && p1.Sites[j + 1].Type != SiteType.Leaf)
				{
					j1List.Add(p0.Sites[i]);
					j1List.Add(p0.Sites[i]);
				}
			}

			// Mirror of the first loop with the paths swapped; stopping one short of the end keeps
			// i + 1 in range.
			for (var i = 0; i < p1.Sites.Length - 1; i++)
			{
				if (p1.Sites[i].Type == SiteType.Root || p1.Sites[i].Type == SiteType.Leaf) continue;

				if (p1.Sites[i].Type == SiteType.ExonEnd
					&& i + 1 != p1.Sites.Length
					&& p1.Sites[i + 1].Type == SiteType.ExonStart)
				{
					j1List.Add(p1.Sites[i]);
					j1List.Add(p1.Sites[i + 1]);
				}

				if ((j = SearchSiteIn(p0, p1.Sites[i])) != -1 && p0.Sites[j].Type != SiteType.Root && p0.Sites[j + 1].Type != SiteType.Leaf)
				{
					j0List.Add(p1.Sites[i]);
					j0List.Add(p1.Sites[i]);
				}
			}

			j0 = j0List.ToArray();
			j1 = j1List.ToArray();
			// Both paths need at least one pair for the junction test to pass.
			return j0.Length != 0 && j1.Length != 0;
		}

		public static AlternativeSpliceEventEnum GetType(SitePath[] sp)
		{
			if (sp.Length > 2) return AlternativeSpliceEventEnum.Other;

			// Only the first path's end sites are inspected; the event constructor sorts the paths
			// before this runs.
			var s0 = sp[0].Sites[0];
			var sN = sp[0].Sites[sp[0].Sites.Length - 1];

			if (s0.Type == SiteType.Root && sN.Type == SiteType.Leaf)
				return AlternativeSpliceEventEnum.Other;
			if (s0.Type == SiteType.Root)
			{
				if (!AreInternalSitesUnique(sp))
					return AlternativeSpliceEventEnum.Other;

				if (sN.Type == SiteType.ExonStart)
					return sp[0].Sites.Length > 2 ? AlternativeSpliceEventEnum.FirstExonMutuallyExcluded : AlternativeSpliceEventEnum.FirstExon;
				else
					return GetJunction(sp[0], sp[1], out Site[] _, out Site[] _) ? AlternativeSpliceEventEnum.FirstExonMutuallyExcluded : AlternativeSpliceEventEnum.FirstExon;			
			}

			if (sN.Type == SiteType.Leaf)
			{
				if (!AreInternalSitesUnique(sp))
					return AlternativeSpliceEventEnum.Other;

				if (s0.Type == SiteType.ExonEnd)
					return sp[0].Sites.Length > 2 ? AlternativeSpliceEventEnum.LastExonMutuallyExcluded : AlternativeSpliceEventEnum.LastExon;
				else
					return GetJunction(sp[0], sp[1], out Site[] _, out Site[] _) ? AlternativeSpliceEventEnum.LastExonMutuallyExcluded : AlternativeSpliceEventEnum.LastExon;
			}

			// The first path links two sites directly: ExonEnd to ExonStart with a second path of
			// four or more sites is a skipped exon, and ExonStart to ExonEnd with exactly four is
			// a retained intron.
			if (sp[0].Sites.Length == 2)
			{
				if (sp[1].Sites.Length >= 4 && s0.Type == SiteType.ExonEnd && sN.Type == SiteType.ExonStart)
					return AlternativeSpliceEventEnum.SkippedExon;
				if (sp[1].Sites.Length == 4 && s0.Type == SiteType.ExonStart && sN.Type == SiteType.ExonEnd)
					return AlternativeSpliceEventEnum.RetainedIntron;
				return AlternativeSpliceEventEnum.Other;
			}

			// With two three-site paths, starting at an ExonEnd gives an alternative acceptor and
			// ending at an ExonStart an alternative donor.
			if (sp[0].Sites.Length == 3 && sp[1].Sites.Length == 3)
			{
				if (s0.Type == SiteType.ExonEnd)
					return AlternativeSpliceEventEnum.AltAcceptor;
				if (sN.Type == SiteType.ExonStart)
					return AlternativeSpliceEventEnum.AltDonor;

				return AlternativeSpliceEventEnum.Other;
			}

			return s0.Type == SiteType.ExonEnd && sN.Type == SiteType.ExonStart && AreInternalSitesUnique(sp) ? 
				AlternativeSpliceEventEnum.MutuallyExclusiveExons : AlternativeSpliceEventEnum.Other;
		}

		/// <summary>
		/// Returns null unless the event has two paths and GetJunction finds pairs, and every pair
		/// must be a key in counts. Scores are summed per index and divided by the pair count with
		/// integer division, e.g. [4,6] and [2,3] give [3,4]. The score length comes from the first
		/// edge in j0.
		/// </summary>
		public static List<int[]> GetCount(AlternativeSpliceEvent e, Dictionary<Site, Dictionary<Site, FeatureEdge>> counts)
		{
			if (e.D == 2)
			{
				var j0 = new List<FeatureEdge>();
				var j1 = new List<FeatureEdge>();
				if (!GetJunction(e.SitePaths[0], e.SitePaths[1], out var js0, out var js1)) return null;
				for (var i = 0; i < js0.Length; i += 2)
				{
					j0.Add(counts[js0[i]][js0[i + 1]]);
				}
				for (var i = 0; i < js1.Length; i += 2)
				{
					j1.Add(counts[js1[i]][js1[i + 1]]);
				}
				var s0 = new int[j0[0].Score.Length];
				var s1 = new int[j0[0].Score.Length];
				for (var i = 0; i < j0[0].Score.Length; i++)
				{
					foreach (var x in j0)
					{
						s0[i] += x.Score[i];
					}
					foreach (var x in j1)
					{
						s1[i] += x.Score[i];
					}
				}
				for (var i = 0; i < j0[0].Score.Length; i++)
				{
					s0[i] /= j0.Count;
					s1[i] /= j1.Count;
				}

				return new List<int[]>() { s0, s1 };
			}

			return null;
		}

		/// <summary>
		/// A linear scan over exon intervals in pairs of sites. The
		/// interval bounds are exclusive, and it returns the index of the interval's first site or
		/// -1.
		/// </summary>
		public static int SearchSiteIn(SitePath path, Site site)
		{
			// Starting at 1 when the path does not begin with an ExonStart skips its leading site.
			// E.g. for sites at 100 and 200 between Root and Leaf, only the 100 to 200 interval is
			// checked, so a site at 150 returns 1 and one at 100 returns -1.
			for (var i = path.Sites[0].Type == SiteType.ExonStart ? 0 : 1;
				i + 1 < path.Sites.Length;
				i += 2)
			{
				if (path.Sites[i].Position < site.Position && site.Position < path.Sites[i + 1].Position)
					return i;
			}
			return -1;
		}
	}
}
