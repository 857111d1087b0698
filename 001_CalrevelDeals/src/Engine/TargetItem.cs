/*
 * Models one assignment of order items to a deal type. TargetDeal lays out one slot per allowed
 * item of each quantity-limited group; a TargetItem slot holds an attached SourceItem, its
 * matching component and the discounted value, and marks the source item in use while it holds it.
 * Clone copies the slot list so a copy can be filled separately, though copied slots still point
 * at the same source items, and CreateDeal turns the filled slots into a Deal. Bucket gathers
 * source items that match on package flag, selling price and component.
 */
namespace Calrevel.Deals.Engine
{
    using System.Collections.ObjectModel;
    using Calrevel.Deals.Client;
    using Calrevel.Deals.Data;

    internal class TargetDeal
    {
        private DealType m_Type;
        private VoucherInfo m_VoucherInfo;
        private TargetItemCollection m_Items;

        public TargetDeal(DealType type, VoucherInfo voucherInfo)
        {
            m_Type = type;
            m_VoucherInfo = voucherInfo;
            // A new deal starts as a leaf with no mandatory slots counted; the copy constructor
            // sets neither, so a clone gets false and 0.
            IsLeaf = true;
            MandatoryItemCount = 0;

            m_Items = new TargetItemCollection();

            foreach (Group group in type.Groups)
            {
                // Groups that require a minimum or multiple spend get no slots, since their
                // quantity fields stay zero.
                if (!group.RequireMinimumValue && !group.RequireValueMultiple)
                {
                    for (int i = 0; i < group.MaximumQuantityAvailable; i++)
                    {
                        // The first MinimumQuantityRequired slots are mandatory; a group with
                        // minimum 2 and maximum 3 gives mandatory, mandatory, optional.
                        m_Items.Add(new TargetItem(group, i < group.MinimumQuantityRequired));
                    }
                }
            }
        }

        private TargetDeal(TargetDeal other)
        {
            m_Type = other.m_Type;
            m_VoucherInfo = other.m_VoucherInfo;
            m_Items = new TargetItemCollection();

            ItemMultiplier = other.ItemMultiplier;

            foreach (TargetItem item in other.m_Items)
            {
                // Each slot is copied, but the copy shares the original's SourceItem and Component
                // objects.
                m_Items.Add(item.Clone());
            }
        }

        public string Code
        {
            get
            {
                return m_Type.Code;
            }
        }

        public string ShortDescription
        {
            get
            {
                return m_Type.ShortDescription;
            }
        }

        public bool SeasonPass
        {
            get
            {
                return m_Type.SeasonPass;
            }
        }

        public TargetItemCollection Items
        {
            get
            {
                return m_Items;
            }
        }

        public VoucherInfo VoucherInfo
        {
            get
            {
                return m_VoucherInfo;
            }
        }

        public bool IsLeaf { get; set; }

        public int MandatoryItemCount { get; set; }

        public int? ItemMultiplier { get; set; }

        // Methods

        public TargetDeal Clone()
        {
            return new TargetDeal(this);
        }

        public Deal CreateDeal(int currencyScale, int? itemMultiplier)
        {
            var items = new System.Collections.Generic.List<Item>();
            var deal = new Deal(m_Type, items, itemMultiplier);
            deal.VoucherInfo = m_VoucherInfo;

            foreach (TargetItem targetItem in m_Items)
            {
                // Empty slots add nothing to the deal.
                if (targetItem.SourceItem != null)
                {
                    SourceItem sourceItem = targetItem.SourceItem;
                    if (targetItem.Group.RequireMinimumValue || targetItem.Group.RequireValueMultiple)
                    {
                        // The leader flag is true only while the local list is still empty.
                        bool leader = items.Count == 0;

                        Item item = new Item(targetItem.Group, false, leader);
                        item.AttachOrderItem(sourceItem.ToOrderItem(), targetItem.Component, currencyScale);
                        items.Add(item);
                    }
                    else
                    {
                        // A quantity-limited slot fills the first Item of the deal with the same
                        // group id that has no order item yet; if none is free, the slot is
                        // dropped.
                        foreach (var item in deal.Items)
                        {
                            if (item.IsMatch(targetItem.Group.Id) && item.OrderItem == null)
                            {
                                item.AttachOrderItem(sourceItem.ToOrderItem(), targetItem.Component, currencyScale);
                                break;
                            }
                        }
                    }
                }
            }

            return deal;
        }
    }

    internal class Bucket
    {
        private BucketItemCollection m_Items;

        public Bucket()
        {
            m_Items = new BucketItemCollection();
        }

        public BucketItemCollection Items
        {
            get
            {
                return m_Items;
            }
        }

        public bool IsMatch(SourceItem item, Component component)
        {
            // Requires a non-empty bucket; the first item stands for the whole bucket, so a
            // candidate is compared against it alone.
            SourceItem otherItem = m_Items[0].SourceItem;
            if (item.PackageItem != otherItem.PackageItem)
            {
                return false;
            }

            if (item.SellingPrice != otherItem.SellingPrice)
            {
                return false;
            }

            Component otherComponent = m_Items[0].Component;
            // Same component instance, or one the candidate's component judges equivalent.
            return ReferenceEquals(component, otherComponent) || component.EquivalentTo(otherComponent);
        }

        public bool ContainsFilm(SourceItem item)
        {
            // The candidate must carry ticket data or the cast throws; bucket members without
            // ticket data are skipped.
            TicketData ticketData = (TicketData)item.ToOrderItem().Source;
            foreach (BucketItem otherItem in m_Items)
            {
                TicketData otherTicketData = otherItem.SourceItem.ToOrderItem().Source as TicketData;
                // Film codes compare by ordinal string equality.
                if (otherTicketData != null && otherTicketData.FilmCode == ticketData.FilmCode)
                {
                    return true;
                }
            }

            return false;
        }
    }

    internal class BucketCollection : Collection<Bucket>
    {
    }

    internal class TargetItem
    {
        private Group m_Group;
        private bool m_Mandatory;
        private SourceItem m_SourceItem;
        private Component m_Component;
        private decimal m_Value;

        public TargetItem(Group group, bool mandatory)
        {
            m_Group = group;
            m_Mandatory = mandatory;
        }

        private TargetItem(TargetItem other)
        {
            m_Group = other.m_Group;
            m_Mandatory = other.m_Mandatory;
            m_SourceItem = other.m_SourceItem;
            m_Component = other.m_Component;
            m_Value = other.m_Value;
        }

        public Group Group
        {
            get
            {
                return m_Group;
            }
        }

        public bool Mandatory
        {
            get
            {
                return m_Mandatory;
            }
        }

        public SourceItem SourceItem
        {
            get
            {
                return m_SourceItem;
            }
        }

        public Component Component
        {
            get
            {
                return m_Component;
            }
        }

        public decimal Value
        {
            get
            {
                return m_Value;
            }
        }

        // Methods

        public void AttachOrderItem(SourceItem item, Component component)
        {
            // Release the previously held item first so it becomes free for other slots.
            if (m_SourceItem != null)
            {
                m_SourceItem.InUse = false;
            }

            // The item must be non-null, since its flag is set straight away.
            m_SourceItem = item;
            m_SourceItem.InUse = true;

            m_Component = component;
            // The stored value is the component's discounted price for this item's selling price.
            m_Value = m_Component.GetDiscountedValue(m_SourceItem.SellingPrice, 2);
        }

        public void DetachOrderItem()
        {
            if (m_SourceItem != null)
            {
                // Clears the in-use flag so the source item is free for other slots; the stored
                // value is left as it was.
                m_SourceItem.InUse = false;
                m_SourceItem = null;
                m_Component = null;
            }
        }

        public TargetItem Clone()
        {
            // A shallow copy: the clone holds the same SourceItem, so attaching or detaching
            // through either flips one shared InUse flag.
            return new TargetItem(this);
        }
    }

    internal class TargetItemCollection : Collection<TargetItem>
    {
    }
}
