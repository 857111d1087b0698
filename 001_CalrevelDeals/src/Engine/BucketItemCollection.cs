/*
 * Mutable list of bucket items that can be sorted in place.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Calrevel.Deals.Engine
{
    internal class BucketItemCollection : Collection<BucketItem>
    {
        public BucketItemCollection() : base( new List<BucketItem>() )
        {
        }

        /// <summary>
        /// The cast holds because the constructor always supplies a List.
        /// </summary>
        public void Sort( System.Comparison<BucketItem> comparison )
        {
            ((List<BucketItem>) Items).Sort( comparison );
        }
    }   //  class BucketItemCollection
}   //  namespace Calrevel.Deals.Engine
