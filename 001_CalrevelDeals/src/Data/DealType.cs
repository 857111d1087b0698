/*
 * Holds one deal definition loaded from a database row. The constructor reads header columns
 * through DataReader and converts them: Y/N flags become booleans, HHMM times become minutes, the
 * seven day columns become TimeRange entries, and the trigger code becomes an AutoSelectionType.
 * The caller builds the ticket type and group lists and passes them in. LoadComplete must run
 * after construction; it sorts the groups, sets RequiresValueMultiple, and may mark the type
 * unavailable or turn off auto-apply. VerifyLimitPerOrder and VerifyTimeRange then test whether
 * the deal may be used in an order at a given time.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Deals.Data
{
    [Serializable]
    [DebuggerDisplay( "{DebuggerDisplay,nq}" )]
    public class DealType
    {
        private string m_Code;
        private string m_Description;
        private string m_ShortDescription;
        private DateTime m_EffectiveFrom;
        private DateTime m_EffectiveTo;
        private bool m_AllowConcessionsInPackages;
        private bool m_AllowTicketsInPackages;
        private int m_LimitPerOrder;
        private bool m_TicketUpgrade;
        private decimal m_UpgradeOccupancyThreshold;
        private int m_UpgradeStartMinuteOffset;
        private int m_UpgradeEndMinuteOffset;
        private bool m_SeasonPass;
        private string m_EventCode;
        private bool m_RequireBooking;
        private TicketTypeCollection m_TicketTypes;
        private string m_LoyaltyRecognitionCode;
        private TimeRangeCollection m_ValidTimes;
        private bool m_RequireVoucher;
        private string m_VoucherSystemCode;
        private bool m_RequireOnlineValidation;
        private bool m_RequireUniqueBarcode;
        private bool m_RequireUniqueBarcodePerOrder;
        private int m_BarcodeLength;
        private string m_BarcodeSerialPosition;
        private string m_ChecksumCode;
        private string m_PaymentGroupCode;
        private AutoSelectionType m_AutoSelectType;
        private bool m_MakeAvailableOnFirstItem;
        private bool m_AllowDiscountedItems;
        private bool m_NotifyWhenFreeItemsApplied;
        private GroupCollection m_Groups;
        /// <summary>
        /// Starts true; only MarkUnavailable clears it.
        /// </summary>
        private bool m_Available;
        /// <summary>
        /// Stays false until LoadComplete finds a value-multiple group in first place after
        /// sorting.
        /// </summary>
        private bool m_RequiresValueMultiple;

        internal DealType( DataReader reader, IList<TicketType> ticketTypes, IList<Group> groups )
        {
            m_Code = reader.GetString( reader.GetOrdinal("PromotionH_strCode") );
            m_Description = reader.GetString( reader.GetOrdinal("PromotionH_strDescription") );
            m_ShortDescription = reader.GetString( reader.GetOrdinal("PromotionH_strShortDesc") );
            // Truncated to midnight so any sale on the first day passes the lower-bound check.
            m_EffectiveFrom = reader.GetDateTime( reader.GetOrdinal("PromotionH_dtmEffectiveFrom"), DateTime.MinValue ).Date;
            // Stored as the midnight after the last valid day, which gives VerifyTimeRange an
            // exclusive bound. A null end defaults to one day before DateTime.MaxValue so that
            // adding a day cannot overflow.
            m_EffectiveTo = reader.GetDateTime( reader.GetOrdinal("PromotionH_dtmEffectiveTo"), DateTime.MaxValue.AddDays( -1 ) ).AddDays( 1 ).Date;
            // These columns hold exclusion flags, so the result is inverted: only Y, in any case,
            // disallows; an empty or null column allows.
            m_AllowConcessionsInPackages = (reader.GetString( reader.GetOrdinal("PromotionH_strExcludeItemsInPackages") ).ToUpperInvariant() != "Y");
            m_AllowTicketsInPackages = (reader.GetString( reader.GetOrdinal("PromotionH_strExclTicketsInPackages") ).ToUpperInvariant() != "Y");
            m_LimitPerOrder = reader.GetInt32( reader.GetOrdinal("PromotionH_intLimitPerOrder") );
            m_LoyaltyRecognitionCode = reader.GetString( reader.GetOrdinal("PromotionH_strLoyaltyRecogCode") );
            m_Available = true;
            m_RequiresValueMultiple = false;

            // T marks a ticket upgrade and S a season pass. Each reads only its own extra columns,
            // and any other value leaves those fields at their defaults.
            string dealType = reader.GetString( reader.GetOrdinal("PromotionH_strDealType") );
            if( dealType.Equals( "T", StringComparison.OrdinalIgnoreCase ) )
            {
                m_TicketUpgrade = true;
                m_UpgradeOccupancyThreshold = reader.GetDecimal( reader.GetOrdinal("PromotionH_decAreaOccupancyThreshold") );
                m_UpgradeStartMinuteOffset = reader.GetInt32( reader.GetOrdinal("PromotionH_intMinsBetweenSessionsFrom") );
                m_UpgradeEndMinuteOffset = reader.GetInt32( reader.GetOrdinal("PromotionH_intMinsBetweenSessionsTo") );
            }
            else if( dealType.Equals( "S", StringComparison.OrdinalIgnoreCase ) )
            {
                m_SeasonPass = true;
                m_EventCode = reader.GetString( reader.GetOrdinal("Event_strCode") );
                m_RequireBooking = reader.GetString( reader.GetOrdinal("PromotionH_strAlwaysAsBooking") ).Equals( "Y", StringComparison.OrdinalIgnoreCase );
            }

            int startTime = reader.GetInt16( reader.GetOrdinal("PromotionH_intStartTime") ),
                endTime = reader.GetInt16( reader.GetOrdinal("PromotionH_intEndTime") );
            // Both times zero means no time restriction, so the range covers the whole day, from 0
            // to MinutesPerDay.
            if( (startTime == 0) && (endTime == 0) )
            {
                endTime = TimeRange.MinutesPerDay;
            }
            else
            {
                // Times are stored as HHMM numbers. Example: 1730 splits through DivRem into 17
                // hours and 30 minutes and becomes 17 * MinutesPerHour + 30. A negative hour part
                // has 24 added to it.
                int hours, minutes;
                hours = Math.DivRem( startTime, 100, out minutes );
                if( hours < 0 )
                {
                    hours += 24;
                }
                startTime = ((hours * TimeRange.MinutesPerHour) + minutes);

                hours = Math.DivRem( endTime, 100, out minutes );
                if( hours < 0 )
                {
                    hours += 24;
                }
                endTime = ((hours * TimeRange.MinutesPerHour) + minutes);
            }

            List<TimeRange> timeRanges = new List<TimeRange>();
            // The seven day flags are read by offset from the Sunday column. The result set must
            // therefore keep those columns adjacent, in Sunday-to-Saturday order, to match the
            // DayOfWeek values 0 to 6.
            int daysOfWeek = reader.GetOrdinal( "PromotionH_strSunday" );

            for( DayOfWeek day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++ )
            {
                if( reader.GetString( daysOfWeek + (int) day ).ToUpperInvariant() == "Y" )
                {
                    TimeRange timeRange = new TimeRange( day, startTime, endTime );
                    timeRanges.Add( timeRange );
                }
            }

            // When no day is flagged, a single zero-length Sunday range is added, so m_ValidTimes
            // is never empty.
            if( timeRanges.Count == 0 )
            {
                TimeRange timeRange = new TimeRange( DayOfWeek.Sunday, 0, 0 );
                timeRanges.Add( timeRange );
            }

            m_ValidTimes = new TimeRangeCollection( timeRanges );

            // The voucher control id is read only when the deal is exclusive to vouchers;
            // otherwise VoucherSystemCode stays null.
            m_RequireVoucher = (reader.GetString( reader.GetOrdinal("PromotionH_strExclusiveTo") ).ToUpperInvariant() == "V");
            if( m_RequireVoucher )
            {
                m_VoucherSystemCode = reader.GetString( reader.GetOrdinal("VC_strVoucherControlId") );
            }

            m_RequireOnlineValidation = (reader.GetString( reader.GetOrdinal("PromotionH_strValidateOnline") ).ToUpperInvariant() == "Y");
            m_RequireUniqueBarcode = (reader.GetString( reader.GetOrdinal("PromotionH_strCheckBCodeUnique") ).ToUpperInvariant() == "Y");
            m_RequireUniqueBarcodePerOrder = (reader.GetString( reader.GetOrdinal("PromotionH_strBarcodeUniquePerOrder") ).ToUpperInvariant() == "Y");
            m_BarcodeLength = reader.GetInt32( reader.GetOrdinal("PromotionH_intBarcodeLength") );
            m_BarcodeSerialPosition = reader.GetString( reader.GetOrdinal("PromotionH_strBarcodeSerialPosn") );
            m_ChecksumCode = reader.GetString( reader.GetOrdinal("PromotionH_strChecksumCode") );

            m_PaymentGroupCode = reader.GetString( reader.GetOrdinal("PayGrp_strCode") );

            string trigger = reader.GetString( reader.GetOrdinal("PromotionH_strDealTrigger"), string.Empty );
            if( string.Equals( trigger, "A", StringComparison.OrdinalIgnoreCase ) )
            {
                m_AutoSelectType = AutoSelectionType.ApplyZeroValueItems;
                m_MakeAvailableOnFirstItem = false;
                m_NotifyWhenFreeItemsApplied = reader.GetString( reader.GetOrdinal("PromotionH_strShowMsgFreeItemsAdded") ).Equals( "Y", StringComparison.OrdinalIgnoreCase );
            }
            else if( string.Equals( trigger, "P", StringComparison.OrdinalIgnoreCase ) )
            {
                m_AutoSelectType = AutoSelectionType.Prompt;
                m_MakeAvailableOnFirstItem = false;
            }
            else if( string.Equals( trigger, "I", StringComparison.OrdinalIgnoreCase ) )
            {
                m_AutoSelectType = AutoSelectionType.Prompt;
                m_MakeAvailableOnFirstItem = true;
            }
            else if( string.Equals( trigger, "F", StringComparison.OrdinalIgnoreCase ) )
            {
                m_AutoSelectType = AutoSelectionType.AutomaticallyApply;
                m_MakeAvailableOnFirstItem = true;
            }
            else
            {
                m_AutoSelectType = AutoSelectionType.None;
                m_MakeAvailableOnFirstItem = false;
            }

            m_AllowDiscountedItems = reader.GetString( reader.GetOrdinal("PromotionH_strAllowDiscountOnDeal") ).Equals( "Y", StringComparison.OrdinalIgnoreCase );

            m_TicketTypes = new TicketTypeCollection( ticketTypes );

            m_Groups = new GroupCollection( groups );
        }

        public string Code
        {
            get { return m_Code; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string ShortDescription
        {
            get { return m_ShortDescription; }
        }

        public bool AllowConcessionsInPackages
        {
            get { return m_AllowConcessionsInPackages; }
        }

        public bool AllowTicketsInPackages
        {
            get { return m_AllowTicketsInPackages; }
        }

        public int LimitPerOrder
        {
            get { return m_LimitPerOrder; }
        }

        public bool TicketUpgrade
        {
            get { return m_TicketUpgrade; }
        }

        public decimal UpgradeOccupancyThreshold
        {
            get { return m_UpgradeOccupancyThreshold; }
        }

        public int UpgradeStartMinuteOffset
        {
            get { return m_UpgradeStartMinuteOffset; }
        }

        public int UpgradeEndMinuteOffset
        {
            get { return m_UpgradeEndMinuteOffset; }
        }

        public bool SeasonPass
        {
            get { return m_SeasonPass; }
        }

        public string EventCode
        {
            get { return m_EventCode; }
        }

        public bool RequireBooking
        {
            get { return m_RequireBooking; }
        }

        public TicketTypeCollection TicketTypes
        {
            get { return m_TicketTypes; }
        }

        public string LoyaltyRecognitionCode
        {
            get { return m_LoyaltyRecognitionCode; }
        }

        public GroupCollection Groups
        {
            get { return m_Groups; }
        }

        public bool RequireVoucher
        {
            get { return m_RequireVoucher; }
        }

        public string VoucherSystemCode
        {
            get { return m_VoucherSystemCode; }
        }

        public bool RequireOnlineValidation
        {
            get { return m_RequireOnlineValidation; }
        }

        public bool RequireUniqueBarcode
        {
            get { return m_RequireUniqueBarcode; }
        }

        public bool RequireUniqueBarcodePerOrder
        {
            get { return m_RequireUniqueBarcodePerOrder; }
        }

        public int BarcodeLength
        {
            get { return m_BarcodeLength; }
        }

        public string BarcodeSerialPosition
        {
            get { return m_BarcodeSerialPosition; }
        }

        public string ChecksumCode
        {
            get { return m_ChecksumCode; }
        }

        public string PaymentGroupCode
        {
            get { return m_PaymentGroupCode; }
        }

        public AutoSelectionType AutoSelectType
        {
            get { return m_AutoSelectType; }
        }

        public bool AllowDiscountedItems
        {
            get { return m_AllowDiscountedItems; }
        }

        public bool NotifyWhenFreeItemsApplied
        {
            get { return m_NotifyWhenFreeItemsApplied; }
        }

        internal bool MakeAvailableOnFirstItem
        {
            get { return m_MakeAvailableOnFirstItem; }
        }

        internal bool Available
        {
            get { return m_Available; }
        }

        internal bool RequiresValueMultiple
        {
            get { return m_RequiresValueMultiple; }
        }

        /// <summary>
        /// Public, so code other than LoadComplete can also withdraw the type; nothing here sets
        /// the flag back.
        /// </summary>
        public void MarkUnavailable()
        {
            m_Available = false;
        }

        /// <summary>
        /// A limit of zero or less means no limit. Otherwise, active deals with the same code are
        /// counted using ordinal comparison. Example: with a limit of 2 and two matching active
        /// deals, 2 &lt; 2 fails and the method returns false.
        /// </summary>
        public bool VerifyLimitPerOrder( IEnumerable<Client.Deal> activeDeals )
        {
            if( m_LimitPerOrder > 0 )
            {
                int count = activeDeals.Count( d => string.Equals( m_Code, d.Code, StringComparison.Ordinal ) );

                return (count < m_LimitPerOrder);
            }

            return true;
        }

        /// <summary>
        /// The date window is half-open, from m_EffectiveFrom inclusive to m_EffectiveTo exclusive.
        /// Inside that window the sale must fall in at least one TimeRange; ranges are tested in
        /// order until one matches.
        /// </summary>
        public bool VerifyTimeRange( DateTime timeOfSale )
        {
            if( (timeOfSale < m_EffectiveFrom) || (timeOfSale >= m_EffectiveTo) )
            {
                return false;
            }

            foreach( TimeRange timeRange in m_ValidTimes )
            {
                if( timeRange.IsValid( timeOfSale ) )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sorting comes first because the checks below look at the first two positions. A
        /// value-multiple group may only be combined with plain groups: if the second group also
        /// requires a value multiple or a minimum value, the type is withdrawn.
        /// </summary>
        internal void LoadComplete( Client.DealManager manager )
        {
            m_Groups.Sort( GroupSortComparer );

            if( (m_Groups.Count > 0) && (m_Groups[ 0 ].RequireValueMultiple) )
            {
                m_RequiresValueMultiple = true;

                if( m_Groups.Count > 1 )
                {
                    if( m_Groups[ 1 ].RequireValueMultiple || m_Groups[ 1 ].RequireMinimumValue )
                    {
                        MarkUnavailable();
                    }
                }
            }

            // After the sort and checks, each group runs its own load step.
            m_Groups.Execute( g => g.LoadComplete() );

            // Zero-value auto-apply falls back to None when the client cannot auto-apply or when
            // no group has zero-value items to add.
            if( m_AutoSelectType == AutoSelectionType.ApplyZeroValueItems )
            {
                if( (manager.ClientSupportsAutoApply == false) || (!m_Groups.Any( g => (g.HasZeroValueItems) )) )
                {
                    m_AutoSelectType = AutoSelectionType.None;
                }
            }
        }

        /// <summary>
        /// Ranks value-multiple groups first, then minimum-value groups, then plain groups, and
        /// orders groups of equal rank by Sequence. A group flagged both ways ranks as
        /// value-multiple.
        /// </summary>
        private int GroupSortComparer( Group x, Group y )
        {
            int xval = x.RequireValueMultiple ? 0 : x.RequireMinimumValue ? 1 : 2;
            int yval = y.RequireValueMultiple ? 0 : y.RequireMinimumValue ? 1 : 2;
            int result = xval.CompareTo( yval );

            if( result != 0 )
            {
                return result;
            }

            return (x.Sequence.CompareTo( y.Sequence ));
        }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string DebuggerDisplay
        {
            get { return m_Description; }
        }
    }   //  class DealType
}   //  namespace Calrevel.Deals.Data
