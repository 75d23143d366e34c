using System.Collections;
using System.Collections.Generic;

namespace Utils.Ngs
{
	/// <summary>
	/// One enumeration shared by several threads: each item goes to exactly one of the threads that
	/// iterate it.
	/// </summary>
	public class ThreadSafeEnumerable<T> : IEnumerable<T>
	{
		private readonly IEnumerator<T> source;

		public ThreadSafeEnumerable(IEnumerable<T> source)
		{
			this.source = source.GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			while (true)
			{
				T item;
				lock (source)
				{
					if (!source.MoveNext())
					{
						yield break;
					}
					item = source.Current;
				}
				yield return item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
