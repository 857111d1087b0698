using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Deals.Client;
using Calrevel.Deals.Data;

namespace Calrevel.Deals.Engine
{
    internal class DealEngine
    {
        private struct DealTotals
        {
            public decimal OrderTotal;
            public int MandatoryItemCount;
            public int SeasonPassCount;
        }

        private int m_CurrencyScale;
        private CalculationMethod m_CalculationMethod;
        private IList<DealType> m_AvailableDealTypes;
        private Dictionary<string, int> m_DealTypeLimits;
        private List<VoucherDealType> m_RequiredDeals;
        private SortedList<SourceItem> m_AvailableItems;
        private LinkedList<TargetDeal> m_CurrentDeals;
        private List<TargetDeal> m_BestDeals;
        private decimal m_FullPrice;
        private decimal m_CurrentOrderTotal;
        private int m_CurrentMandatoryItemCount;
        private int m_CurrentSeasonPassCount;
        private bool m_AllowEmptyDeals;
        private bool m_AllowIncompleteDeals;
        private int m_NumberOfItemsUnused;
        private VoucherInfo m_NewVoucherInfo;
        private DealCreationResult m_Result;

        public DealEngine(DealManager manager, IList<DealType> dealTypes,
            Dictionary<string, int> limits, IEnumerable<OrderItem> availableItems)
        {
            m_CurrencyScale = manager.CurrencyScale;
            m_CalculationMethod = manager.CalculationMethod;
            m_AvailableDealTypes = dealTypes;
            m_DealTypeLimits = limits;
            m_AllowIncompleteDeals = false;

            m_CurrentDeals = new LinkedList<TargetDeal>();
            m_BestDeals = new List<TargetDeal>();
            m_FullPrice = 0;

            m_AvailableItems = new SortedList<SourceItem>(new SourceItemComparer());
            int index = 0;
            foreach (OrderItem item in availableItems)
            {
                // Only items valid for deals take part; the full price and the starting total
                // leave out the others.
                if (item.ValidForDeals)
                {
                    m_FullPrice += item.SellingPrice;
                    // Indices are assigned only to items that qualify, so they count up with no
                    // gaps.
                    m_AvailableItems.Add(new SourceItem(item, index++));
                }
            }
            m_CurrentOrderTotal = m_FullPrice;
            m_NumberOfItemsUnused = m_AvailableItems.Count;
        }

        public IList<Deal> CreateDeals(IList<VoucherDealType> requiredDeals,
            VoucherInfo voucherInfo, DealCreationData parameters, DealCreationResult result)
        {
            if (parameters != null)
            {
                m_AllowIncompleteDeals = parameters.AllowIncompleteDeals;
                m_AllowEmptyDeals = parameters.AllowEmptyDeals;
            }
            else
            {
                m_AllowIncompleteDeals = false;
                m_AllowEmptyDeals = false;
            }

            m_NewVoucherInfo = voucherInfo;
            m_RequiredDeals = new List<VoucherDealType>(requiredDeals);

            m_Result = result;
            if (m_RequiredDeals.Count > 0)
            {
                // Required deals, taken from vouchers, are tried first with a null type index; the
                // search moves on to the normal deal types only after the last of them.
                AddNewDeal(0, null);
            }
            else
            {
                // Without required deals the search starts at the first normal deal type.
                AddNewDeal(0, 0);
            }

            List<Deal> results = new List<Deal>();
            foreach (TargetDeal deal in m_BestDeals)
            {
                // Stored best deals are clones, so turning them into deals here cannot alter the
                // structures the search used.
                results.Add(deal.CreateDeal(m_CurrencyScale, deal.ItemMultiplier));
            }
            return results;
        }

        private void AddNewDeal(int dealIndex, int? typeIndex, Dictionary<int, int> groupLimits = null)
        {
            DealType type;
            VoucherInfo voucherInfo;
            if (typeIndex != null)
            {
                type = m_AvailableDealTypes[typeIndex.Value];
                voucherInfo = null;
            }
            else
            {
                type = m_RequiredDeals[dealIndex].DealType;
                voucherInfo = m_RequiredDeals[dealIndex].VoucherInfo;
            }

            // We need to examine some conditions before moving any further
            bool goAhead = false;
            // Required deals skip the limit and voucher checks; they are always attempted.
            if (typeIndex == null)
            {
                goAhead = true;
            }
            else
            {
                if (ValidateLimits(type))
                {
                    // A deal type that needs a voucher is skipped when no new voucher was
                    // supplied.
                    if (type.RequireVoucher && m_NewVoucherInfo == null)
                    {
                        goAhead = false;
                    }
                    else
                    {
                        goAhead = true;
                    }
                }
            }

            if (goAhead)
            {
                // Get the list of buckets, and see if each has sufficient data to create the deal
                bool canApplyDeal = true;
                IList<BucketGroup> buckets = GetBuckets(type, groupLimits, out canApplyDeal);
                bool checkForMultipleItems = true;

                // Check whether each group meets the minimum requirement for item count, item value or value multiple
                int nMultipleItemGroupCount = 0;
                int nTotalItemCount = 0;
                int? valueMultiple = null;
                foreach (BucketGroup group in buckets)
                {
                    if (group.RequireMinimumValue || group.RequireValueMultiple)
                    {
                        if (group.ItemValue < group.MinimumValueRequired && !m_AllowEmptyDeals)
                        {
                            if (m_Result != null)
                            {
                                m_Result.SetMinimumSpendRequired(true);
                            }
                            canApplyDeal = false;
                            checkForMultipleItems = false;
                            break;
                        }
                        else if (group.RequireValueMultiple)
                        {
                            // A value-multiple group that reaches its minimum counts as at least
                            // one multiple, e.g. 25.00 against 10.00 gives 2, and this non-null
                            // value lets the item-count check below keep going when several items
                            // are short.
                            valueMultiple = Math.Max(1, (int)Math.Floor(group.ItemValue / group.MinimumValueRequired));
                        }
                    }
                    else if (!m_AllowIncompleteDeals)
                    {
                        nTotalItemCount += group.ItemCount;
                        int shortCount = group.MinimumQuantityRequired - group.ItemCount;
                        if (shortCount > 0)
                        {
                            canApplyDeal = false;

                            // Check that this isn't a situation where we don't check for multiple items at the
                            // same time because doing so would prevent the generation of potentially correct
                            // deals. If the type expects the deal to be available as soon as the first item is
                            // added to the order, then we can't do this check and bail out at this point.
                            if (!type.MakeAvailableOnFirstItem)
                            {
                                // If we're automatically applying zero value items and the current
                                // group has some zero value items, we also can't bail out at this
                                // point. Not every item in the group needs to be supplied for the
                                // deal to be automatically applied.
                                if ((type.AutoSelectType != AutoSelectionType.ApplyZeroValueItems) ||
                                    (!group.HasZeroValueItems))
                                {
                                    // Short counts add up across groups; once more than one item
                                    // is missing in total and no value multiple is in play, the
                                    // deal is not offered to the items.
                                    nMultipleItemGroupCount += shortCount;

                                    if ((nMultipleItemGroupCount > 1) && (valueMultiple == null))
                                    {
                                        checkForMultipleItems = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Special case for deal types that are to be made available as soon as the first item
                // is added to the order. Even if the first deal item doesn't complete the deal, we want
                // to apply the deal to any additional items that are supplied.
                if (type.MakeAvailableOnFirstItem)
                {
                    // For deals offered from the first item, they are offered to the items
                    // whenever any group already holds at least one item, however many are still
                    // missing.
                    checkForMultipleItems = (nTotalItemCount > 0);
                }

                if (checkForMultipleItems)
                {
                    // For each item in each bucket, check if the item is a candidate to be added to the
                    // "AvailableDeals" list for that bucket item. The reason for this further check is
                    // that a bucket can potentially contain selling price data items (Amount Over charges)
                    // as well as normal general merchandise items, and we don't want to add a selling price
                    // data item to the "AvailableDeals" list.
                    foreach (BucketGroup group in buckets)
                    {
                        foreach (Bucket bucket in group.Buckets)
                        {
                            // A season pass is offered only to buckets holding at least as many
                            // items as the group's total item count; other deal types are offered
                            // to every bucket.
                            if ((type.SeasonPass == false) || (bucket.Items.Count >= group.ItemCount))
                            {
                                foreach (BucketItem item in bucket.Items)
                                {
                                    item.AddToAvailableDeals(type);
                                }
                            }
                        }
                    }
                }

                // Now we create the new deal and try to apply the deal to our list of available items
                if (canApplyDeal)
                {
                    TargetDeal newDeal = new TargetDeal(type, voucherInfo);
                    CreateGroupCombinations(dealIndex, typeIndex, newDeal, buckets, 0);
                }
            }

            // Since we now recursively call AddNewDeal, let's try the next deal type instead
            if (typeIndex != null)
            {
                // Whether or not this type applied, the next type is tried with the same items, so
                // every ordering of types is explored.
                SelectNextDealType(dealIndex, typeIndex);
            }
        }

        private void SelectNextDealType(int dealIndex, int? typeIndex,
            Dictionary<int, int> groupLimits = null)
        {
            if (typeIndex != null)
            {
                // We come here only if we aren't using a voucher

                // If we've just (potentially) applied one of the required limited use deal types
                // then group limits may already be in use (i.e. aren't null)
                if (groupLimits != null)
                {
                    AddNewDeal(dealIndex, typeIndex, groupLimits);
                    return;
                }

                // Move on to the next deal type
                int nextDealIndex = typeIndex.Value + 1;
                // The recursion ends once the index passes the last deal type.
                if (nextDealIndex < m_AvailableDealTypes.Count)
                {
                    AddNewDeal(dealIndex, nextDealIndex, null);
                }
            }
            else
            {
                int nextDealIndex = dealIndex + 1;
                if (nextDealIndex < m_RequiredDeals.Count)
                {
                    // Still some more "required" deal types to apply
                    AddNewDeal(nextDealIndex, null);
                }
                else
                {
                    // Start applying "normal" deal types
                    AddNewDeal(nextDealIndex, 0);
                }
            }
        }

        private bool ValidateLimits(DealType type)
        {
            int limit = 0;

            if (m_DealTypeLimits.ContainsKey(type.Code))
            {
                limit = m_DealTypeLimits[type.Code];
            }

            // A missing or non-positive limit means the type can be applied without limit.
            if (limit <= 0)
            {
                return true;
            }

            int dealCount = 0;
            foreach (TargetDeal deal in m_CurrentDeals)
            {
                // Codes are compared without regard to case, so limits count deals whose codes
                // differ only in case.
                if (String.Equals(deal.Code, type.Code, StringComparison.OrdinalIgnoreCase))
                {
                    dealCount++;
                }
            }
            // Only deals in the chain currently being explored count toward the limit.
            return dealCount < limit;
        }

        private IList<BucketGroup> GetBuckets(DealType type, Dictionary<int, int> groupLimits,
            out bool canApplyDeal)
        {
            // By default we assume can apply the deal (irrespective of the availability of any items)
            canApplyDeal = true;

            // First create the target buckets
            Dictionary<int, BucketGroup> targetGroups = new Dictionary<int, BucketGroup>();
            foreach (Group group in type.Groups)
            {
                BucketGroup entry = new BucketGroup(group, groupLimits);
                targetGroups.Add(group.Id, entry);
            }

            // Check each available item for suitability
            BucketItem ticketUpgradeItem;

            foreach (SourceItem item in m_AvailableItems)
            {
                // Check deal is valid for time of sale
                if (type.VerifyTimeRange(item.TimeOfSale))
                {
                    // Check item is not considered as a discount
                    if (type.AllowDiscountedItems || !item.IsDiscounted)
                    {
                        // Check Concession?/Ticket? Checks
                        if (!(item.PackageItem && ((item.Concession && !type.AllowConcessionsInPackages) || 
                            (item.Ticket && !type.AllowTicketsInPackages))))
                        {
                            ticketUpgradeItem = null;

                            // Check item is in bucket(s) in target group(s)
                            bool itemSharedInComponents = false;
                            foreach (Group group in type.Groups)
                            {
                                // Zero-priced items are left out of value groups because they add
                                // nothing toward the minimum spend.
                                if (!(group.RequireMinimumValue || group.RequireValueMultiple) || (item.SellingPrice != 0))
                                {
                                    OrderItem orderItem = item.ToOrderItem();
                                    Component matchingComponent = group.GetMatchingComponent(orderItem);
                                    if (matchingComponent != null)
                                    {
                                        BucketGroup targetGroup = targetGroups[group.Id];
                                        BucketItem newBucketItem = targetGroup.AddItem(item, matchingComponent, type.SeasonPass, itemSharedInComponents);
                                        if (newBucketItem != null)
                                        {
                                            // When one item matches components in more than one
                                            // group, every bucket entry for it is marked as
                                            // shared.
                                            if (ticketUpgradeItem == null)
                                            {
                                                ticketUpgradeItem = newBucketItem;
                                            }
                                            else
                                            {
                                                ticketUpgradeItem.SharedItem = true;
                                                newBucketItem.SharedItem = true;
                                                itemSharedInComponents = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Check for additional "ticket upgrade" processing
            if (type.TicketUpgrade)
            {
                // Once a group holds any upgraded ticket, its other items are removed; a ticket
                // group still holding a non-upgraded ticket blocks the deal.
                RemoveNonUpgradedTicketUpgrades(targetGroups, ref canApplyDeal);
            }
            else if (type.SeasonPass)
            {
                // Season passes cannot use several components that cover the same products, so
                // only the largest set of equivalent components is kept.
                RemoveNonMaximalSeasonPassComponents(targetGroups);
            }

            List<BucketGroup> result = new List<BucketGroup>(targetGroups.Values);

            // Sort groups that permit shared items by the number of shared items
            foreach (BucketGroup group in result)
            {
                group.SortSharedItems();
            }
            return result;
        }

        private void RemoveNonUpgradedTicketUpgrades(Dictionary<int, BucketGroup> groups,
            ref bool canApplyDeal)
        {
            foreach (BucketGroup group in groups.Values)
            {
                bool hasUpgrade = group.Buckets.Any(bucket => bucket.Items.Any(i => i.TicketUpgrade));

                if (hasUpgrade)
                {
                    foreach (Bucket bucket in group.Buckets)
                    {
                        for (int k = bucket.Items.Count - 1; k >= 0; k--)
                        {
                            if (!bucket.Items[k].TicketUpgrade)
                            {
                                group.RemoveItem(bucket.Items[k]);
                            }
                        }
                    }
                }
                if (group.Buckets.Any(bucket => bucket.Items.Any(i => i.Component.Group.Tickets && !i.TicketUpgrade)))
                {
                    canApplyDeal = false;
                }
            }
        }

        private void RemoveNonMaximalSeasonPassComponents(Dictionary<int, BucketGroup> groups)
        {
            // The array grows by one for each distinct component, and each list holds the bucket
            // items whose components are equivalent.
            List<BucketItem>[] duplicates = new List<BucketItem>[0];

            // If we find multiple components that affect the same products, then the season pass
            // cannot be applied, so we find the maximal set of components that are supplied
            // (those that are supplied with the greatest number of "other" components) and remove
            // those "lesser" components that cannot then be satisfied
            foreach (BucketItem item in (from bucketGroup in groups.Values
                                         from bucket in bucketGroup.Buckets
                                         from item in bucket.Items
                                         select item))
            {
                // See if the source package item is already in the list
                List<BucketItem> dupsList = null;
                foreach (var list in duplicates)
                {
                    Component existingComponent = list[0].Component;
                    if (existingComponent.EquivalentTo(item.Component))
                    {
                        dupsList = list;
                        break;
                    }
                }
                if (dupsList == null)
                {
                    dupsList = new List<BucketItem>();
                    int resizeIndex = duplicates.Length;
                    Array.Resize(ref duplicates, resizeIndex + 1);
                    duplicates[resizeIndex] = dupsList;
                }
                dupsList.Add(item);
            }

            // Now determine which deal to remove
            if (duplicates.Length > 0)
            {
                var list = duplicates[0];
                for (int k = 1; k < duplicates.Length; k++)
                {
                    // The largest list wins; on a tie the earlier list stays and the later one is
                    // removed.
                    if (list.Count < duplicates[k].Count)
                    {
                        // Remove the current list
                        foreach (BucketGroup group in groups.Values)
                        {
                            group.RemoveItems(list);
                        }
                        list = duplicates[k];
                    }
                    else
                    {
                        // Remove this list
                        foreach (BucketGroup group in groups.Values)
                        {
                            group.RemoveItems(duplicates[k]);
                        }
                    }
                }
            }
        }

        private void CreateGroupCombinations(int dealIndex, int? typeIndex, TargetDeal deal,
            IList<BucketGroup> groups, int groupIndex)
        {
            if (groupIndex < groups.Count)
            {
                if (groups[groupIndex].RequireValueMultiple || groups[groupIndex].RequireMinimumValue)
                {
                    // Value group
                    CreateValueGroupCombinations(dealIndex, typeIndex, deal, groups, groupIndex);
                }
                else
                {
                    // Number group
                    CreateItemGroupCombinations(dealIndex, typeIndex, deal, groups, groupIndex);
                }
            }
            else
            {
                // Final step is to ensure that any applied deal will not be applied again
                Dictionary<int, int> groupLimits = new Dictionary<int, int>();
                foreach (BucketGroup group in groups)
                {
                    groupLimits.Add(group.Id, group.QuantityApplied);
                }

                ApplyDeal(dealIndex, typeIndex, deal, groupLimits);
            }
        }

        private void ApplyDeal(int dealIndex, int? typeIndex, TargetDeal deal,
            Dictionary<int, int> groupLimits)
        {
            // Only the deepest deal in a chain stays a leaf; adding a deal below the last one
            // clears that flag, so only a chain that goes no further is scored.
            LinkedListNode<TargetDeal> previousNode = m_CurrentDeals.Last;
            if (previousNode != null)
            {
                previousNode.Value.IsLeaf = false;
            }

            deal.IsLeaf = true;
            m_CurrentDeals.AddLast(deal);

            // Add all source items and remove from available pool
            foreach (TargetItem targetItem in deal.Items)
            {
                if (targetItem.SourceItem != null)
                {
                    // Items taken by this deal leave the pool while deeper deals are searched, and
                    // go back afterwards so that sibling branches see the pool as it was.
                    m_AvailableItems.Remove(targetItem.SourceItem);
                }
            }

            // On to the next deal type, if we aren't finished
            if (m_AvailableItems.Count > 0)
            {
                SelectNextDealType(dealIndex, typeIndex, groupLimits);
            }

            // We can't do anything further with this deal combination
            if (m_CurrentDeals.Last.Value.IsLeaf)
            {
                CompareAndApplyDeals();
            }

            // Clean up
            m_CurrentDeals.RemoveLast();
            foreach (TargetItem targetItem in deal.Items)
            {
                if (targetItem.SourceItem != null)
                {
                    m_AvailableItems.Add(targetItem.SourceItem);
                }
            }
        }

        private void CompareAndApplyDeals()
        {
            // If there are items that aren't in the deal,
            // and the voucher hasn't been used yet, then
            // exit here
            if ((m_NewVoucherInfo != null) && (m_NumberOfItemsUnused < m_AvailableItems.Count))
            {
                return;
            }

            DealTotals totals = new DealTotals();
            CalculateDealTotals(ref totals);

            bool isMandatoryItemSet = false;
            if (m_AllowIncompleteDeals)
            {
                // A set with more mandatory items wins even when it costs more, and one with fewer
                // always loses.
                int mandatoryDiff = totals.MandatoryItemCount - m_CurrentMandatoryItemCount;
                if (mandatoryDiff > 0)
                {
                    // Allow a set deals with more mandatory items, even if it's more expensive
                    // (intentionally excluding the possibility of allowing a deal with less
                    // mandatory items to be applied, even if it's cheaper)
                    isMandatoryItemSet = true;
                }
                else if (mandatoryDiff < 0)
                {
                    // A deal with less mandatory items will always be rejected
                    return;
                }
            }

            if (isMandatoryItemSet || IsCurrentDealSetBetter(ref totals))
            {
                m_CurrentOrderTotal = totals.OrderTotal;
                m_CurrentMandatoryItemCount = totals.MandatoryItemCount;
                m_CurrentSeasonPassCount = totals.SeasonPassCount;
                m_NumberOfItemsUnused = m_AvailableItems.Count;
                m_BestDeals.Clear();
                foreach (TargetDeal deal in m_CurrentDeals)
                {
                    // Cannot modify deals because the recursive calls use the same copies in memory.
                    // At the end all the deals get thrown away regardless.
                    m_BestDeals.Add(deal.Clone());
                }
            }
        }

        private void CalculateDealTotals(ref DealTotals totals)
        {
            totals.OrderTotal = 0;
            totals.MandatoryItemCount = 0;
            totals.SeasonPassCount = 0;
            foreach (TargetDeal deal in m_CurrentDeals)
            {
                foreach (TargetItem targetItem in deal.Items)
                {
                    if (targetItem.SourceItem != null)
                    {
                        // Deal items count at their deal value and unused items at full selling
                        // price, so the total is what the order would cost with this set.
                        totals.OrderTotal += targetItem.Value;
                        if (targetItem.Mandatory)
                        {
                            totals.MandatoryItemCount++;
                        }
                    }
                }
                if (deal.SeasonPass)
                {
                    totals.SeasonPassCount++;
                }
            }
            foreach (SourceItem item in m_AvailableItems)
            {
                totals.OrderTotal += item.SellingPrice;
            }
        }

        private bool IsCurrentDealSetBetter(ref DealTotals totals)
        {
            if (m_CalculationMethod == CalculationMethod.HighestSavings)
            {
                // In the cheapest mode a set replaces the stored one only if it is cheaper, or
                // equally priced with fewer season passes, or if nothing is stored yet.
                if (totals.OrderTotal > m_CurrentOrderTotal)
                {
                    return false;
                }
                else if (totals.OrderTotal == m_CurrentOrderTotal)
                {
                    // If we haven't stored anything yet, save this deal set
                    if (m_BestDeals.Count == 0)
                    {
                        return true;
                    }

                    // If we have an equal total and a lesser number of season
                    // passes, then save this deal set
                    if (totals.SeasonPassCount < m_CurrentSeasonPassCount)
                    {
                        return true;
                    }

                    return false;
                }
            }
            else
            {
                // If the current stored order total doesn't equal the
                // full order total (indicating that we have at least
                // one deal in the stored list) and the total is then
                // beaten by the order total with the current temporary
                // set of deals applied, then we don't want to save this
                // deal set
                if ((m_CurrentOrderTotal != m_FullPrice) &&
                    (totals.OrderTotal < m_CurrentOrderTotal))
                {
                    return false;
                }
            }

            return true;
        }

        private void CreateItemGroupCombinations(int dealIndex, int? typeIndex, TargetDeal deal,
            IList<BucketGroup> groups, int groupIndex)
        {
            DealType type = typeIndex != null ?
                m_AvailableDealTypes[typeIndex.Value] : m_RequiredDeals[dealIndex].DealType;

            BucketGroup sourceGroup = groups[groupIndex];
            Group dbGroup = type.Groups.First(g => g.Id == sourceGroup.Id);

            // If the group isn't required or isn't available, then we can move on without
            // including an item from the source group in the deal combination
            if ((sourceGroup.MinimumQuantityRequired == 0) || m_AllowIncompleteDeals)
            {
                sourceGroup.QuantityApplied = 0;
                CreateGroupCombinations(dealIndex, typeIndex, deal, groups, groupIndex + 1);
            }

            // If this is a season pass, we'll need to double check that the package
            // item and the child in the package are "Season Pass Matched"
            SourceItem seasonPassPackageUpgrade = null;
            if (deal.SeasonPass)
            {
                foreach (TargetItem item in deal.Items)
                {
                    SourceItem sourceItem = item.SourceItem;
                    if ((sourceItem != null) && sourceItem.Ticket)
                    {
                        // The first ticket already in a season pass deal sets which items are
                        // season-pass matched for the rest of the group.
                        seasonPassPackageUpgrade = sourceItem;
                        break;
                    }
                }
            }

            if (sourceGroup.MaximumQuantityAvailable <= 0)
            {
                return;
            }

            int maxItemCount;
            int minItemCount;
            int maxItemsCheckable;

            // Do we allow multiples of the deal with an equal number of targets?
            if (deal.ItemMultiplier != null)
            {
                // Only try to apply this many targets.
                int count = sourceGroup.MinimumQuantityRequired * deal.ItemMultiplier.Value;
                maxItemCount = count;
                minItemCount = count;
                maxItemsCheckable = count;

                // We want to create a target item for each source item we might want to supply.
                // However, since we're looping over this method repeatedly it's probable that
                // subsequent iterations will be able to supply additional items for the group.
                // In other words, in the first candidate might only be able to supply one of
                // the two required sandwiches, but on the second or third combo, we might
                // be able to supply a drink, both sandwiches, and a crisps/chips item.
                // In that latter case, we'd want the deal to have a drink, two sandwiches
                // and a crisps/chips.
                int k = 0;
                while (k < deal.Items.Count)
                {
                    if (deal.Items[k].Group.Id != sourceGroup.Id)
                    {
                        k++;
                    }
                    else if (count > 0)
                    {
                        count--;
                        k++;
                    }
                    else
                    {
                        // Extra targets of this group beyond the count are removed, and missing
                        // ones are added below, so the group ends up with exactly count targets.
                        deal.Items.RemoveAt(k);
                    }
                }
                for (; count > 0; count--)
                {
                    TargetItem newItem = new TargetItem(dbGroup, true);
                    deal.Items.Add(newItem);
                }
            }
            else
            {
                // With no multiplier, the capacities run from the minimum quantity, or 1 if
                // incomplete deals are allowed, up to the smaller of the items held and the
                // quantity still available.
                minItemCount = m_AllowIncompleteDeals ? 1 : Math.Max(1, sourceGroup.MinimumQuantityRequired);
                maxItemCount = Math.Min(sourceGroup.ItemCount, sourceGroup.MaximumQuantityAvailable);
                maxItemsCheckable = sourceGroup.MaximumQuantityAvailable;
            }

            TargetItem[] checkableTargets = new TargetItem[maxItemsCheckable];
            int n = 0;
            foreach (TargetItem item in deal.Items)
            {
                if (n >= checkableTargets.Length)
                {
                    break;
                }
                if (item.Group.Id == sourceGroup.Id)
                {
                    checkableTargets[n++] = item;
                }
            }

            BucketItem[] availableSourceItems = new BucketItem[sourceGroup.ItemCount];

            bool usingPackageItems = false;
            for (int capacity = minItemCount; capacity <= maxItemCount; capacity++)
            {
                int availableItems = 0;
                foreach (Bucket bucket in sourceGroup.Buckets)
                {
                    // Each bucket adds at most capacity items, so the candidate list holds up to
                    // capacity items from each bucket in bucket order.
                    int freeSpace = capacity;
                    foreach (BucketItem bucketItem in bucket.Items)
                    {
                        SourceItem sourceItem = bucketItem.SourceItem;
                        if (!sourceItem.InUse && ValidForDeals(sourceItem, deal))
                        {
                            if (sourceItem.PackageItem)
                            {
                                // Package Items can never be combined with Child Items
                                usingPackageItems = true;
                            }
                            else if ((seasonPassPackageUpgrade != null) &&
                                !seasonPassPackageUpgrade.SeasonPassMatch(sourceItem))
                            {
                                // Items must be "season pass" matched when the deal
                                // requires season passes
                                continue;
                            }

                            if ((freeSpace == capacity) ||
                                (deal.SeasonPass && bucketItem.SharedItem))
                            {
                                // The first item can bypass the check below, and items
                                // that can be shared shouldn't be expected to be next-
                                // to-each-other in the original collection
                                bucketItem.RequiredIndex = null;
                            }
                            else
                            {
                                // Every item after the first in a bucket must directly follow the
                                // previous candidate, so items within a bucket are only taken as a
                                // leading run, which avoids choosing equivalent items in more than
                                // one order.
                                bucketItem.RequiredIndex = availableItems - 1;
                            }

                            availableSourceItems[availableItems++] = bucketItem;
                            if (--freeSpace == 0) break;
                        }
                    }
                }

                if (capacity > availableItems)
                {
                    // We'll break out here, because we'll never have
                    // enough source items to fill the bucket to the
                    // required capacity
                    if (deal.ItemMultiplier != null)
                    {
                        // With a multiplier, whatever items are on hand are attached and the
                        // search goes on as a partial deal, then they are detached again.
                        int itemCount = 0;
                        while (itemCount < availableItems)
                        {
                            BucketItem bucketItem = availableSourceItems[itemCount];
                            checkableTargets[itemCount].AttachOrderItem(bucketItem.SourceItem, bucketItem.Component);
                            itemCount++;
                        }
                        sourceGroup.QuantityApplied = availableItems;
                        CreateGroupCombinations(dealIndex, typeIndex, deal, groups, groupIndex + 1);
                        itemCount = 0;
                        while (itemCount < availableItems)
                        {
                            checkableTargets[itemCount++].DetachOrderItem();
                        }
                    }
                    break;
                }

                // Now we iterate over the sources in capacity sized chunks
                // To calculate the number of iterations we apply the
                // following formula for each of the possible combinations.
                //
                // From http://en.wikipedia.org/wiki/Combination, with slight changes
                // in terminology:
                // SourceCount choose Capacity = (SourceCount!) / (Capacity!(SourceCount - Capacity)!)
                //
                // With SourceCount = 4 and Capacity = 3, the possible combinations
                // of indices in the bit list would be:
                //
                // 1. [0, 1, 2]
                // 2. [0, 1, 3]
                // 3. [0, 2, 3]
                // 4. [1, 2, 3]

                // However, we're going to generate them top-down, with the most expensive
                // source items first, and we also don't care about the order, so the following
                // would be a better way of listing the possibilities.
                //
                // 1. [3, 2, 1]
                // 2. [3, 2, 0]
                // 3. [3, 1, 0]
                // 4. [2, 1, 0]

                // Create some arrays for tracking
                int[] currentIterationIndex = new int[capacity];
                int[] maxIterationValue = new int[capacity];
                for (int k = 0; k < capacity; k++)
                {
                    // Slot k can go as high as availableItems minus capacity plus k, e.g. with 7
                    // items and capacity 4 the last slot runs up to 6 and the first up to 3.
                    maxIterationValue[k] = availableItems - capacity + k;
                    currentIterationIndex[k] = k;
                    BucketItem bucketItem = availableSourceItems[k];
                    checkableTargets[k].AttachOrderItem(bucketItem.SourceItem, bucketItem.Component);
                }

                // We generate combinations top-down, like this (for example):
                //
                // Capacity = 4
                // Available = 7
                //
                // [0, 1, 2, 3]
                // [0, 1, 2, 4]
                // [0, 1, 2, 5]
                // [0, 1, 2, 6]
                // [0, 1, 3, 4]
                // [0, 1, 3, 5]
                // [0, 1, 3, 6]
                // [0, 1, 4, 5]
                // [0, 1, 4, 6]
                // [0, 1, 5, 6]
                // [0, 2, 3, 4]
                // [0, 2, 3, 5]
                // [0, 2, 3, 6]
                // [0, 2, 4, 5]
                // [0, 2, 4, 6]
                // [0, 2, 5, 6]
                // [0, 3, 4, 5]
                // [0, 3, 4, 6]
                // [0, 3, 5, 6]
                // [0, 4, 5, 6]
                // [1, 2, 3, 4]
                // [1, 2, 3, 5]
                // [1, 2, 3, 6]
                // [1, 2, 4, 5]
                // [1, 2, 4, 6]
                // [1, 2, 5, 6]
                // [1, 3, 4, 5]
                // [1, 3, 4, 6]
                // [1, 3, 5, 6]
                // [1, 4, 5, 6]
                // [2, 3, 4, 5]
                // [2, 3, 4, 6]
                // [2, 3, 5, 6]
                // [2, 4, 5, 6]
                // [3, 4, 5, 6]
                //
                // So, we start with the first and last iteration,
                // and then work our way through to find the combinations
                // that produce an affordable set

                // We need at least that many source items to be able to make the deal
                bool isFinalCombination = false;
                while (!isFinalCombination)
                {
                    // Now find a good combination
                    bool isValid = true;
                    for (int j = 0; j < capacity; j++)
                    {
                        BucketItem bucketItem = availableSourceItems[currentIterationIndex[j]];

                        // Check that every index is either required, or keeps going consecutively,
                        // if this item isn't the first.
                        if (bucketItem.RequiredIndex != null)
                        {
                            // An item bound to a required index is valid only when the slot before
                            // it holds exactly that index, so runs inside a bucket stay together.
                            if (j == 0 || currentIterationIndex[j - 1] != bucketItem.RequiredIndex.Value)
                            {
                                isValid = false;
                                break;
                            }
                        }

                        // Check that the items are valid for the deal they're being applied to.
                        // Remember item[j] != item[j-1] because we move across the that index
                        // every time we increment to the next iteration.
                        for (int k = j + 1; k < capacity; k++)
                        {
                            SourceItem sourceItemK = availableSourceItems[currentIterationIndex[k]].SourceItem;
                            if (usingPackageItems && sourceItemK.ParentOrChild(bucketItem.SourceItem))
                            {
                                // Cannot have Package/Child pairs when a Package Item is in use
                                isValid = false;
                                break;
                            }
                            if (deal.SeasonPass && !sourceItemK.SeasonPassMatch(bucketItem.SourceItem))
                            {
                                // Items must be "season pass" matched when the deal
                                // requires season passes
                                isValid = false;
                                break;
                            }
                        }
                        if (!isValid) break;
                    }
                    if (isValid)
                    {
                        // The quantity applied is recorded before going deeper so that the group
                        // limits built at the end reflect this choice.
                        sourceGroup.QuantityApplied = capacity;
                        CreateGroupCombinations(dealIndex, typeIndex, deal, groups, groupIndex + 1);
                    }

                    // Now we need to get the next combination
                    int m = capacity - 1;
                    while (!isFinalCombination)
                    {
                        // This is the next combination in lexicographic order: the rightmost slot
                        // that can still move is advanced and every slot after it is reset to
                        // consecutive indices.
                        if (currentIterationIndex[m] < maxIterationValue[m])
                        {
                            int nextIndex = currentIterationIndex[m] + 1;
                            BucketItem bucketItem = availableSourceItems[nextIndex];
                            currentIterationIndex[m] = nextIndex;
                            checkableTargets[m].AttachOrderItem(bucketItem.SourceItem, bucketItem.Component);
                            if (m < capacity - 1)
                            {
                                for (int k = m + 1; k < capacity; k++)
                                {
                                    // Assign the next ascending sequence of values
                                    nextIndex = currentIterationIndex[k - 1] + 1;
                                    bucketItem = availableSourceItems[nextIndex];
                                    currentIterationIndex[k] = nextIndex;
                                    checkableTargets[k].AttachOrderItem(bucketItem.SourceItem, bucketItem.Component);
                                }
                            }
                            break;
                        }

                        // Stop here - there are no more combinations left
                        isFinalCombination = (m == 0);
                        m--;
                    }
                }

                // Clean up the stored items
                for (int k = 0; k < maxItemsCheckable; k++)
                {
                    checkableTargets[k].DetachOrderItem();
                }
            }
        }

        private void CreateValueGroupCombinations(int dealIndex, int? typeIndex, TargetDeal deal,
            IList<BucketGroup> groups, int groupIndex)
        {
            DealType type = typeIndex != null ?
                m_AvailableDealTypes[typeIndex.Value] : m_RequiredDeals[dealIndex].DealType;
            BucketGroup sourceGroup = groups[groupIndex];
            Group dbGroup = type.Groups.First(g => g.Id == sourceGroup.Id);
            // The multiple is how many whole times the group's value covers the minimum spend,
            // e.g. 25.00 against a minimum of 10.00 gives 2, and 9.99 gives 0.
            int multiple = (int)Math.Floor(sourceGroup.ItemValue / sourceGroup.MinimumValueRequired);
            if (multiple < 1)
            {
                if (m_AllowIncompleteDeals)
                {
                    if (sourceGroup.RequireValueMultiple)
                    {
                        deal.ItemMultiplier = 1;
                    }
                    CreateGroupCombinations(dealIndex, typeIndex, deal, groups, groupIndex + 1);
                }
                return;
            }
            else if (sourceGroup.RequireMinimumValue)
            {
                // A minimum-spend group is satisfied once, whatever the spend, so its multiple is
                // always 1.
                multiple = 1;
            }
            else if (type.LimitPerOrder > 0)
            {
                // A value multiple is capped by the per-order limit, e.g. spend worth 5 multiples
                // with a limit of 2 gives 2.
                multiple = Math.Min(multiple, type.LimitPerOrder);
            }

            decimal minimumValueRequired = sourceGroup.MinimumValueRequired * multiple;
            int requiredItemCount;
            int maximumItemCount;
            CalculateRequiredItemCount(sourceGroup, minimumValueRequired,
                out requiredItemCount, out maximumItemCount);
            TargetItem[] tempTargetItems = new TargetItem[maximumItemCount];
            for (int k = 0; k < maximumItemCount; k++)
            {
                TargetItem tempTarget = new TargetItem(dbGroup, false);
                tempTargetItems[k] = tempTarget;
                if (k < requiredItemCount)
                {
                    deal.Items.Add(tempTarget);
                }
            }

            BucketItem[] availableSourceItems = new BucketItem[sourceGroup.ItemCount];

            for (int capacity = requiredItemCount; capacity <= maximumItemCount; capacity++)
            {
                if (capacity > requiredItemCount)
                {
                    deal.Items.Add(tempTargetItems[capacity - 1]);
                }
                int availableItems = 0;
                bool usingPackageItems = false;
                foreach (Bucket bucket in sourceGroup.Buckets)
                {
                    int freeSpace = capacity;
                    foreach (BucketItem bucketItem in bucket.Items)
                    {
                        SourceItem sourceItem = bucketItem.SourceItem;
                        if (!sourceItem.InUse && ValidForDeals(sourceItem, deal))
                        {
                            if (sourceItem.PackageItem)
                            {
                                // Package Items can never be combined with Child Items
                                usingPackageItems = true;
                            }
                            if (freeSpace == capacity)
                            {
                                // The first item can bypass the check below
                                bucketItem.RequiredIndex = null;
                            }
                            else
                            {
                                bucketItem.RequiredIndex = availableItems - 1;
                            }
                            availableSourceItems[availableItems++] = bucketItem;
                            if (--freeSpace == 0) break;
                        }
                    }
                }

                // Because capacity only grows, once there are too few items no later capacity can
                // succeed, so the loop ends and the cleanup at the end runs.
                if (capacity > availableItems)
                {
                    // We'll break out here, because we'll never have
                    // enough source items to fill the bucket
                    break;
                }

                // Now we iterate over the sources in capacity sized chunks
                // To calculate the number of iterations we apply the
                // following formula for each of the possible combinations.
                //
                // From http://en.wikipedia.org/wiki/Combination, with slight changes
                // in terminology:
                // SourceCount choose Capacity = (SourceCount!) / (Capacity!(SourceCount - Capacity)!)
                //
                // With SourceCount = 4 and Capacity = 3, the possible combinations
                // of indices in the bit list would be:
                //
                // 1. [0, 1, 2]
                // 2. [0, 1, 3]
                // 3. [0, 2, 3]
                // 4. [1, 2, 3]

                // However, we're going to generate them top-down, with the most expensive
                // source items first, and we also don't care about the order, so the following
                // would be a better way of listing the possibilities.
                //
                // 1. [3, 2, 1]
                // 2. [3, 2, 0]
                // 3. [3, 1, 0]
                // 4. [2, 1, 0]

                // Create some arrays for tracking
                int[] currentIterationIndex = new int[capacity];
                int[] maxIterationValue = new int[capacity];
                for (int k = 0; k < capacity; k++)
                {
                    maxIterationValue[k] = availableItems - capacity + k;
                    currentIterationIndex[k] = k;
                    BucketItem sourceItem = availableSourceItems[k];
                    tempTargetItems[k].AttachOrderItem(sourceItem.SourceItem, sourceItem.Component);
                }

                // We generate combinations top-down, like this (for example):
                //
                // Capacity = 4
                // Available = 7
                //
                // [0, 1, 2, 3]
                // [0, 1, 2, 4]
                // [0, 1, 2, 5]
                // [0, 1, 2, 6]
                // [0, 1, 3, 4]
                // [0, 1, 3, 5]
                // [0, 1, 3, 6]
                // [0, 1, 4, 5]
                // [0, 1, 4, 6]
                // [0, 1, 5, 6]
                // [0, 2, 3, 4]
                // [0, 2, 3, 5]
                // [0, 2, 3, 6]
                // [0, 2, 4, 5]
                // [0, 2, 4, 6]
                // [0, 2, 5, 6]
                // [0, 3, 4, 5]
                // [0, 3, 4, 6]
                // [0, 3, 5, 6]
                // [0, 4, 5, 6]
                // [1, 2, 3, 4]
                // [1, 2, 3, 5]
                // [1, 2, 3, 6]
                // [1, 2, 4, 5]
                // [1, 2, 4, 6]
                // [1, 2, 5, 6]
                // [1, 3, 4, 5]
                // [1, 3, 4, 6]
                // [1, 3, 5, 6]
                // [1, 4, 5, 6]
                // [2, 3, 4, 5]
                // [2, 3, 4, 6]
                // [2, 3, 5, 6]
                // [2, 4, 5, 6]
                // [3, 4, 5, 6]
                //
                // So, we start with the first and last iteration,
                // and then work our way through to find the combinations
                // that produce an affordable set

                bool isFinalCombination = false;
                while (!isFinalCombination)
                {
                    // Now find a good combination
                    bool isValid = true;
                    decimal sum = 0;
                    for (int j = 0; j < capacity; j++)
                    {
                        BucketItem bucketItem = availableSourceItems[currentIterationIndex[j]];
                        sum += bucketItem.SourceItem.SellingPrice;

                        // Check that every index is either required, or keeps going consecutively,
                        // if this item isn't the first.
                        if (bucketItem.RequiredIndex != null)
                        {
                            if (j == 0 || currentIterationIndex[j - 1] != bucketItem.RequiredIndex.Value)
                            {
                                isValid = false;
                                break;
                            }
                        }

                        // Check that the items are valid for the deal they're being applied to.
                        // Remember item[j] != item[j-1] because we move across the that index
                        // every time we increment to the next iteration.
                        for (int k = j + 1; k < capacity; k++)
                        {
                            SourceItem sourceItemK = availableSourceItems[currentIterationIndex[k]].SourceItem;
                            if (usingPackageItems)
                            {
                                if (sourceItemK.ParentOrChild(bucketItem.SourceItem))
                                {
                                    // Cannot have Package/Child pairs when a Package Item is in use
                                    isValid = false;
                                    break;
                                }
                            }
                            else if (deal.SeasonPass && !sourceItemK.SeasonPassMatch(bucketItem.SourceItem))
                            {
                                isValid = false;
                                break;
                            }
                        }
                        if (!isValid) break;
                    }
                    // A combination counts only when its selling prices reach the scaled minimum,
                    // e.g. 2 multiples of 10.00 need at least 20.00.
                    if (isValid && sum >= minimumValueRequired)
                    {
                        if (sourceGroup.RequireValueMultiple)
                        {
                            deal.ItemMultiplier = multiple;
                            sourceGroup.QuantityApplied = capacity;
                        }
                        CreateGroupCombinations(dealIndex, typeIndex, deal, groups, groupIndex + 1);
                    }

                    // Now we need to get the next combination
                    int m = capacity - 1;
                    while (!isFinalCombination)
                    {
                        if (currentIterationIndex[m] < maxIterationValue[m])
                        {
                            int nextIndex = currentIterationIndex[m] + 1;
                            BucketItem bucketItem = availableSourceItems[nextIndex];
                            currentIterationIndex[m] = nextIndex;
                            tempTargetItems[m].AttachOrderItem(bucketItem.SourceItem, bucketItem.Component);
                            if (m < capacity - 1)
                            {
                                // Assign the next ascending sequence of values
                                for (int k = m + 1; k < capacity; k++)
                                {
                                    nextIndex = currentIterationIndex[k - 1] + 1;
                                    bucketItem = availableSourceItems[nextIndex];
                                    currentIterationIndex[k] = nextIndex;
                                    tempTargetItems[k].AttachOrderItem(bucketItem.SourceItem, bucketItem.Component);
                                }
                            }
                            break;
                        }

                        // Stop here - there are no more combinations left
                        isFinalCombination = (m == 0);
                        m--;
                    }
                }

                // Free this capacity's items before the next capacity is filled
                for (int k = 0; k < capacity; k++)
                {
                    tempTargetItems[k].DetachOrderItem();
                }
            }

            // Clean up the stored items
            for (int k = 0; k < maximumItemCount; k++)
            {
                TargetItem tempTargetItem = tempTargetItems[k];
                tempTargetItem.DetachOrderItem();
                deal.Items.Remove(tempTargetItem);
            }
        }

        private static void CalculateRequiredItemCount(BucketGroup group, decimal minimumValueRequired,
            out int minimumItemCount, out int maximumItemCount)
        {
            List<BucketItem> tempItems = new List<BucketItem>();
            foreach (Bucket bucket in group.Buckets)
            {
                tempItems.AddRange(bucket.Items);
            }
            // Items are sorted by selling price, most expensive first, so the first prefix that
            // reaches the target gives the fewest items that can make up the value.
            tempItems.Sort((BucketItem a, BucketItem b) => b.SourceItem.SellingPrice.CompareTo(a.SourceItem.SellingPrice));

            minimumItemCount = 0;
            maximumItemCount = 0;

            decimal sum = 0;
            int itemCount = 0;
            for (int k = 0; k < tempItems.Count; k++)
            {
                sum += tempItems[k].SourceItem.SellingPrice;
                // With no item reaching the target, both counts stay zero, so the caller allocates
                // no target items and tries no combinations.
                if (minimumItemCount > 0)
                {
                    if (sum < minimumValueRequired)
                    {
                        itemCount++;
                    }
                    else
                    {
                        // Each time the running sum reaches the target again, the current window
                        // length becomes the maximum and its oldest item is dropped, keeping a
                        // sliding window of cheaper items.
                        maximumItemCount = itemCount;
                        sum -= tempItems[k - maximumItemCount + 1].SourceItem.SellingPrice;
                    }
                }
                else if (sum >= minimumValueRequired)
                {
                    // With prices 8, 5, 3, 2 and a target of 10, the prefix 8+5 first reaches 10,
                    // so at least two items are needed; the window then slides along the sorted
                    // list to look for larger counts.
                    minimumItemCount = k + 1;
                    maximumItemCount = minimumItemCount;
                    itemCount = minimumItemCount;
                    sum -= tempItems[0].SourceItem.SellingPrice;
                }
            }
        }

        private bool ValidForDeals(SourceItem currentItem, TargetDeal currentDeal)
        {
            List<SourceItem> tempItems = new List<SourceItem>();
            // The candidate is checked against items in every deal in the chain and in the current
            // deal, so a package and its child never end up in the same solution.
            tempItems.AddRange(m_CurrentDeals.Cast<TargetDeal>()
                .SelectMany(d => d.Items.Cast<TargetItem>(), (d, i) => new { d, i })
                .Where(a => a.i.SourceItem != null)
                .Select(a => a.i.SourceItem));

            tempItems.AddRange(currentDeal.Items.Cast<TargetItem>()
                .Where(i => (i.SourceItem != null))
                .Select(i => i.SourceItem));

            foreach (SourceItem item in tempItems)
            {
                if (item.ParentOrChild(currentItem))
                    return false;
            }
            return true;
        }
    }
}
