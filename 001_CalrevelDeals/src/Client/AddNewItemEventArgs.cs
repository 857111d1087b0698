using System.Collections.Generic;

namespace Calrevel.Deals.Client
{
    /// <summary>
    /// Arguments giving the items being added to a deal.
    /// </summary>
    public class AddNewItemEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Only the constructor sets these fields; the properties are read-only, but the
        /// collections they return can still be changed.
        /// </summary>
        private Deal                    m_Deal;
        private SaleItemCollection      m_Items;
        private VoucherInfo             m_VoucherInfo;
        private List<OrderItem>         m_OrderItems;

        /// <summary>
        /// Constructs a new AddNewItemEventArgs with the given Items.
        /// </summary>
        /// <param name="items">Items to be added to the deal.</param>
        /// <param name="voucherInfo">The voucher information related to the deal.</param>
        public AddNewItemEventArgs(IList<SaleItem> items, VoucherInfo voucherInfo)
            :this(items, null, voucherInfo)
        { 
        }

        /// <summary>
        /// Constructs a new AddNewItemEventArgs with the given Items.
        /// </summary>
        /// <param name="items">Items to be added to the deal.</param>
        /// <param name="deal">The deal to which the items are being added.</param>
        /// <param name="voucherInfo">The voucher information related to the deal.</param>
        public AddNewItemEventArgs(IList<SaleItem> items, Deal deal, VoucherInfo voucherInfo)
        {
            // The given list is wrapped in a new SaleItemCollection, so Items is never the
            // caller's own list object.
            m_Items         = new SaleItemCollection(items);
            m_VoucherInfo   = voucherInfo;
            // OrderItems always starts empty and is never null, so handlers can add to it
            // directly.
            m_OrderItems    = new List<OrderItem>();
            // Deal is null when the two-argument constructor is used.
            m_Deal          = deal;
        }

        /// <summary>
        /// The deal to which the items are being added.
        /// </summary>
        public Deal Deal { get { return m_Deal; } }

        /// <summary>
        /// The items being added to the deal.
        /// </summary>
        public SaleItemCollection Items { get { return m_Items; } }

        /// <summary>
        /// The voucher information related to the deal.
        /// </summary>
        public VoucherInfo VoucherInfo { get { return m_VoucherInfo; } }

        /// <summary>
        /// The orders being added to the deal.  
        /// </summary>
        public List<OrderItem> OrderItems { get { return m_OrderItems; } }
    }
}
