/*
 * Concession component that identifies what it discounts by an item code, else a class code, else
 * a fallback discount code read from the promotion row, and records which kind it found.
 */
using System;
using Calrevel.Common.FBPriceBook;

namespace Calrevel.Deals.Data
{
    [Serializable]
    public class ConcessionComponent : Component
    {
        string m_Code;
        bool m_IsConcession; // False if concession class
        bool m_IsConcessionClass;

        internal ConcessionComponent(DataReader reader, Group group, clsPriceBook priceBook)
            : base(reader, group, priceBook)
        {
            // Key comes from the promotion detail row id; manual entry matches components on this
            // key.
            Key = reader.GetInt32("PromotionD_intID");

            // Find the class or concession code
            m_Code = reader.GetString("Item_strItemId");
            if (!string.IsNullOrEmpty(m_Code))
            {
                m_IsConcession = true;
            }
            else
            {
                m_Code = reader.GetString("Class_strCode");
                if (!string.IsNullOrEmpty(m_Code))
                {
                    m_IsConcessionClass = true;
                }
                else
                {
                    // 687 uses this field, because we are still constrained by the EXEC limit
                    // e.g. EXEC(count from Class) would fail
                    m_Code = reader.GetString("PromotionD_strItemDiscCode");
                    // An empty fallback code or the literal "-1" leaves Code null and flags the
                    // component as a class with no code; a usable fallback code sets neither flag.
                    if (string.IsNullOrEmpty(m_Code) || (string.Compare(m_Code, "-1") == 0))
                    {
                        m_Code = null; // Invalid component
                        m_IsConcessionClass = true;
                    }
                }
            }
        }

        public string Code
        {
            get { return m_Code; }
        }

        public bool IsConcession
        {
            get { return m_IsConcession; }
        }

        public bool IsConcessionClass
        {
            get { return m_IsConcessionClass; }
        }
    }
}
