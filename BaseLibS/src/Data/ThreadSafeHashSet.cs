/*
 * A HashSet is wrapped so that each member takes a lock on the inner set, and single calls never
 * interleave. A sequence such as Contains followed by Add is not atomic. Enumeration copies the
 * items under the lock, so iteration is unaffected by later changes but may be stale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Data
{
    /// <summary>
    /// A hash set whose members are guarded by a lock. Enumeration walks a snapshot.
    /// </summary>
    [Serializable]
    public class ThreadSafeHashSet<T> : IEnumerable<T>
    {
        private readonly HashSet<T> set;

        public ThreadSafeHashSet() : this(new T[0]) { }

        public ThreadSafeHashSet(IEnumerable<T> items)
        {
            set = new HashSet<T>(items);
        }

        public int Count
        {
            get { lock (set) return set.Count; }
        }

        public bool Add(T item)
        {
            lock (set) return set.Add(item);
        }

        public bool Remove(T item)
        {
            lock (set) return set.Remove(item);
        }

        public bool Contains(T item)
        {
            lock (set) return set.Contains(item);
        }

        public void Clear()
        {
            lock (set) set.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The snapshot list is made inside the lock; the returned enumerator then walks it
            // without holding the lock.
            lock (set) return set.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
