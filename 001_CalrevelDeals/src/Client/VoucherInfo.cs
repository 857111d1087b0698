/*
 * Holds a voucher's barcode, an unreadable-barcode flag and an override reason, and stamps each
 * instance with a process-wide sequence number.
 */
using System.Threading;

namespace Calrevel.Deals.Client
{
    public class VoucherInfo
    {
        static int s_NextSequenceNumber;

        int m_SequenceNumber;
        string m_Barcode;
        bool m_UnreadableBarcode;
        string m_OverrideReasonCode;

        static VoucherInfo()
        {
            s_NextSequenceNumber = 0;
        }

        public VoucherInfo(string barcode, bool unreadableBarcode, string overrideReasonCode)
        {
            // Interlocked.Increment keeps numbers distinct across threads; the first voucher gets
            // 1 because the counter starts at 0.
            m_SequenceNumber = Interlocked.Increment(ref s_NextSequenceNumber);

            m_Barcode = barcode;
            m_UnreadableBarcode = unreadableBarcode;
            m_OverrideReasonCode = overrideReasonCode;
        }

        internal int SequenceNumber
        {
            get { return m_SequenceNumber; }
        }

        public string Barcode
        {
            get { return m_Barcode; }
        }

        public bool UnreadableBarcode
        {
            get { return m_UnreadableBarcode; }
        }

        public string OverrideReasonCode
        {
            get { return m_OverrideReasonCode; }
        }
    }
}
