/*
 * Read-only view over a list of deals that only code in this assembly can create.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Calrevel.Deals.Client
{
    public class DealCollection : ReadOnlyCollection<Deal>
    {
        internal DealCollection( IList<Deal> deals ) : base( deals )
        {
        }
    }   //  class DealCollection
}   //  namespace Calrevel.Deals.Client
