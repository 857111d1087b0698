/*
 * Base for deal components, which turn a sale price into a deal price using a deduction read from
 * a promotion row. The reader constructor maps the numeric promotion type to a deduction type and
 * value, and records whether the component yields a zero price. For type 7 it may take the value
 * from the price book instead. The copy constructor carries the deduction and report code over to
 * another group. GetDiscountedValue applies the deduction, and EquivalentTo compares deductions.
 */
using System;
using System.Text;

using Calrevel.Common.FBPriceBook;

namespace Calrevel.Deals.Data
{
    [Serializable]
    public abstract class Component
    {
        Group m_Group;
        DeductionType m_DiscountType;
        decimal m_DiscountValue;
        string m_ReportCode;
        bool m_ZeroValue;

        internal Component(DataReader reader, Group group, clsPriceBook priceBook)
        {
            int discountType;

            // A missing or non-numeric promotion type, or any code other than 1, 2, 3 or 7, leaves
            // no deduction, so GetDiscountedValue returns the sale price unchanged.
            if (int.TryParse(reader.GetString("Promotion_strPromoType"), out discountType))
            {
                switch(discountType)
                {
                    case 1: // fixed
                        m_DiscountType = DeductionType.FixedValue;
                        m_DiscountValue = reader.GetDecimal("Promotion_curPrice");
                        // Only a fixed price of zero makes the item zero value.
                        m_ZeroValue = (m_DiscountValue == 0);
                        break;

                    case 2: // off
                        m_DiscountType = DeductionType.FixedValueOff;
                        m_DiscountValue = reader.GetDecimal("Promotion_curPriceOff");
                        m_ZeroValue = false;
                        break;

                    case 3: // % off
                        m_DiscountType = DeductionType.FixedPercentOff;
                        m_DiscountValue = reader.GetDecimal("Promotion_curDiscount");
                        // Only a 100 percent discount counts as zero value.
                        m_ZeroValue = (m_DiscountValue == 100);
                        break;

                    // Type 7 is stored as an amount off. The amount starts as the item's retail
                    // price and is replaced by the price book's best price for the discount item
                    // when one is found.
                    case 7: // $ Off Item
                            m_DiscountType = DeductionType.FixedValueOff;
                            m_DiscountValue = reader.GetDecimal("Item_curRetailPrice");
                            m_ZeroValue = false;

                            if (priceBook == null)
                                break;

                            string itemId = reader.GetString("DiscountItemId");
                            decimal price = 0;

                            if (priceBook != null && priceBook.GetBestItemPrice(ref price, priceBook.GetItemIndex(ref itemId), itemId))
                                m_DiscountValue = price;

                        break;


                    default:
                        m_DiscountType = DeductionType.None;
                        m_ZeroValue = false;
                        break;
                }
            }
            else // no discount type?
            {
                m_DiscountType = DeductionType.None;
                m_ZeroValue = false;
            }

            m_Group = group;
            m_ReportCode = reader.GetString("Promotion_strRptCode");
        }
        
        /// <summary>
        /// Copies the deduction type, value and report code; ZeroValue is not copied and so reads
        /// false.
        /// </summary>
        internal Component(Component baseComponent, Group group)
        {
            m_DiscountType = baseComponent.m_DiscountType;
            m_DiscountValue = baseComponent.m_DiscountValue;

            m_Group = group;
            m_ReportCode = baseComponent.m_ReportCode;
        }

        public int Key { get; protected set;} // FAKPromotionDID

        public DeductionType DiscountType
        {
            get { return m_DiscountType; }
        }

        public string ReportCode
        {
            get { return m_ReportCode; }
        }

        public int GroupId
        {
            get { return m_Group.Id; }
        }

        public bool ZeroValue
        {
            get { return m_ZeroValue; }
        }

        /// <summary>
        /// Worked values: FixedValue 5 on a sale of 12 gives 5; FixedValueOff 15 on 12 gives 0
        /// because it is floored at zero; FixedPercentOff 25 on 12.99 at scale 2 gives 9.7425,
        /// rounded away from zero to 9.74.
        /// </summary>
        public decimal GetDiscountedValue(decimal salePrice, int currencyScale)
        {
            switch (m_DiscountType)
            {
                case DeductionType.FixedValue:
                    return m_DiscountValue;

                case DeductionType.FixedValueOff:
                    return Math.Max(0, salePrice - m_DiscountValue);

                case DeductionType.FixedPercentOff:
                    // The percentage is clamped to 0..100 first, so values below 0 give the full
                    // price and values above 100 give zero.
                    decimal discountPercentage = 1 - Math.Max(0, Math.Min(100, m_DiscountValue)) / 100;
                    return Math.Round(salePrice * discountPercentage, currencyScale, MidpointRounding.AwayFromZero);

                default:
                    return salePrice;
            }
        }

        /// <summary>
        /// Equivalence ignores group, report code and key: any two components with the same
        /// deduction type and value compare as equivalent.
        /// </summary>
        internal virtual bool EquivalentTo(Component other)
        {
            return (m_DiscountType == other.m_DiscountType) &&
                (m_DiscountValue == other.m_DiscountValue);
        }

        internal Group Group
        {
            get { return m_Group; }
        }
    }

}
