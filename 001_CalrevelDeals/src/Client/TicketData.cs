/*
 * Ticket line data with film, format, event, pricing and ticket type codes, which the deal engine
 * uses to test whether a ticket can join a deal. ValidForDeals requires film, pricing and ticket
 * type codes. The component match compares film and format, using the upgrade variants when both
 * deal and ticket are upgrades. It then compares the event code for season passes, or pricing and
 * ticket type otherwise. The ticket-type match checks the original codes of an upgraded ticket
 * against the base codes and its current codes against the upgrade codes.
 */
using System;

using Data = Calrevel.Deals.Data;

namespace Calrevel.Deals.Client
{
    public class TicketData : ClientData
    {
        public string EventCode { get; set;}

        public string FilmCode { get; set;}

        public string FormatCode { get; set;}

        public string PricingCode { get; set;}

        public string TicketTypeCode { get; set;}

        // Can be used to determine if the ticket has already been upgraded.
        public string OriginalPricingCode { get; set;}

        // Can be used to determine if the ticket has already been upgraded.
        public string OriginalTicketTypeCode { get; set; }

        public bool TicketUpgrade { get; set;}

        /// <summary>
        /// A null or empty film, pricing or ticket type code excludes the ticket; event and format
        /// codes are optional.
        /// </summary>
        internal override bool ValidForDeals()
        {
            if (string.IsNullOrEmpty(FilmCode))
                return false;

            if (string.IsNullOrEmpty(PricingCode))
                return false;

            if (string.IsNullOrEmpty(TicketTypeCode))
                return false;
            
            return true;
        }

        internal override bool IsMatch(Data.DealType dealType, Data.Component component)
        {
            Data.TicketComponent ticketComponent = component as Data.TicketComponent;
            if (ticketComponent == null)
                return false;

            // The component's upgrade codes are used only when the deal type is an upgrade deal
            // and this ticket has been upgraded; otherwise the plain film and format codes apply.
            bool upgradeComparison = (dealType.TicketUpgrade && TicketUpgrade);
            string filmCode = upgradeComparison ? ticketComponent.UpgradeFilmCode : ticketComponent.FilmCode;

            // An empty component code acts as a wildcard and accepts any ticket value.
            if (!string.IsNullOrEmpty(filmCode))
            {
                if (string.CompareOrdinal(FilmCode, filmCode) != 0)
                    return false;
            }

            string formatCode = upgradeComparison ? ticketComponent.UpgradeFormatCode : ticketComponent.FormatCode;

            if (!string.IsNullOrEmpty(formatCode))
            {
                if (string.CompareOrdinal(FormatCode, formatCode) != 0)
                    return false;
            }

            // Season passes match on event code, with null treated as empty on both sides; pricing
            // and ticket type are not checked for them.
            if (dealType.SeasonPass)
            {
                string otherEventCode = EventCode ?? string.Empty;
                if (otherEventCode.Equals(dealType.EventCode ?? string.Empty) == false)
                    return false;
            }
            // Upgrade type components compare the original ticket on the 
            // Source
            else if (!dealType.TicketUpgrade)
            {
                if (!string.IsNullOrEmpty(ticketComponent.PricingCode))
                {
                    if (string.CompareOrdinal(PricingCode, ticketComponent.PricingCode) != 0)
                        return false;
                }
                if (!string.IsNullOrEmpty(ticketComponent.TicketTypeCode))
                {
                    if (string.CompareOrdinal(TicketTypeCode, ticketComponent.TicketTypeCode) != 0)
                        return false;
                }
            }

            return true;
        }

        internal override bool IsMatch(Data.TicketType ticketType)
        {
            string compareA = PricingCode;
            string compareB = TicketTypeCode;

            // For an upgraded ticket the current codes must equal the upgrade codes, and the
            // original codes are checked against the base codes; a ticket upgraded from pricing P1
            // to P2 matches a type with PricingCode P1 and UpgradePricingCode P2.
            if (TicketUpgrade)  // Ticket has been upgraded, so compare original ticket types.
            {
                compareA = OriginalPricingCode;
                compareB = OriginalTicketTypeCode;

                if (!string.IsNullOrEmpty(ticketType.UpgradePricingCode))
                {
                    if (string.CompareOrdinal(PricingCode, ticketType.UpgradePricingCode) != 0)
                        return false;
                }

                if (!string.IsNullOrEmpty(ticketType.UpgradeTicketTypeCode))
                {
                    if (string.CompareOrdinal(TicketTypeCode, ticketType.UpgradeTicketTypeCode) != 0)
                        return false;
                }
            }

            // Empty codes on the ticket type accept any value, so a type with no codes matches
            // every ticket.
            if (!string.IsNullOrEmpty(ticketType.PricingCode))
            {
                if (string.CompareOrdinal(compareA, ticketType.PricingCode) != 0)
                    return false;
            }

            if (!string.IsNullOrEmpty(ticketType.TicketTypeCode))
            {
                if (string.CompareOrdinal(compareB, ticketType.TicketTypeCode) != 0)
                    return false;
            }

            return true;
        }
    }
}
