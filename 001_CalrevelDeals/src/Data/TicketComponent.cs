namespace Calrevel.Deals.Data
{
    using System;
    using Calrevel.Common.FBPriceBook;

    /// <summary>
    /// Identifies a component that is a ticket.
    /// </summary>
    [Serializable]
    public class TicketComponent : Component
    {
        #region Instance Variables

        private string m_FilmCode;
        private string m_PricingCode;
        private string m_TicketTypeCode;
        private string m_FormatCode;
        private string m_UpgradeFilmCode;
        private string m_UpgradeFormatCode;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds a component from a promotion ticket row; Key is the ticket row id.
        /// </summary>
        internal TicketComponent(DataReader reader, Group group)
            : base(reader, group, null)
        {
            Key = reader.GetInt32("PromotionT_intID");
            m_FilmCode = reader.GetString("Film_strCode");
            m_FormatCode = reader.GetString("Format_strCode");
            m_PricingCode = reader.GetString("PGroup_strCode");
            m_TicketTypeCode = reader.GetString("TType_strCode");
            m_UpgradeFilmCode = reader.GetString("Film_strCodeUpgrade");
            m_UpgradeFormatCode = reader.GetString("Format_strCodeUpgrade");
        }

        /// <summary>
        /// Builds a copy of a stored component for one ticket type. Film, format and upgrade codes
        /// come from the base component, while pricing and ticket type codes come from the ticket
        /// type.
        /// </summary>
        internal TicketComponent(TicketComponent baseComponent, TicketType ticketType, Group group)
            : base(ticketType, group)
        {
            Key = baseComponent.Key;
            m_FilmCode = baseComponent.FilmCode;
            m_FormatCode = baseComponent.FormatCode;
            m_UpgradeFilmCode = baseComponent.UpgradeFilmCode;
            m_UpgradeFormatCode = baseComponent.UpgradeFormatCode;

            m_PricingCode = ticketType.PricingCode;
            m_TicketTypeCode = ticketType.TicketTypeCode;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the film code of the ticket allowed.
        /// </summary>
        public string FilmCode
        {
            get
            {
                return m_FilmCode;
            }
        }


        /// <summary>
        /// Gets the pricing code of the ticket allowed.
        /// </summary>
        public string PricingCode
        {
            get
            {
                return m_PricingCode;
            }
        }


        /// <summary>
        /// Gets the ticket type code of the ticket allowed.
        /// </summary>
        public string TicketTypeCode
        {
            get
            {
                return m_TicketTypeCode;
            }
        }


        /// <summary>
        /// Gets the format code of the ticket allowed.
        /// </summary>
        public string FormatCode
        {
            get
            {
                return m_FormatCode;
            }
        }


        /// <summary>
        /// Gets the film code of the upgrade ticket allowed.
        /// </summary>
        public string UpgradeFilmCode
        {
            get
            {
                return m_UpgradeFilmCode;
            }
        }


        /// <summary>
        /// Gets the format code of the upgrade ticket allowed.
        /// </summary>
        public string UpgradeFormatCode
        {
            get
            {
                return m_UpgradeFormatCode;
            }
        }

        #endregion

        /// <summary>
        /// Determines whether this component is equivalent to another component using the following properties:
        /// TicketType, Film, Format, Concession and Type and other diagnostic values.
        /// </summary>
        /// <param name="other">A component that is under test to see if it matches this component.</param>
        /// <returns>Returns a value indicating whether the two components are equal.</returns>
        internal override bool EquivalentTo(Component other)
        {
            // For season pass deals, components are equivalent only when both are tickets with the
            // same ticket type code (ordinal compare). After that the base comparison still
            // applies.
            if (Group.DealType.SeasonPass)
            {
                TicketComponent otherTicket = other as TicketComponent;
                if (otherTicket == null)
                {
                    return false;
                }

                if (string.CompareOrdinal(m_TicketTypeCode, otherTicket.m_TicketTypeCode) != 0)
                {
                    return false;
                }
            }

            return base.EquivalentTo(other);
        }
    }
}
