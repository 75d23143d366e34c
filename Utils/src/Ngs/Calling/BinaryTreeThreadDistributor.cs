using System;
using BaseLibS.Util;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// Combines the items pairwise, level by level, in parallel: combine(a, b) leaves its result
	/// under a, so the final result is under items[0]. A pair is combined only after both of its
	/// halves are done.
	/// </summary>
	public class BinaryTreeThreadDistributor<T>
	{
		private readonly T[] items;
		private readonly Action<T, T> combine;
		private readonly int nThreads;

		public BinaryTreeThreadDistributor(T[] items, Action<T, T> combine, int nThreads)
		{
			this.items = items;
			this.combine = combine;
			this.nThreads = nThreads;
		}

		public void Start()
		{
			for (int step = 1; step < items.Length; step <<= 1)
			{
				int s = step;
				new ThreadDistributor(nThreads, (items.Length - s + 2 * s - 1) / (2 * s),
					i => combine(items[2 * s * i], items[2 * s * i + s])).Start();
			}
		}
	}
}
