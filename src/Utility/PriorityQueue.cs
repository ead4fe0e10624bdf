/*
 * Collection that stores each value with a key in two parallel lists, kept index-aligned by every
 * add and remove.
 */
using System.Collections;
using System.Collections.Generic;

namespace Regret.Utility
{
    public class PriorityQueue<T, U> : ICollection<T> where U : System.IComparable
    {
        private List<T> values = new List<T>();
        private List<U> keys = new List<U>();

        public int Count
        {
            get
            {
                return values.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Adding without a key stores default(U), for example 0 for int or null for a reference
        /// type.
        /// </summary>
        public void Add(T item)
        {
            Add(item, default(U));
        }
        public void Add(T item, U key)
        {
            values.Add(item);
            keys.Add(key);
        }

        private void TrippleDown(int index)
        {
        }
        
        public void Clear()
        {
            values.Clear();
            keys.Clear();
        }

        public bool Contains(T item)
        {
            return values.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes only the first equal value, along with the key at the same index. Returns false
        /// when the value is absent.
        /// </summary>
        public bool Remove(T item)
        {
            int i = values.IndexOf(item);

            if (i < 0) return false;
            values.RemoveAt(i);
            keys.RemoveAt(i);
            return true;
        }

        /// <summary>
        /// Enumeration and CopyTo follow the insertion order of the values; keys are not exposed.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }
}
