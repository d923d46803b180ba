/*
 * Keeps distinct items in insertion order on a plain list. Add and Remove scan the list linearly
 * before changing it, so every operation takes time in proportion to Count. Enumeration and
 * ToArray follow the list's order.
 */
using System.Collections;
using System.Collections.Generic;

namespace W999Lib.Collections
{
    public class ListSet<T> : IEnumerable<T>
    {
        private readonly List<T> list = new List<T>();

        /// <summary>
        /// Uses the list's default equality. When an equal item is already present, it returns
        /// false and leaves the list unchanged.
        /// </summary>
        public bool Add(T item)
        {
            if (list.Contains(item))
                return false;
            else
            {
                list.Add(item);
                return true;
            }
        }

        public bool Remove(T item)
        {
            if (!list.Contains(item))
                return false;
            else
            {
                list.Remove(item);
                return true;
            }
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public T[] ToArray()
        {
            return list.ToArray();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public int Count { get { return list.Count; } }
    }
}
