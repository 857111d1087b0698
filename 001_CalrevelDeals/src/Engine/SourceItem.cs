/*
 * Wraps a client order item for the deal search, adding a fixed sort position and an InUse flag;
 * the read-only properties and the hierarchy, season-pass and available-deal calls pass straight
 * through to the wrapped order item. SourceItemComparer orders wrapped items by that sort
 * position.
 */
namespace Calrevel.Deals.Engine
{
    using System;
    using System.Collections.Generic;
    using Calrevel.Deals.Client;
    using Calrevel.Deals.Data;
    using System.Diagnostics;

    using Debug = System.Diagnostics.Debug;
    using Trace = System.Diagnostics.Trace;

    internal class SourceItem
    {
        private OrderItem m_OrderItem;
        /// <summary>
        /// Fixed at construction; the only key SourceItemComparer orders by.
        /// </summary>
        private int m_SortIndex;

        public SourceItem(OrderItem orderItem, int sortIndex)
        {
            m_OrderItem = orderItem;
            m_SortIndex = sortIndex;

            InUse = false;
        }

        public string Description
        {
            get
            {
                return m_OrderItem.Description;
            }
        }

        public DateTime TimeOfSale
        {
            get
            {
                return m_OrderItem.TimeOfSale;
            }
        }

        public bool Concession
        {
            get
            {
                return m_OrderItem.Concession;
            }
        }

        public bool Ticket
        {
            get
            {
                return m_OrderItem.Ticket;
            }
        }

        public bool PackageItem
        {
            get
            {
                return m_OrderItem.PackageItem;
            }
        }

        public decimal SellingPrice
        {
            get
            {
                return m_OrderItem.SellingPrice;
            }
        }

        public decimal Cost
        {
            get
            {
                return m_OrderItem.Cost;
            }
        }

        public bool IsDiscounted
        {
            get
            {
                return m_OrderItem.IsDiscounted;
            }
        }

        public int SortIndex
        {
            get
            {
                return m_SortIndex;
            }
        }

        /// <summary>
        /// Set to true while a TargetItem slot holds this item, and back to false when that slot
        /// releases it or takes another item.
        /// </summary>
        public bool InUse { get; set; }

        // Methods

        public bool ParentOrChild(SourceItem other)
        {
            return m_OrderItem.ParentOrChild(other.m_OrderItem);
        }

        public bool SeasonPassMatch(SourceItem other)
        {
            return m_OrderItem.SeasonPassMatch(other.m_OrderItem);
        }

        public void AddToAvailableDeals(DealType dealType)
        {
            m_OrderItem.AddToAvailableDeals(dealType);
        }

        public OrderItem ToOrderItem()
        {
            // Returns the wrapped instance itself, not a copy, so changes made through it reach
            // the same order item.
            return m_OrderItem;
        }
    }

    internal class SourceItemComparer : IComparer<SourceItem>
    {
        #region IComparer<SourceItem> Members

        int IComparer<SourceItem>.Compare(SourceItem x, SourceItem y)
        {
            // Negative, zero or positive as x's index is below, equal to or above y's; indexes 3
            // and 7 give -4, so x sorts first.
            return x.SortIndex - y.SortIndex;
        }

        #endregion
    }
}
