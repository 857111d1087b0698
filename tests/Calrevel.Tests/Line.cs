/*
 * A test double for the deals engine's client binding that records what the engine pushes to one
 * point-of-sale line: the codes of available deals, the applied deal and its price, and each data
 * update. Concession and Ticket each wrap new item data and a fresh Line in an OrderItem, and Of
 * casts an item's binding back so a test can read that record. A shared counter numbers every Line
 * at construction, and CompareTo orders lines by that number.
 */
using System;
using System.Collections.Generic;
using Calrevel.Deals.Client;
using Calrevel.Deals.Data;

namespace Calrevel.Tests
{
    /// <summary>
    /// A point-of-sale line as the caller's binding: it keeps what the engine tells it.
    /// </summary>
    internal class Line : IClientBinding2
    {
        /// <summary>
        /// Shared by every Line and never reset, so numbers show only the relative order in which
        /// lines were created.
        /// </summary>
        static int s_Next;

        public readonly int Number = ++s_Next;
        public Deal Deal;
        public decimal? Price;
        public readonly List<string> Available = new List<string>();
        public readonly List<ClientData> Updates = new List<ClientData>();

        public static OrderItem Concession(string id, decimal price, string classCode = "FOOD")
        {
            return new OrderItem(new ConcessionData { Id = id, ClassCode = classCode, Description = id, SellingPrice = price }, new Line());
        }

        public static OrderItem Ticket(string film, decimal price, string ticketType = "ADULT")
        {
            return new OrderItem(new TicketData { FilmCode = film, PricingCode = "STD", TicketTypeCode = ticketType, Description = film, SellingPrice = price }, new Line());
        }

        public static Line Of(OrderItem item)
        {
            // A binding that is not a Line makes this cast throw InvalidCastException.
            return (Line)item.Binding;
        }

        public bool PackageItem { get { return false; } }
        public bool ValidForDeals { get { return true; } }

        public bool ParentOrChild(IClientBinding other)
        {
            return false;
        }

        public void ClearAvailableDeals()
        {
            Available.Clear();
        }

        public void AddToAvailableDeals(DealType dealType)
        {
            Available.Add(dealType.Code);
        }

        public void RemoveFromAvailableDeals(IEnumerable<string> dealTypeCodes)
        {
            // Drops every copy of each given code, including codes added more than once.
            Available.RemoveAll(code => new List<string>(dealTypeCodes).Contains(code));
        }

        public void ApplyDeal(Deal deal, OrderItem orderItem, decimal price, bool updateValue)
        {
            // Overwrites any earlier deal and price, so only the latest application is kept.
            Deal = deal;
            Price = price;
        }

        public void RevokeDeal()
        {
            // Clearing both makes a null Price mean that no deal is applied.
            Deal = null;
            Price = null;
        }

        public void UpdateData(ClientData data)
        {
            // Keeps every update in arrival order, duplicates included.
            Updates.Add(data);
        }

        public bool Equals(IClientBinding other)
        {
            // Identity comparison, so two lines holding the same data stay distinct.
            return ReferenceEquals(this, other);
        }

        public int CompareTo(IClientBinding other)
        {
            // Ordering follows creation order, and a binding of another type makes the cast throw.
            return Number.CompareTo(((Line)other).Number);
        }
    }
}
