using System.Diagnostics;
using System.Linq;

using Calrevel.Deals.Data;

namespace Calrevel.Deals.Client
{
    /// <summary>
    /// One slot in a deal, tied to a Group; holds at most one OrderItem and the value that item
    /// takes within the deal.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class Item
    {
        Group m_Group;
        Component m_Component;
        OrderItem m_OrderItem;
        bool m_Mandatory;
        bool m_FirstItem;
                
        decimal m_OriginalValue;
        decimal m_NewValue;

        #region Constructor
        internal Item(Group group, bool mandatory, bool firstItem)
        {
            m_Group = group;
            m_Mandatory = mandatory;
            m_FirstItem = firstItem;

            m_OriginalValue = 0;
            m_NewValue = 0;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the Group Id for this item.
        /// </summary>
        public int GroupId
        {
            get { return m_Group.Id; }
        }

        /// <summary>
        /// Gets a value indicating whether the item is
        /// mandatory to complete the deal.
        /// </summary>
        public bool Mandatory
        {
            get { return m_Mandatory; }
        }

        /// <summary>
        /// Gets the OrderItem associated with this Item.
        /// Can be null if this Item has not yet been requested
        /// from the application or manually entered.
        /// </summary>
        public OrderItem OrderItem
        {
            get { return m_OrderItem; }
        }

        /// <summary>
        /// Gets the value of this Item in regard to the deal.
        /// </summary>
        public decimal Value
        {
            get { return m_NewValue; }
        }
        #endregion

        #region Internal Properties

        internal Group Group
        {
            get { return m_Group; }
        }

        internal decimal OriginalValue
        {
            get { return m_OriginalValue; }
        }

        #endregion

        #region Internal Methods

        internal bool IsMatch(int groupId)
        {
            return m_Group.Id == groupId;
        }

        /// <summary>
        /// Order matters: the first-item mark is set on the OrderItem before values are worked out.
        /// With no component the deal value falls back to the OrderItem's current DealPrice, so an
        /// item that was never discounted keeps its selling price.
        /// </summary>
        internal void AttachOrderItem(OrderItem item, Component component, int currencyScale)
        {
            m_OrderItem = item;
            if (m_FirstItem)
                m_OrderItem.MarkFirstItem();

            // Components need to be attached to OrderItem objects so they can be matched
            // for concessions and tickets.
            m_Component = component;
            // OriginalValue is always the undiscounted selling price, even when the component
            // rewrites the value.
            m_OriginalValue = m_OrderItem.SellingPrice;
            if (m_Component != null)
                m_NewValue = m_Component.GetDiscountedValue(m_OrderItem.SellingPrice, currencyScale);
            else
                m_NewValue = m_OrderItem.DealPrice;
        }

        /// <summary>
        /// Safe to call on an empty slot; values are still reset to zero so Value never holds a
        /// stale price.
        /// </summary>
        internal void DetachOrderItem()
        {
            if (m_OrderItem != null)
            {
                m_OrderItem.ClearFirstItem();
                m_OrderItem = null;
                m_Component = null;
            }

            m_OriginalValue = 0;
            m_NewValue = 0;
        }

        /// <summary>
        /// The component is pushed onto the OrderItem first, so its ReportCode is current when the
        /// binding receives the deal.
        /// </summary>
        internal void ApplyDeal(Deal deal, bool updateValue)
        {
            if (m_OrderItem != null)
            {
                m_OrderItem.Component = m_Component;
                m_OrderItem.ApplyDeal(deal, m_NewValue, updateValue);
            }
        }

        /// <summary>
        /// Mirrors ApplyDeal: the binding is revoked before the component, and with it the
        /// ReportCode, is cleared.
        /// </summary>
        internal void RevokeDeal()
        {
            if (m_OrderItem != null)
            {
                m_OrderItem.RevokeDeal();
                m_OrderItem.Component = null;
            }
        }
        #endregion

        #region Debugging Properties
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebuggerDisplay
        {
            get
            {
                if (m_OrderItem != null)
                    return string.Format("{0} ({1:C})", m_OrderItem.Description, m_NewValue);
                else
                    return "Empty Item";
            }
        }
        #endregion
    }
}
