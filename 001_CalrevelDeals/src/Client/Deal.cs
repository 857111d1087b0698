/*
 * Represents a deal being applied to an order. The internal constructor copies flags from a
 * Data.DealType and expands that type's plain groups into Item slots, each marked required or
 * optional. A second constructor makes an empty deal that holds only its code and descriptions.
 * After construction, Apply hands the deal to every slot and records whether any slot still lacks
 * an order item, Revoke withdraws it from every slot, and FindOrderItem searches the slots by
 * binding.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Calrevel.Deals.Client
{
    [DebuggerDisplay( "{DebuggerDisplay,nq}" )]
    public class Deal
    {
        private string m_Code;
        private string m_Description;
        private string m_ShortDescription;
        private bool m_AllowConcessionsInPackages;
        private bool m_AllowTicketsInPackages;
        private bool m_AllowDiscountedItems;
        private string m_PaymentGroupCode;
        private string m_LoyaltyRecognitionCode;
        private bool m_SeasonPass;
        private bool m_ExtraSpace;
        /// <summary>
        /// Holds the slots built by the constructor, in group order.
        /// </summary>
        private ItemCollection m_Items;

        /// <summary>
        /// Appends the expanded slots to the caller's items list, so anything already in that list
        /// stays ahead of them, and that same list is what m_Items wraps. A non-null itemMultiplier
        /// sets each group's slot count to the multiplier times the group's minimum, and every one
        /// of those slots is required.
        /// </summary>
        internal Deal( Data.DealType type, IList<Item> items, int? itemMultiplier )
        {
            m_Code = type.Code;
            m_Description = type.Description;
            m_ShortDescription = type.ShortDescription;
            m_AllowConcessionsInPackages = type.AllowConcessionsInPackages;
            m_AllowTicketsInPackages = type.AllowTicketsInPackages;
            m_AllowDiscountedItems = type.AllowDiscountedItems;
            m_PaymentGroupCode = type.PaymentGroupCode;
            m_LoyaltyRecognitionCode = type.LoyaltyRecognitionCode;
            m_SeasonPass = type.SeasonPass;
            m_ExtraSpace = false;

            // Only the first slot created across all groups gets the first-item flag, because the
            // flag is cleared after the first Add.
            bool firstItem = true;

            foreach( Data.Group group in type.Groups )
            {
                int minimumQuantity, maximumQuantity;

                // Groups that require a minimum value or a value multiple add no slots here; only
                // plain quantity groups are expanded.
                if( (group.RequireMinimumValue == false) && (group.RequireValueMultiple == false) )
                {
                    if( itemMultiplier != null )
                    {
                        // Example: a multiplier of 2 and a group minimum of 3 give 6 slots, all
                        // below minimumQuantity and so all required.
                        minimumQuantity = maximumQuantity = (itemMultiplier.Value * group.MinimumQuantityRequired);
                    }
                    else
                    {
                        // Example: a group with minimum 1 and maximum 3 gives 3 slots, with index
                        // 0 required and indexes 1 and 2 optional; a maximum of 0 adds none.
                        minimumQuantity = group.MinimumQuantityRequired;
                        maximumQuantity = group.MaximumQuantityAvailable;
                    }

                    for( int index = 0; index < maximumQuantity; index++ )
                    {
                        items.Add( new Item( group, index < minimumQuantity, firstItem ) );

                        firstItem = false;
                    }
                }
            }

            m_Items = new ItemCollection( items );
        }

        /// <summary>
        /// Makes a deal with no slots and default flags; PaymentGroupCode and
        /// LoyaltyRecognitionCode stay null, and Items is empty but not null.
        /// </summary>
        internal Deal( string code, string shortDescription, string description )
        {
            m_Code = code;
            m_ShortDescription = shortDescription;
            m_Description = description;
            m_AllowConcessionsInPackages = false;
            m_AllowDiscountedItems = false;
            m_AllowTicketsInPackages = false;
            m_SeasonPass = false;
            m_ExtraSpace = false;

            List<Item> items = new List<Item>();
            m_Items = new ItemCollection( items );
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

        public bool AllowDiscountedItems
        {
            get { return m_AllowDiscountedItems; }
        }

        public string PaymentGroupCode
        {
            get { return m_PaymentGroupCode; }
        }

        public string LoyaltyRecognitionCode
        {
            get { return m_LoyaltyRecognitionCode; }
        }

        public bool SeasonPass
        {
            get { return m_SeasonPass; }
        }

        public ItemCollection Items
        {
            get { return m_Items; }
        }

        public bool ExtraSpace
        {
            get { return m_ExtraSpace; }
        }

        public bool Immutable
        {
            get;
            internal set;
        }

        public VoucherInfo VoucherInfo
        {
            get;
            internal set;
        }

        public int OrderNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Skips slots that have no order item, compares bindings with the argument's Equals,
        /// returns the first match and returns null when nothing matches.
        /// </summary>
        public OrderItem FindOrderItem( IClientBinding binding )
        {
            foreach( Item item in m_Items )
            {
                OrderItem orderItem = item.OrderItem;

                if( (orderItem != null) && binding.Equals( orderItem.Binding ) )
                {
                    return orderItem;
                }
            }

            return null;
        }

        /// <summary>
        /// ExtraSpace is reset first so a value left by an earlier Apply cannot carry over; it ends
        /// true if at least one slot has no order item. Every slot receives the deal, whether it is
        /// filled or not.
        /// </summary>
        internal void Apply( bool updateValues )
        {
            m_ExtraSpace = false;

            foreach( Item item in m_Items )
            {
                if( item.OrderItem == null )
                {
                    m_ExtraSpace = true;
                }

                item.ApplyDeal( this, updateValues );
            }
        }

        /// <summary>
        /// Withdraws the deal from every slot; ExtraSpace keeps the value set by the last Apply.
        /// </summary>
        internal void Revoke()
        {
            foreach( Item item in m_Items )
            {
                item.RevokeDeal();
            }
        }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string DebuggerDisplay
        {
            get { return m_Description; }
        }
    }   //  class Deal
}   //  namespace Calrevel.Deals.Client
