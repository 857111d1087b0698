/*
 * Pairs a source item with the deal component it may fill and the index of the bucket it was
 * placed in, and carries settable markers; AddToAvailableDeals forwards to the source item.
 */
namespace Calrevel.Deals.Engine
{
    internal class BucketItem
    {
        private SourceItem m_SourceItem;
        private Data.Component m_Component;
        private int m_BucketIndex;

        public BucketItem( SourceItem item, Data.Component component, int bucketIndex )
        {
            m_SourceItem = item;
            m_Component = component;
            m_BucketIndex = bucketIndex;
            // New entries start with no required index and are not shared; TicketUpgrade also
            // starts false by default.
            RequiredIndex = null;
            SharedItem = false;
        }

        public SourceItem SourceItem
        {
            get { return m_SourceItem; }
        }

        public Data.Component Component
        {
            get { return m_Component; }
        }

        public int BucketIndex
        {
            get { return m_BucketIndex; }
        }

        public int? RequiredIndex
        {
            get;
            set;
        }

        public bool SharedItem
        {
            get;
            set;
        }

        internal bool TicketUpgrade
        {
            get;
            set;
        }

        /// <summary>
        /// Records the deal type on the underlying source item, not on this entry.
        /// </summary>
        public void AddToAvailableDeals( Data.DealType dealType )
        {
            m_SourceItem.AddToAvailableDeals( dealType );
        }
    }   //  class BucketItem
}   //  namespace Calrevel.Deals.Engine
