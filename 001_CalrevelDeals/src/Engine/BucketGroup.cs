/*
 * Engine-side working copy of a deal group that sorts added source items into buckets. It copies
 * the group's limits and value rules and lets a caller cap the maximum quantity for each group id.
 * AddItem puts an item into the first matching bucket or a new one, and keeps a running count and
 * selling-price total that RemoveItem reverses. A season-pass ticket is refused when its bucket
 * already holds that film. SortSharedItems reorders each bucket so unshared items come before
 * shared ones, keeping insertion order within each kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Deals.Data;

namespace Calrevel.Deals.Engine
{
    internal class BucketGroup
    {
        int m_Id;
        int m_MinimumQuantityRequired;
        int m_MaximumQuantityAvailable;
        bool m_RequireMinimumValue;
        bool m_RequireValueMultiple;
        decimal m_MinimumValueRequired;
        bool m_HasZeroValueItems;
        int m_ItemCount;
        decimal m_ItemValue;
        BucketCollection m_Buckets;

        public BucketGroup(Group group, Dictionary<int, int> groupLimits)
        {
            m_Id = group.Id;
            
            // Apply group limits
            m_MinimumQuantityRequired = group.MinimumQuantityRequired;

            // A limit keyed by this group's id overrides the group's own maximum; a null
            // dictionary or a missing key keeps the group value, so limits {4: 1} cap group 4 at
            // one item.
            if(groupLimits != null && groupLimits.ContainsKey(m_Id))
                m_MaximumQuantityAvailable = groupLimits[m_Id];
            else
                m_MaximumQuantityAvailable = group.MaximumQuantityAvailable;

            m_RequireMinimumValue = group.RequireMinimumValue;
            m_RequireValueMultiple = group.RequireValueMultiple;
            m_MinimumValueRequired = group.MinimumValueRequired;
            m_HasZeroValueItems = group.HasZeroValueItems;

            QuantityApplied = 0;
            m_ItemCount = 0;
            m_ItemValue = 0;
            m_Buckets = new BucketCollection();
        }

        public int Id 
        {
            get { return m_Id; } 
        }

        public int MinimumQuantityRequired
        {
            get { return m_MinimumQuantityRequired; }
        }

        public int MaximumQuantityAvailable // the groups max. available recalculated based on the local context
        {
            get { return m_MaximumQuantityAvailable; }
        }

        public bool RequireMinimumValue { get { return m_RequireMinimumValue; } }

        public bool RequireValueMultiple
        {
            get { return m_RequireValueMultiple; }
        }

        public decimal MinimumValueRequired
        {
            get { return m_MinimumValueRequired; }
        }

        public bool HasZeroValueItems
        {
            get { return m_HasZeroValueItems; }
        }

        /// <summary>
        /// Starts at zero and is set by callers; nothing in this class changes it after
        /// construction.
        /// </summary>
        public int QuantityApplied { get; set; }

        public int ItemCount
        {
            get { return m_ItemCount; }
        }

        public decimal ItemValue
        {
            get { return m_ItemValue; }
        }

        public BucketCollection Buckets
        {
            get { return m_Buckets; }
        }

        /// <summary>
        /// Add a single item to an existing bucket
        /// NOTE: Used to re-evaluate shared items, so no scaling necessary.
        /// </summary>
        internal BucketItem AddItem(SourceItem item, Component component, bool seasonPass, bool sharedItem)
        {
            Bucket targetBucket = null;

            // The first matching bucket wins, so bucket order decides where an item lands.
            foreach (Bucket bucket in m_Buckets)
            {
                if (bucket.IsMatch(item, component))
                {
                    targetBucket = bucket;
                    break;
                }
            }

            // The season-pass film check applies only to an existing bucket; a new bucket is
            // empty, so the item is always accepted there.
            if (targetBucket == null)
            {
                targetBucket = new Bucket();
                m_Buckets.Add(targetBucket);
            }
            else
            {
                if (seasonPass)
                {
                    TicketComponent ticketComponent = component as TicketComponent;
                    if (ticketComponent != null)
                    {
                        // Returning null adds nothing and leaves count and value untouched, so a
                        // null result means the item was rejected.
                        if (targetBucket.ContainsFilm(item))
                            return null;
                    }
                }
            }

            // The item's position at insertion is stored as its bucket index, which
            // SortSharedItems uses to restore insertion order.
            BucketItem bucketItem = new BucketItem(item, component, targetBucket.Items.Count);

            if (sharedItem)
                bucketItem.SharedItem = true;

            targetBucket.Items.Add(bucketItem);
            m_ItemCount++;
            // The running value sums selling prices, not deal prices.
            m_ItemValue += item.SellingPrice;

            // Added to support ticket upgrades.
            Client.OrderItem orderItem = item.ToOrderItem();
            // Upgrade status is read only from order items whose source is TicketData; other items
            // keep the BucketItem default.
            if (orderItem != null)
            {
                Client.TicketData ticketData = orderItem.Source as Client.TicketData;
                if (ticketData != null)
                    bucketItem.TicketUpgrade = ticketData.TicketUpgrade;
            }

            return bucketItem;
        }

        internal void RemoveItem(BucketItem item)
        {
            foreach (Bucket bucket in m_Buckets)
            {
                // Only the first bucket holding the item is changed; an item found in no bucket
                // leaves count and value unchanged.
                if (bucket.Items.Remove(item))
                {
                    m_ItemCount--;
                    m_ItemValue -= item.SourceItem.SellingPrice;
                    break;
                }
            }
        }

        internal void RemoveItems(IEnumerable<BucketItem> items)
        {
            foreach (BucketItem item in items)
                RemoveItem(item);
        }

        /// <summary>
        /// Helper method for re-evaluating shared items. Needed because 
        /// Shared items need to be joined with the same bucket as previous 
        /// iterations, which might not be compatible with the existing
        /// bucket structure accoding to the normal invariants.
        /// </summary>
        internal void SortSharedItems()
        {
            foreach (Bucket bucket in m_Buckets)
            {
                bucket.Items.Sort((x, y) =>
                {
                    // false sorts before true, so unshared items come first and ties fall back to
                    // bucket index; indices 0 shared, 1 unshared and 2 unshared end up ordered 1,
                    // 2, 0.
                    int result = x.SharedItem.CompareTo(y.SharedItem);
                    if (result != 0)
                        return result;

                    return x.BucketIndex.CompareTo(y.BucketIndex);
                });
            }
        }
    }
}
