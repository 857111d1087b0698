/*
 * Pairs a deal type with voucher information; both are set once at construction and exposed
 * read-only.
 */
namespace Calrevel.Deals.Engine
{
    using Calrevel.Deals.Client;
    using Calrevel.Deals.Data;

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly.
    /// </summary>
    class VoucherDealType
    {
        private DealType m_DealType;
        private VoucherInfo m_VoucherInfo;

        public VoucherDealType(DealType deal, VoucherInfo voucherInfo)
        {
            m_DealType = deal;
            m_VoucherInfo = voucherInfo;
        }

        public DealType DealType
        {
            get
            {
                return m_DealType;
            }
        }

        public VoucherInfo VoucherInfo
        {
            get
            {
                return m_VoucherInfo;
            }
        }
    }
}
