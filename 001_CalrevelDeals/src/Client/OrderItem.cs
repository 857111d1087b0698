/*
 * Wraps one sale line's client data and its binding so the deal engine can read prices and ticket
 * or concession details and push deal results back. Equality and ordering come from the binding,
 * not from the source data. DealPrice starts at the source's selling price. ApplyDeal replaces it
 * with the price the deal computed, and RevokeDeal returns it to the selling price. Setting
 * Component also refreshes ReportCode, and MarkFirstItem and ClearFirstItem track whether the line
 * is the first item of a deal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;

using Calrevel.Deals.Data;
using Component = Calrevel.Deals.Data.Component;

namespace Calrevel.Deals.Client
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class OrderItem : IEquatable<OrderItem>, IComparable<OrderItem>
    {
        /// <summary>
        /// Client data that supplies description, prices, time of sale and discount; its runtime
        /// type decides whether the line counts as a ticket or a concession.
        /// </summary>
        ClientData m_Source;
        /// <summary>
        /// Binding back to the client line; it decides equality, ordering and parent or child
        /// links, and it receives applied and revoked deals.
        /// </summary>
        IClientBinding m_Binding;
        decimal m_DealPrice;
        Component m_Component;
        string m_ReportCode;
        bool m_FirstItem;
        
        public OrderItem(ClientData source, IClientBinding binding)
        {
            m_Source = source;
            m_Binding = binding;

            // Before any deal is applied the deal price equals the selling price, so an item with
            // no deal reports its normal price.
            m_DealPrice = source.SellingPrice;
        }

        public IClientBinding Binding
        {
            get { return m_Binding; }
        }

        public Component Component
        {
            get { return m_Component; }
            internal set 
            {
                // Only a real change of component resets the report code, so a ReportCode set
                // directly survives reassigning the same component; assigning null clears it.
                if (m_Component != value)
                {
                    m_Component = value;
                    m_ReportCode = (m_Component == null) ? null : m_Component.ReportCode;
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal ClientData Source
        {
            get { return m_Source; }
        }

        internal bool Concession
        {
            get { return m_Source is ConcessionData; }
        }

        internal bool Ticket
        {
            get { return m_Source is TicketData; }
        }

        /// <summary>
        /// LocalDescription of the item.
        /// </summary>
        public string Description
        {
            get { return m_Source.Description; }
        }

        public DateTime TimeOfSale
        {
            get { return m_Source.TimeOfSale; }
        }

        /// <summary>
        /// Gets the SellingPrice of the item.
        /// </summary>
        public decimal SellingPrice
        {
            get { return m_Source.SellingPrice; }
        }

        /// <summary>
        /// Cost of the item.
        /// </summary>
        public decimal Cost
        {
            get { return m_Source.Cost; }
        }

        public decimal DealPrice
        {
            get { return m_DealPrice; }
        }

        public bool PackageItem
        {
            get { return m_Binding.PackageItem; }
        }

        internal bool ValidForDeals
        {
            get { return m_Binding.ValidForDeals; }
        }

        /// <summary>
        /// The report code of the item's component, filled by the Component setter.
        /// </summary>
        public string ReportCode
        {
            get { return m_ReportCode; }
            set { m_ReportCode = value; }
        }

        public bool FirstItem
        {
            get { return m_FirstItem; }
        }

        #region Comparison Methods
        /// <summary>
        /// Two order items are equal when their bindings are equal, so wrappers created separately
        /// for the same binding compare equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            OrderItem item = obj as OrderItem;
            if (item == null)
                return false;
            else
                return m_Binding.Equals(item.m_Binding);
        }

        /// <summary>
        /// Explicit implementation, reached only through an IEquatable&lt;OrderItem&gt; reference,
        /// as RemoveItemFromDeal does.
        /// </summary>
        bool IEquatable<OrderItem>.Equals(OrderItem other)
        {
            return m_Binding.Equals(other.m_Binding);
        }

        /// <summary>
        /// Ordering is delegated entirely to the binding's CompareTo.
        /// </summary>
        int IComparable<OrderItem>.CompareTo(OrderItem other)
        {
            return m_Binding.CompareTo(other.m_Binding);
        }
        #endregion

        #region Internal Methods

        internal bool IsMatch(DealType dealType, Component component)
        {
            return m_Source.IsMatch(dealType, component);
        }

        internal bool IsMatch(TicketType ticketType)
        {
            TicketData ticketData = m_Source as TicketData;

            if (ticketData == null)
                return false;

            return ticketData.IsMatch(ticketType);
        }

        internal bool ParentOrChild(OrderItem other)
        {
            return m_Binding.ParentOrChild(other.m_Binding);
        }
        
        internal bool SeasonPassMatch(OrderItem other)
        {
            // Both items must hold TicketData; the casts throw for any other source type.
            TicketData orderItemA = (TicketData)m_Source;
            TicketData orderItemB = (TicketData)other.m_Source;

            // A season-pass match needs the same ticket type code but a different film: type A on
            // films X and Y matches, while two type A tickets for film X do not.
            if (string.CompareOrdinal(orderItemA.TicketTypeCode, orderItemB.TicketTypeCode) != 0)
                return false;

            if (string.CompareOrdinal(orderItemA.FilmCode, orderItemB.FilmCode) == 0)
                return false;

            return true;
        }

        internal void ClearAvailableDeals()
        {
            m_Binding.ClearAvailableDeals();
        }

        internal void AddToAvailableDeals(DealType dealType)
        {
            m_Binding.AddToAvailableDeals(dealType);
        }

        internal void RemoveFromAvailableDeals(IEnumerable<string> dealTypeCodes)
        {
            // Only bindings that also implement IClientBinding2 support removal; other bindings
            // ignore the call.
            IClientBinding2 binding = m_Binding as IClientBinding2;
            if (binding != null)
                binding.RemoveFromAvailableDeals(dealTypeCodes);
        }

        internal void ApplyDeal(Deal deal, decimal price, bool updateValue)
        {
            // The price is stored before the binding is told, so a binding that reads DealPrice
            // from the item it is passed sees the new price.
            m_DealPrice = price;
            m_Binding.ApplyDeal(deal, this, price, updateValue);
        }

        internal void RevokeDeal()
        {
            m_Binding.RevokeDeal();
            // Restores the pre-deal price only after the binding has revoked the deal.
            m_DealPrice = m_Source.SellingPrice;
        }

        internal void UpdateItem()
        {
            // Same optional IClientBinding2 pattern: other bindings are not updated.
            IClientBinding2 binding = m_Binding as IClientBinding2;
            if (binding != null)
                binding.UpdateData(m_Source);
        }

        internal void MarkFirstItem()
        {
            m_FirstItem = true;
        }

        internal void ClearFirstItem()
        {
            m_FirstItem = false;
        }

        internal bool IsDiscounted
        {
            // True only when the source carries a positive discount; a zero or negative discount
            // counts as not discounted.
            get { return m_Source.Discount > 0; }
        }
        #endregion

        #region Debugging Properties
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebuggerDisplay
        {
            get { return string.Format("{0} ({1:C})", m_Source.Description, m_DealPrice); }
        }
        #endregion
    }

    /// <summary>
    /// Read-only view over a list of order items that only this assembly can create.
    /// </summary>
    public class OrderItemCollection : ReadOnlyCollection<OrderItem>
    {
        internal OrderItemCollection(IList<OrderItem> items) : base(items)
        {
        }
    }
}
