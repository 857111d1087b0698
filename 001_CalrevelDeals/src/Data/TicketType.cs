/*
 * Ticket type attached to a deal, built from a promotion row with no group and no price book. It
 * carries descriptions plus base and upgrade pricing and ticket type codes, which
 * TicketData.IsMatch compares against.
 */
using System;
using System.Text;

namespace Calrevel.Deals.Data
{
    [Serializable]
    public class TicketType : Component
    {
        string m_Description;
        string m_AltDescription;
        string m_PricingCode;
        string m_TicketTypeCode;
        string m_UpgradePricingCode;
        string m_UpgradeTicketTypeCode;

        internal TicketType(DataReader reader)
            : base(reader, null, null)
        {
            m_Description = reader.GetString("PromotionTT_strDescription");
            m_AltDescription = reader.GetString("PromotionTT_strDescriptionAltLang");
            // An empty alternate-language description falls back to the main description, so
            // AltDescription is empty only when both are.
            if (string.IsNullOrEmpty(m_AltDescription))
                m_AltDescription = m_Description;

            m_PricingCode = reader.GetString("PGroup_strCode");
            m_TicketTypeCode = reader.GetString("TType_strCode");
            // The upgrade codes describe the target of an upgrade; empty ones accept any current
            // code when matching.
            m_UpgradePricingCode = reader.GetString("PGroup_strCodeUpgrade");
            m_UpgradeTicketTypeCode = reader.GetString("TType_strCodeUpgrade");
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string AltDescription { get { return m_AltDescription; } }
        public string PricingCode { get { return m_PricingCode; } }

        public string TicketTypeCode
        {
            get { return m_TicketTypeCode; }
        }

        public string UpgradePricingCode
        {
            get { return m_UpgradePricingCode; }
        }

        public string UpgradeTicketTypeCode { get { return m_UpgradeTicketTypeCode;} }
    }
}
