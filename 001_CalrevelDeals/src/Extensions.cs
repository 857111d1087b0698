/*
 * List helpers: one runs an action on every item in order, the other sorts any IList in place with
 * a comparison delegate.
 */
namespace Calrevel.Deals
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal static class Extensions
    {
        public static void Execute<T>(this IList<T> list, Action<T> action)
        {
            foreach (T item in list)
            {
                action(item);
            }
        }

        public static void Sort<T>(this IList<T> list, Comparison<T> comparison)
        {
            // ArrayList.Adapter wraps the list without copying, so the sorted order is written
            // back into the caller's list; the sort is not stable, so equal items may swap.
            ArrayList.Adapter((IList)list).Sort(new ComparisonComparer<T>(comparison));
        }

        #region Private Class
        
        private class ComparisonComparer<T> : IComparer<T>, IComparer
        {
            private Comparison<T> m_Comparison;

            public ComparisonComparer(Comparison<T> comparison)
            {
                m_Comparison = comparison;
            }

            #region IComparer<T> Members

            int IComparer<T>.Compare(T x, T y)
            {
                return m_Comparison(x, y);
            }

            #endregion

            #region IComparer Members

            int IComparer.Compare(object x, object y)
            {
                // ArrayList calls this non-generic overload; the casts assume every element is a
                // T.
                return m_Comparison((T)x, (T)y);
            }

            #endregion
        }

        #endregion
    }
}
