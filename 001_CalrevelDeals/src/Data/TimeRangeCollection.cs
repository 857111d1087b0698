/*
 * Read-only view over a list of time ranges; only the library can create it, and it wraps the
 * given list without copying it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calrevel.Deals.Data
{
    /// <summary>
    /// A collection class for <see cref="TimeRange"/>.
    /// </summary>
    [Serializable]
    public class TimeRangeCollection : ReadOnlyCollection<TimeRange>
    {
        #region Constructors

        internal TimeRangeCollection(IList<TimeRange> list)
            : base(list)
        {
        }

        #endregion
    }
}
