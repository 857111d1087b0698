/*
 * Keeps items in ascending order in a linked list by inserting each new item at its place, so
 * enumeration yields them sorted; membership and removal use the linked list's equality checks
 * rather than the comparer.
 */
namespace Calrevel.Deals.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class SortedList<T> : ICollection<T>
    {
        private IComparer<T> m_Comparer;
        private LinkedList<T> m_Items;

        public SortedList()
            : this(null, null)
        {
        }

        public SortedList(IComparer<T> comparer)
            : this(null, comparer)
        {
        }

        public SortedList(IEnumerable<T> items)
            : this(items, null)
        {
        }

        public SortedList(IEnumerable<T> items, IComparer<T> comparer)
        {
            // Without a comparer, the type's default ordering is used.
            m_Comparer = comparer ?? Comparer<T>.Default;
            m_Items = new LinkedList<T>();

            if (items != null)
            {
                foreach (T item in items)
                {
                    // Each initial item goes through Add, so loading n items costs on the order of
                    // n squared comparisons.
                    Add(item);
                }
            }
        }

        #region ICollection<T> Members

        public void Add(T item)
        {
            for (LinkedListNode<T> node = m_Items.First; node != null; node = node.Next)
            {
                // Insert before the first item that is strictly greater, so an item equal to
                // existing ones lands after them: adding another 5 to 3, 5, 8 gives 3, 5, 5 (new),
                // 8.
                if (m_Comparer.Compare(item, node.Value) < 0)
                {
                    m_Items.AddBefore(node, item);
                    return;
                }
            }

            // Reached when the list is empty or no stored item is greater.
            m_Items.AddLast(item);
        }

        public void Clear()
        {
            m_Items.Clear();
        }

        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        public bool Contains(T item)
        {
            return m_Items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            m_Items.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(T item)
        {
            return m_Items.Remove(item);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        #endregion
    }
}
