/*
 * Read-only list of groups that only the library can create or reorder.
 */
namespace Calrevel.Deals.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;

    /// <summary>
    /// A collection class for <see cref="Group"/>.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class GroupCollection : ReadOnlyCollection<Group>
    {
        internal GroupCollection(IList<Group> groups)
            : base(groups)
        {
        }

        internal void Sort(Comparison<Group> comparison)
        {
            // Sorts the wrapped list in place through the Sort extension, so the list passed to
            // the constructor is reordered too.
            Items.Sort(comparison);
        }
    }
}
