/*
 * Describes an order line to the deal matcher: the abstract base holds its description, price,
 * discount, cost and time of sale, and ConcessionData decides whether a deal component covers it
 * by comparing the component's code with its own or its parent's codes.
 */
using System;

namespace Calrevel.Deals.Client {
    public abstract class ClientData {

        internal abstract bool ValidForDeals ();
        internal abstract bool IsMatch (Calrevel.Deals.Data.DealType dealType, Calrevel.Deals.Data.Component component);
        internal abstract bool IsMatch (Calrevel.Deals.Data.TicketType ticketType);

        /// <summary>
        /// The internal constructor limits subclasses to this assembly.
        /// </summary>
        internal ClientData () {
        }

        public string Description { get; set; }

        public decimal SellingPrice { get; set; }
        public decimal Discount { get; set; }
        public decimal Cost { get; set; }
        public DateTime TimeOfSale { get; set; }
    }

    /// <summary>
    /// Order arguments for a Concession match.
    /// </summary>
    public class ConcessionData : ClientData {

        public string Id { get; set; }
        public string ClassCode { get; set; }
        public string DiscountCode { get; set; }

        public string ParentId { get; set; }
        public string ParentClassCode { get; set; }
        public string ParentDiscountCode { get; set; }

        /// <summary>
        /// A concession is always eligible for deals.
        /// </summary>
        internal override bool ValidForDeals () {
            return true;
        }

        internal override bool IsMatch (Calrevel.Deals.Data.DealType dealType, Calrevel.Deals.Data.Component component) {

            Calrevel.Deals.Data.ConcessionComponent part = component as Calrevel.Deals.Data.ConcessionComponent;

            if (part == null) {
                return false;
            }

            string code = part.Code;

            // The component's flags choose which pair of codes is compared: item ids, class codes,
            // or otherwise discount codes. The parent's code is tried first, only when set, and
            // comparisons are ordinal, so they are case-sensitive.
            if (part.IsConcession) {
                if (!string.IsNullOrEmpty(code)) {
                    if (!string.IsNullOrEmpty(this.ParentId) && code.Equals(this.ParentId, StringComparison.Ordinal)) {
                        return true;
                    }
                    else if (code.Equals(this.Id, StringComparison.Ordinal)) {
                        return true;
                    }
                }
            }
            else if (part.IsConcessionClass) {
                // Unlike the other branches, an empty class code matches any concession; for
                // example, a class component with code "" returns true whatever this item's codes
                // are.
                if (string.IsNullOrEmpty(part.Code)) {
                    return true;
                }
                else if (!string.IsNullOrEmpty(this.ParentClassCode) && code.Equals(this.ParentClassCode, StringComparison.Ordinal)) {
                    return true;
                }
                else if (code.Equals(this.ClassCode, StringComparison.Ordinal)) {
                    return true;
                }
            }
            else {
                // Here an empty code never matches. For example, code "X" with no parent discount
                // code and DiscountCode "X" returns true.
                if (!string.IsNullOrEmpty(code)) {
                    if (!string.IsNullOrEmpty(this.ParentDiscountCode) && code.Equals(this.ParentDiscountCode, StringComparison.Ordinal)) {
                        return true;
                    }
                    else if (code.Equals(this.DiscountCode, StringComparison.Ordinal)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Concession data never matches a ticket type.
        /// </summary>
        internal override bool IsMatch (Calrevel.Deals.Data.TicketType ticketType) {
            return false;
        }
    }
}
