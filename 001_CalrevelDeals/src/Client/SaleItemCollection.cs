namespace Calrevel.Deals.Client
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A collection class for <see cref="SaleItem"/>.
    /// </summary>
    public class SaleItemCollection : ReadOnlyCollection<SaleItem>
    {
        /// <summary>
        /// Wraps the caller's list without copying it, so later changes to that list show through.
        /// </summary>
        internal SaleItemCollection(IList<SaleItem> items)
            : base(items)
        {
        }
    }
}
