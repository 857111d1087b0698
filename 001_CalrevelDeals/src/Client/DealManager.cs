namespace Calrevel.Deals.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calrevel.Common;
    using Calrevel.Common.FBPriceBook;
    using Calrevel.Deals.Data;
    using Calrevel.Deals.Engine;

    /// <summary>
    /// Provides the client access to the deals.
    /// </summary>
    [Serializable()]
    public class DealManager
    {
        #region Member Variables

        /// <summary>
        /// Order state is not serialised; OnDeserialize rebuilds these as empty collections, so a
        /// deserialised manager keeps only its deal types and the settings properties.
        /// </summary>
        [NonSerialized()]
        private List<OrderItem> m_Items;
        [NonSerialized()]
        private OrderItemCollection m_AvailableItems;

        [NonSerialized()]
        private IList<Deal> m_Deals;
        [NonSerialized()]
        private DealCollection m_ActiveDeals;
        [NonSerialized()]
        private IList<VoucherDealType> m_RequiredDeals;

        /// <summary>
        /// Serialised, unlike the order state, so loaded deal types survive a round trip. It stays
        /// empty until LoadDealTypes runs.
        /// </summary>
        DealTypeCollection m_DealTypes;

        #endregion

        #region Constructors

        public DealManager()
        {
            m_Items = new List<OrderItem>();
            // The collection wraps the same list object, so items added to or removed from m_Items
            // show through AvailableItems without copying.
            m_AvailableItems = new OrderItemCollection(m_Items);

            m_Deals = new List<Deal>();
            // ActiveDeals wraps m_Deals in the same way, so ClearOrder and ApplyDeals must change
            // m_Deals in place rather than replace it.
            m_ActiveDeals = new DealCollection(m_Deals);

            m_RequiredDeals= new List<VoucherDealType>();
            m_DealTypes = new DealTypeCollection(new List<DealType>());
        }

        #endregion

        #region Properties

        /// <summary>
        /// The currency scale used for all money-based calculations.
        /// </summary>
        public Int32 CurrencyScale
        {
            get;
            set;
        }

        /// <summary>
        /// Start of day time as the number of hours since midnight. E.g. 6am = 6, 4pm = 16
        /// </summary>
        public Int32 StartOfDayHours
        {
            get;
            set;
        }

        public CalculationMethod CalculationMethod 
        { 
            get; 
            set; 
        }

        public bool ClientSupportsAutoApply 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Retrieves the list of available deal types.
        /// </summary>
        public DealTypeCollection DealTypes
        {
            get
            {
                return m_DealTypes;
            }
        }

        /// <summary>
        /// Retrieves the list of items available to be purchased.
        /// </summary>
        public OrderItemCollection AvailableItems
        {
            get
            {
                return m_AvailableItems;
            }
        }

        /// <summary>
        /// Retrieves the list of applicable deals.
        /// </summary>
        public DealCollection ActiveDeals
        {
            get
            {
                return m_ActiveDeals;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Populates the collection of deal types. The reader is expected to return two result sets:
        ///     1) the collection of deal types (including ticket type definitions for any season pass deals).
        ///     2) a complete collection of the individual deal components (for all available deals).
        /// </summary>
        /// <param name="reader">Data reader containing an envelope of result sets as described.</param>
        public void LoadDealTypes(System.Data.IDataReader reader, clsPriceBook priceBook)
        {
            // Needs to straddle two result sets...
            using (DataReader dataReader = new DataReader(reader, false))
            {
                // A mapping of the deals by code
                Dictionary<String, DealType> deals = new Dictionary<String, DealType>();
                // A temporary container for the groups in all deals
                Dictionary<String, List<Group>> groupIndex = new Dictionary<String, List<Group>>();
                // A mapping of ticket type lists by deal code (to avoid unnecessary list generation)
                Dictionary<String, List<TicketType>> tickets = new Dictionary<String, List<TicketType>>();

                // Retrieve the deal details and the ticket types (where necessary)
                while (dataReader.Read())
                {
                    // Each deal type gets its own groups and ticket lists. The ticket list is
                    // filled from the second result set and the group list from the third, after
                    // the DealType holds a reference to them.
                    List<Group> dealGroups = new List<Group>();
                    List<TicketType> ticketsFromDb = new List<TicketType>();
                    DealType deal = new DealType(dataReader, ticketsFromDb, dealGroups);

                    // Only season pass and ticket upgrade deals collect ticket types. Rows in the
                    // second result set for any other deal code are skipped.
                    if (deal.SeasonPass || deal.TicketUpgrade)
                    {
                        // Dictionary.Add throws on a duplicate deal code, so the first result set
                        // must return each code only once.
                        tickets.Add(deal.Code, ticketsFromDb);
                    }

                    deals.Add(deal.Code, deal);
                    groupIndex.Add(deal.Code, dealGroups);
                }

                // Retrieve the ticket type details
                if (!dataReader.NextResult())
                {
                    // A missing result set is an error even when no deal needs ticket types,
                    // because the component set that follows it is mandatory.
                    throw new System.Data.DataException("Unable to retrieve season pass ticket types");
                }

                while(dataReader.Read())
                {
                    String code = dataReader.GetString("PromotionH_strCode");

                    if (tickets.ContainsKey(code))
                    {
                        tickets[code].Add(new TicketType(dataReader));
                    }
                }

                // Retrieve the deal components
                if (!dataReader.NextResult())
                {
                    throw new System.Data.DataException("Unable to retrieve deal components");
                }

                // Components arrive one row per component with the group columns repeated on each
                // row. The first row for a group id creates the Group and later rows only append
                // to its list.
                Dictionary<Int32, Group> groups = new Dictionary<Int32, Group>();
                Dictionary<Int32, List<Component>> lists = new Dictionary<Int32, List<Component>>();

                while (dataReader.Read())
                {
                    Int32 groupId = dataReader.GetInt32("PromotionDG_intID");

                    List<Component> dataList;

                    // We may have already retrieved the parent group details
                    if (lists.ContainsKey(groupId))
                    {
                        dataList = lists[groupId];
                    }
                    else
                    {
                        // Only process components for deals that are in the list of known deals...
                        String dealCode = dataReader.GetString("PromotionH_strCode");

                        // Components whose deal code was not in the first result set are dropped.
                        // Their group id is never put in lists, so every such row is re-checked
                        // here.
                        if (!groupIndex.ContainsKey(dealCode))
                        {
                            // We don't know about this deal...
                            continue;
                        }

                        dataList = new List<Component>();
                        lists.Add(groupId, dataList);

                        Group group = new Group(dataReader, deals[dealCode], dataList);
                        groups.Add(group.Id, group);
                        groupIndex[dealCode].Add(group);
                    }

                    Int32 itemId = dataReader.GetInt32("PromotionD_intID");

                    // A non-zero PromotionD_intID marks a concession component; zero marks a
                    // ticket component.
                    if (itemId != 0)
                    {
                        dataList.Add(new ConcessionComponent(dataReader, groups[groupId], priceBook));
                    }
                    else
                    {
                        dataList.Add(new TicketComponent(dataReader, groups[groupId]));
                    }
                }

                // Deal types without groups are dropped, and so are season passes without ticket
                // types. For example, a season pass whose ticket rows all failed to load never
                // reaches DealTypes.
                var definedDealTypes = new List<DealType>(from d in deals.Values
                                                          where d.Groups.Count > 0 && (!d.SeasonPass || d.TicketTypes.Count > 0) // Need ticket type details for season passes...
                                                          select d);

                // LoadComplete runs only after all three result sets have been read, so each deal
                // type sees its complete groups and ticket types.
                definedDealTypes.Execute(d => d.LoadComplete(this));

                m_DealTypes = new DealTypeCollection(definedDealTypes);
            }
        }

        /// <summary>
        /// Adds the specified item to the order being processed and recalculates the applicable deals.
        /// </summary>
        /// <remarks>
        /// Note that any item that has been discounted due to a deal will be modified, thereby rendering any existing references to the item invalid.
        /// </remarks>
        /// <param name="item">Item to add <see cref="OrderItem"/>.</param>
        /// <param name="applyDeals">Indicate whether the deals should be applied or not.</param>
        /// <returns>True if the item could be added; otherwise false</returns>
        public Boolean AddItem(OrderItem item, Boolean applyDeals = true)
        {
            // Duplicate detection uses List.Contains, which relies on OrderItem equality. Adding
            // the same item again returns false and does not trigger a recalculation.
            if ((item == null) || m_Items.Contains(item))
            {
                // Don't duplicate items...
                return false;
            }

            // We don't know how likely they are to add items out of the natural sort order.
            // It seems more likely that they will be appended, however.
            m_Items.Add(item);

            if (applyDeals)
            {
                // Sorting happens only when deals are applied. Callers that pass applyDeals false
                // must sort before relying on order, as AddItems, FulfillDeal and
                // ApplyExistingDeals do.
                m_Items.Sort();
                ApplyDeals(false, false);
            }

            return true;
        }

        /// <summary>
        /// Adds the collection of items to the client order.
        /// </summary>
        /// <param name="items">Items to be added.</param>
        public void AddItems(IEnumerable<OrderItem> items, Boolean applyDeals = true)
        {
            Boolean reapplyDeals = false;

            foreach (OrderItem item in items)
            {
                // Each item is added without recalculating, then the whole batch is sorted and
                // applied once. If nothing new was added, the deals are left untouched.
                if (AddItem(item, false))
                {
                    reapplyDeals = applyDeals;
                }
            }

            if (reapplyDeals)
            {
                m_Items.Sort();
                ApplyDeals(false, false);
            }
        }

        /// <summary>
        /// Removes the item from the collection of items.
        /// </summary>
        /// <param name="item">Item to remove <see cref="OrderItem"/>.</param>
        public void RemoveItem(OrderItem item)
        {
            if(item != null)
            {
                RemoveItems(
                    new OrderItem[] { item },
                    true
                );
            }
        }

        public void RemoveItems(IEnumerable<OrderItem> items, Boolean applyDeals)
        {
            bool reapplyDeals = false;

            foreach (OrderItem clientItem in items)
            {
                if (clientItem == null)
                {
                    continue;
                }

                // Matches by Equals rather than by reference, so the caller may pass an equal
                // copy. The instance actually held in the order is the one revoked and removed.
                OrderItem item = m_Items.FirstOrDefault(i => clientItem.Equals(i));

                if (item != null)
                {
                    // The deal is revoked before the item is removed, so that any discount on the
                    // item is undone while it is still part of the order.
                    item.RevokeDeal();

                    if (m_Items.Remove(item))
                    {
                        reapplyDeals = applyDeals;
                    }
                }
            }

            // When the last item goes, ClearOrder(false) drops the deals and required vouchers
            // without revoking them. The items are already gone, so ApplyDeals then returns early.
            if (m_Items.Count == 0)
            {
                ClearOrder(false);
            }

            if (reapplyDeals)
            {
                ApplyDeals(false, false);
            }
        }

        public void ReapplyDeals(Boolean compareExistingDeals = false)
        {
            ApplyDeals(compareExistingDeals, false);
        }

        public void ReapplyDeals(Boolean compareExistingDeals, Boolean updateItems)
        {
            ApplyDeals(compareExistingDeals, updateItems);
        }

        /// <summary>
        /// Removes all the order items and active deals.
        /// </summary>
        /// <param name="revokeDeals">
        /// Determines whether any active deals should be revoked before clearing the collection
        /// or removed cleanly without adjusting the item prices in any way.
        /// </param>
        public void ClearOrder(Boolean revokeDeals = false)
        {
            if (revokeDeals)
            {
                // Revoking one deal at a time from the front means each Revoke runs while the deal
                // is still listed in ActiveDeals.
                while (m_Deals.Count > 0)
                {
                    m_Deals[0].Revoke();
                    m_Deals.RemoveAt(0);
                }
            }

            m_Items.Clear();
            // Required voucher deals are also cleared, so vouchers do not carry over to the next
            // order.
            m_RequiredDeals.Clear();
            m_Deals.Clear();
        }

        /// <summary>
        /// Forces the processing and activation of the supplied deal (if the voucher and required deal are valid).
        /// </summary>
        /// <param name="dealType">DealType to apply to the client order.</param>
        /// <param name="voucherInfo">Voucher that is required by the deal (if applicable); otherwise null.</param>
        /// <param name="requiredItem">Item that is required to trigger the deal (if applicable); otherwise null.</param>
        /// <param name="useExistingItems">Boolean value indicating whether existing items should be used to provide components
        /// or new items forced for deal fulfilment - this is only relevant if a voucher is supplied.</param>
        /// <returns>A deal object reflecting the active deal that has been processed.</returns>
        public Deal CreateDeal(DealType dealType, VoucherInfo voucherInfo = null, OrderItem requiredItem = null, Boolean useExistingItems = true)
        {
            DealCreationData data = new DealCreationData()
            {
                VoucherInfo = voucherInfo,
                RequiredItem = requiredItem,
                UseExistingItems = useExistingItems
            };

            return CreateDeal(dealType, data, null);
        }

        /// <summary>
        /// Forces the processing and activation of the supplied deal (if the voucher and required deal are valid).
        /// </summary>
        /// <param name="dealType">DealType to apply to the client order.</param>
        /// <param name="data">Creation details: the voucher, the required item and whether existing items should be used.</param>
        /// <param name="result">Receives the outcome of the deal creation (if supplied); otherwise null.</param>
        /// <returns>A deal object reflecting the active deal that has been processed.</returns>
        public Deal CreateDeal(DealType dealType, DealCreationData data, DealCreationResult result)
        {
            // Deal types that are unavailable or rejected by the ValidateDeal handler yield null,
            // not an exception. A QuantityAvailable of zero or less also yields null.
            if (!dealType.Available)
            {
                return null;
            }

            ValidateDealEventArgs validateArgs = new ValidateDealEventArgs(dealType);

            OnValidateDeal(validateArgs);

            if (!validateArgs.Valid)
            {
                return null;
            }

            if (validateArgs.QuantityAvailable.HasValue && (validateArgs.QuantityAvailable.Value < 1))
            {
                return null;
            }

            // The deal type to apply and the number of deals requested...
            List<DealType> dealTypes = new List<DealType>();
            Dictionary<String, Int32> limits = new Dictionary<string, int>();

            dealTypes.Add(dealType);
            // A direct request always gets a limit of 1, whatever QuantityAvailable or
            // LimitPerOrder would allow.
            limits.Add(dealType.Code, 1); // Only ever allow one deal to be created for a directly applied deal/voucher

            // Generate the items to calculate against...
            List<OrderItem> items = new List<OrderItem>(m_Items.Count);

            if (data.UseExistingItems)
            {
                foreach (OrderItem item in m_Items)
                {
                    // Don't re-use items that are part of deals unless they are part of other vouchers
                    Component component = item.Component;

                    // Items with no component are always offered. Items already in a deal are
                    // offered only when a voucher is being applied and their current deal does not
                    // itself need a voucher, so voucher deals never take items from each other.
                    if ((component == null) || ((data.VoucherInfo != null) && !component.Group.DealType.RequireVoucher))
                    {
                        items.Add(item);
                    }
                }
            }

            // The required item may not be in the order yet, or may have been filtered out above.
            // Either way it is added to the candidate items so the engine can use it.
            if ((data.RequiredItem != null) && !items.Contains(data.RequiredItem))
            {
                // The required item may not have been in the order yet...
                items.Add(data.RequiredItem);
            }

            DealEngine engine = new DealEngine(this, dealTypes, limits, items);
            // Incomplete deals are allowed here so the deal can be finished later through
            // FulfillDeal.
            data.AllowIncompleteDeals = true;

            // Override any existing deals...

            IList<Deal> deals = engine.CreateDeals(new VoucherDealType[0], data.VoucherInfo, data, result);

            // No deal is registered in m_Deals here. The returned deal is left for the caller to
            // apply.
            if (deals.Count == 0)
            {
                return null;
            }

            deals[0].VoucherInfo = data.VoucherInfo;

            return deals[0];
        }

        /// <summary>
        /// Looks for any deals that could apply on the supplied items. 
        /// </summary>
        /// <param name="deal">Deal that has already been applied but requires other items to be fulfilled.</param>
        /// <returns>True if the deal is fulfilled (or could be fulfilled); otherwise false</returns>
        public Boolean FulfillDeal(Deal deal)
        {
            return FulfillDeal(deal, false);
        }

        /// <summary>
        /// Looks for any deals that could apply on the supplied items. 
        /// </summary>
        /// <param name="deal">Deal that has already been applied but requires other items to be fulfilled.</param>
        /// <param name="zeroValueOnly">Indicates whether only zero value components may be selected to fulfil the deal.</param>
        /// <returns>True if the deal is fulfilled (or could be fulfilled); otherwise false</returns>
        public Boolean FulfillDeal(Deal deal, Boolean zeroValueOnly)
        {
            // Savings for each unfilled group must be known before DetermineMissingItems runs,
            // because it reads MaximumSavings.Value and throws if no value was supplied.
            RequestAllGroupSavings(deal.Items);

            decimal currentSavings;
            decimal maximumFutureSavings;

            Dictionary<Int32, NewItemEventArgs> missingItems = DetermineMissingItems(deal, zeroValueOnly, out currentSavings, out maximumFutureSavings);

            if (missingItems.Count == 0)
            {
                return true;
            }

            // Will contain all the items to be added to the order
            SaleItem[] newItems = new SaleItem[0];
            Int32 count = 0;

            foreach (Item item in deal.Items)
            {
                if (item.OrderItem != null)
                {
                    // We already know about this one...
                    continue;
                }

                // Items that share a group also share one event args object, which tracks how many
                // more selections that group needs.
                NewItemEventArgs args = missingItems[item.Group.Id];

                if (args.SelectionComplete || args.QuantityRequired <= 0)
                {
                    // Either the selection has been cancelled OR fulfilled...
                    continue;
                }

                args.SetMandatory(item.Mandatory);

                // Savings are passed negated as a minimum. An optional slot can only offset what
                // the deal already saves, for example -4.50 when 4.50 has been saved so far.
                if (!item.Mandatory)
                {
                    // The deal can never reach it's full potential so limit the savings as far as possible
                    args.SetMinimumSavings(-currentSavings);
                }
                else
                {
                    // The maximum savings available has been enough to at least warrant the deal...
                    maximumFutureSavings -= item.Group.MaximumSavings.Value;
                    args.SetMinimumSavings(-(maximumFutureSavings + currentSavings));
                }

                if (item.Group.Tickets)
                {
                    OnSelectNewTicket(args);
                }
                else
                {
                    OnSelectNewConcession(args);
                }

                // A cancelled or incomplete selection fails the whole fulfilment only for a
                // mandatory slot. For an optional slot it just closes that group's selection.
                if (args.Cancel || (args.SaleItem == null) || (args.SaleComponent == null))
                {
                    if(item.Mandatory)
                    {
                        return false;
                    }

                    args.SelectionComplete = true;
                    continue;
                }

                // Picking a non-zero-value component in zero-value-only mode aborts fulfilment.
                // Items already chosen are discarded, since they have not been added yet.
                if(zeroValueOnly && !args.SaleComponent.ZeroValue)
                {
                    return false;
                }

                // The client has selected an item...
                args.QuantityRequired -= 1;

                SaleItem newItem = new SaleItem();
                newItem.Component = args.SaleComponent;
                newItem.Value = args.SaleValue;
                newItem.Parameter = args.SaleItem;

                Array.Resize<SaleItem>(ref newItems, ++count);
                newItems[count - 1] = newItem;

                // The running savings include this selection, so later slots get a tighter minimum
                // savings bound.
                Decimal discountedValue = args.SaleComponent.GetDiscountedValue(args.SaleValue, CurrencyScale);

                currentSavings += (args.SaleValue - discountedValue);
            }

            // Does the user need to add any new items...
            if (count > 0)
            {
                // The client must add an order item for every selected sale item. If any are
                // missing, or the event is cancelled, nothing is added and fulfilment fails.
                IList<OrderItem> orderItems = AddAllNewItems(newItems, deal);

                if (orderItems == null)
                {
                    return false;
                }

                foreach (OrderItem orderItem in orderItems)
                {
                    // Items are added without re-applying deals, so the deal being fulfilled is
                    // not recalculated away while it is being completed.
                    AddItem(orderItem, false);
                }

                m_Items.Sort();
            }

            return true;
        }

        /// <summary>
        /// Adds the completed deal to the list of deals that are completed and require vouchers.
        /// </summary>
        /// <param name="dealType">DealType associated with the voucher.</param>
        /// <param name="voucherInfo">VoucherInfo that should be applied to the completed deal</param>
        public void AddRequiredDeal(DealType dealType, VoucherInfo voucherInfo)
        {
            m_RequiredDeals.Add(new VoucherDealType(dealType, voucherInfo));
        }

        /// <summary>
        /// Removes the voucher required to activate the supplied deal.
        /// </summary>
        /// <param name="deal">Deal to remove from the required deals (determined using voucher information).</param>
        public Boolean RemoveRequiredDeal(Deal deal)
        {
            VoucherInfo info = deal.VoucherInfo;

            if (info == null)
            {
                return false;
            }

            foreach (VoucherDealType type in m_RequiredDeals)
            {
                VoucherInfo candidate = type.VoucherInfo;

                if ((candidate == null) || (info.SequenceNumber != candidate.SequenceNumber))
                {
                    continue;
                }

                return m_RequiredDeals.Remove(type);
            }

            return false;
        }

        /// <summary>
        /// Provides a context that allows clients to generate valid items.
        /// </summary>
        /// <returns>ManualEntryContext object containing the collection of items.</returns>
        public ManualEntryContext CreateManualEntryContext()
        {
            return new ManualEntryContext(this);
        }

        /// <summary>
        /// The price range that would be produced if the supplied deal were to be applied to the supplied selection of items.
        /// </summary>
        /// <param name="dealType">DealType to be applied to the selected items.</param>
        /// <param name="items">Collection of items that would be part of the supplied deal.</param>
        /// <param name="minimumPrice">Minimum price that the selection would save if the deal were applied.</param>
        /// <param name="maximumPrice">Maximum price that the selection would save if the deal were applied.</param>
        public void GetPriceRange(DealType dealType, IEnumerable<ClientData> items, out decimal minimumPrice, out decimal maximumPrice)
        {
            decimal? minimum = null;
            decimal? maximum = null;

            if (dealType.SeasonPass)
            {
                foreach (ClientData item in items)
                {
                    // Season passes apply to any ticket type...
                    TicketData data = item as TicketData;

                    if (data == null)
                    {
                        continue;
                    }

                    foreach (TicketType type in dealType.TicketTypes)
                    {
                        if (!data.IsMatch(type))
                        {
                            continue;
                        }

                        // Need the total price covered for each group...
                        decimal total = 0.0M;
                        decimal max = 0.0M;
                        decimal discount = type.GetDiscountedValue(data.SellingPrice, CurrencyScale);

                        foreach (Group group in dealType.Groups)
                        {
                            total += ((Decimal)group.MinimumQuantityRequired * discount);
                            max += ((Decimal)group.MaximumQuantityAvailable * discount);
                        }

                        // Int32.MaxValue and Int32.MinValue stand in for an unset minimum or
                        // maximum. The first matching ticket always replaces them.
                        minimum = Math.Min(total, minimum ?? Int32.MaxValue);
                        maximum = Math.Max(max, maximum ?? Int32.MinValue);

                        // Only the first ticket type that matches each ticket is priced.
                        break;
                    }
                }
            }
            else
            {
                foreach (Group group in dealType.Groups)
                {
                    decimal? groupMinimum = null;
                    decimal? groupMaximum = null;

                    //// Different groups to many items to ONE item, all conditions mus be satisfied...
                    foreach (ClientData item in items)
                    {
                        // Need one item to match the criteria...
                        Component component = group.GetMatchingComponent(item);

                        if (component == null)
                        {
                            continue;
                        }

                        decimal total;
                        decimal max;
                        decimal discount = component.GetDiscountedValue(item.SellingPrice, CurrencyScale);

                        if (group.RequireMinimumValue)
                        {
                            // A zero discounted value would divide by zero in the quantity
                            // calculation below, so such components are skipped.
                            if (discount <= 0.0M)
                            {
                                // Should NEVER happen...
                                continue;
                            }

                            // Min/max value conditions
                            Int32 quantity = Convert.ToInt32(Math.Ceiling(group.MinimumValueRequired / discount));

                            // Sets both min & max to the same value...
                            total = (Decimal)quantity * discount;
                            max = total;
                        }
                        else
                        {
                            // Min/max quantity, round up to the number of items and verify against the maximum
                            total = (group.MinimumQuantityRequired > 0 ? (Decimal)group.MinimumQuantityRequired * discount : 0.0M);
                            max = (Decimal)group.MaximumQuantityAvailable * discount;
                        }

                        // The best and worst priced candidates are kept separately for each group,
                        // across every item the group matches.
                        groupMinimum = Math.Min(total, groupMinimum ?? Int32.MaxValue);
                        groupMaximum = Math.Max(max, groupMaximum ?? Int32.MinValue);
                    }

                    // Every group needs at least one matching item. If any group has none, the
                    // whole range falls back to 0 and 0.
                    if (groupMinimum.HasValue && groupMaximum.HasValue)
                    {
                        // Chances are that we now know about two types of groups...
                        minimum = (groupMinimum + (minimum ?? 0.0M));
                        maximum = (groupMaximum + (maximum ?? 0.0M));
                    }
                    else
                    {
                        // One of teh groups could not be fulfilled, so nullify the results
                        minimum = null;
                        maximum = null;

                        break;
                    }
                }
            }

            minimumPrice = minimum ?? 0.0m;
            maximumPrice = maximum ?? 0.0m;
        }

        #endregion

        #region Event Support

        /// <summary>
        /// Event that can be handled to allow the client to determine whether limits exist on how often 
        /// a deal type can be applied to the current client order. E.g. promotional restrictions.
        /// </summary>
        public event EventHandler<ValidateDealEventArgs> ValidateDeal;

        private void OnValidateDeal(ValidateDealEventArgs e)
        {
            if (ValidateDeal != null)
            {
                ValidateDeal(this, e);
            }
        }

        /// <summary>
        /// Event that is raised to notify the client that the order has been modified in some way. E.g. amounts have been adjusted.
        /// </summary>
        public event EventHandler DealsApplied;

        private void OnDealsApplied(EventArgs e)
        {
            if (DealsApplied != null)
            {
                DealsApplied(this, e);
            }
        }

        /// <summary>
        /// Event that is raised if the maximum and minimum group savings cannot be determined automatically.
        /// </summary>
        public event EventHandler<RequestGroupSavingsEventArgs> RequestGroupSavings;

        private void OnRequestGroupSavings(RequestGroupSavingsEventArgs e)
        {
            if (RequestGroupSavings != null)
            {
                RequestGroupSavings(this, e);
            }
        }

        /// <summary>
        /// Event that is raised to notify the client that a concession item is required to complete a deal.
        /// </summary>
        public event EventHandler<NewItemEventArgs> SelectNewConcession;

        private void OnSelectNewConcession(NewItemEventArgs e)
        {
            if(SelectNewConcession != null)
            {
                SelectNewConcession(this, e);
            }
        }

        /// <summary>
        /// Event that is raised to notify the client that a ticket item is required to complete a deal.
        /// </summary>
        public event EventHandler<NewItemEventArgs> SelectNewTicket;

        private void OnSelectNewTicket(NewItemEventArgs e)
        {
            if (SelectNewTicket != null)
            {
                SelectNewTicket(this, e);
            }
        }

        /// <summary>
        /// Event that is raised after the order has been modified and any items need to be added.
        /// </summary>
        public event EventHandler<AddNewItemEventArgs> AddNewItems;

        private void OnAddNewItems(AddNewItemEventArgs e)
        {
            if (AddNewItems != null)
            {
                AddNewItems(this, e);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Applies all possible deal combinations to the current collection of items.
        /// </summary>
        /// <param name="compareExistingDeals">Indicate whether the deals should only be applied IF they lead to a bigger saving.</param>
        /// <param name="updateItems">Indicates whether the Item being used needs to update it ts data.</param>
        private void ApplyDeals(bool compareExistingDeals, bool updateItems)
        {
            // Important to note that this does NOT initiate the deals
            if (m_DealTypes.Count == 0 || m_Items.Count == 0)
            {
                // Not available...
                return;
            }

            foreach (OrderItem item in m_Items)
            {
                // Available deals are cleared up front, so an exit because no deal type is valid
                // leaves the items with no available deals.
                item.ClearAvailableDeals();
                if (updateItems)
                {
                    item.UpdateItem();
                }
            }
            
            Dictionary<String, Int32> limits = new Dictionary<string, int>();
            IList<DealType> dealTypes;

            // Ensure that the deals are available and that the restrictions are avoided before applying any deals...
            if ((dealTypes = RetrieveValidDealTypes(m_DealTypes, limits)).Count == 0)
            {
                return;
            }

            DealEngine engine = new DealEngine(this, dealTypes, limits, m_Items);
            // Required voucher deals are passed to the engine on every recalculation, so completed
            // voucher deals get rebuilt each time.
            IList<Deal> newDeals = engine.CreateDeals(m_RequiredDeals, null, null, null);

            // Do we need to compare the deals???
            if (compareExistingDeals)
            {
                // What has been saved already???
                decimal existingSavings = m_Deals
                    .SelectMany(deal => deal.Items, (deal, item) => item.OriginalValue - item.Value)
                    .Sum();

                // What will be saved if we replace the existing deals...
                decimal potentialSavings = newDeals
                    .SelectMany(deal => deal.Items, (deal, item) => item.OriginalValue - item.Value)
                    .Sum();

                // Do we need to replace the existing deals...
                if (potentialSavings <= existingSavings)
                {
                    return; // No need to go any further...
                }
            }

            // Existing deals are revoked before the new ones are applied, so item prices start
            // from undiscounted values.
            while (m_Deals.Count > 0)
            {
                m_Deals[0].Revoke();
                m_Deals.RemoveAt(0);
            }

            if (newDeals.Count > 0)
            {
                foreach (Deal deal in newDeals)
                {
                    deal.Apply(true);
                    m_Deals.Add(deal);

                    // We need to ensure no more deals of this type are created...
                    if (limits.ContainsKey(deal.Code))
                    {
                        // Each applied deal uses up one unit of its limit. A type that reaches
                        // zero or below is then removed from every item's available deals.
                        limits[deal.Code]--;
                    }
                }

                IEnumerable<String> revoke = from pair in limits where pair.Value <= 0 select pair.Key;

                if (revoke.Any())
                {
                    foreach (OrderItem item in m_Items)
                    {
                        item.RemoveFromAvailableDeals(revoke);
                    }
                }

                // DealsApplied is raised only when at least one new deal was created. Revoking
                // every deal with none to replace them raises no event.
                OnDealsApplied(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Retrieves the collection of deal types that can still be applied to the current AND future order items.
        /// </summary>
        /// <param name="deals">DealTypeCollection of all possible deals.</param>
        /// <param name="limits">A collection of limits on how many times the deal can be applied to the order.</param>
        /// <returns>The collection of valid deal types.</returns>
        private IList<DealType> RetrieveValidDealTypes(DealTypeCollection deals, Dictionary<String, Int32> limits)
        {
            List<DealType> validDeals = new List<DealType>();

            // The deals argument is not read; the loop always walks m_DealTypes.
            foreach (DealType type in m_DealTypes)
            {
                // Should already have been validated, but just to be sure...
                if (!type.Available)
                {
                    continue;
                }

                // Is it in the restricted deal list...
                ValidateDealEventArgs args = new ValidateDealEventArgs(type);

                OnValidateDeal(args);

                if (!args.Valid)
                {
                    continue;
                }

                validDeals.Add(type);

                if (args.QuantityAvailable != null)
                {
                    Int32 currentLimit = args.QuantityAvailable.Value;

                    // Value-multiple deal types are capped at one per order. Otherwise the smaller
                    // of the handler's quantity and LimitPerOrder is used, for example min(3, 2) =
                    // 2.
                    if (type.RequiresValueMultiple)
                    {
                        // Only ever allow one...
                        currentLimit = Math.Min(currentLimit, 1);
                    }
                    else if (type.LimitPerOrder > 0)
                    {
                        // Already limited in some way
                        currentLimit = Math.Min(currentLimit, type.LimitPerOrder);
                    }

                    // A deal type with no handler quantity and no limit of its own gets no entry,
                    // meaning it is unlimited. A code that appears twice would throw here.
                    limits.Add(type.Code, currentLimit);
                }
                else if (type.RequiresValueMultiple)
                {
                    // Only ever allow one...
                    limits.Add(type.Code, 1);
                }
                else if (type.LimitPerOrder > 0)
                {
                    limits.Add(type.Code, type.LimitPerOrder);
                }
                // Else no limits...
            }

            return validDeals;
        }

        private void RequestAllGroupSavings(IEnumerable<Item> items)
        {
            // Defer the determination of the savings limits if possible
            foreach (Item item in items)
            {
                if (item.OrderItem != null)
                {
                    continue;
                }

                Group group = item.Group;

                if (group.MinimumSavings.HasValue && group.MaximumSavings.HasValue)
                {
                    continue;
                }

                RequestGroupSavingsEventArgs args = new RequestGroupSavingsEventArgs(group);
                OnRequestGroupSavings(args);

                // The handler's answers overwrite the values on the shared Group, so the savings
                // are cached for every later deal that uses that group.
                group.MinimumSavings = args.MinimumSavings;
                group.MaximumSavings = args.MaximumSavings;
            }
        }

        private Dictionary<Int32, NewItemEventArgs> DetermineMissingItems(Deal deal, Boolean zeroValueOnly, out decimal currentSavings, out decimal maximumFutureSavings)
        {
            currentSavings = 0.0M;
            maximumFutureSavings = 0.0M;

            Dictionary<Int32, NewItemEventArgs> missingItems = new Dictionary<Int32, NewItemEventArgs>();

            foreach (Item item in deal.Items)
            {
                if (item.OrderItem != null)
                {
                    currentSavings += (item.OriginalValue - item.Value);
                    continue;
                }

                Group group = item.Group;
                NewItemEventArgs args;

                if (!missingItems.TryGetValue(group.Id, out args))
                {
                    args = new NewItemEventArgs(deal, zeroValueOnly, group);
                    missingItems.Add(group.Id, args);
                }

                if (item.Mandatory)
                {
                    args.QuantityRequired += 1;
                    // Mandatory slots count towards the maximum future savings. Optional ones add
                    // one selection only if some component in the group gives a discount.
                    maximumFutureSavings += group.MaximumSavings.Value;
                }
                else
                {
                    foreach (Component component in group.Components)
                    {
                        if (component.DiscountType != DeductionType.None)
                        {
                            args.QuantityRequired += 1;
                            break;
                        }
                    }
                }
            }

            return missingItems;
        }

        /// <summary>
        /// Give the client a chance to add additional items to the order before re-parsing.
        /// </summary>
        /// <param name="items">The new items required by the deal.</param>
        /// <param name="deal">The deal that requires the new items.</param>
        /// <returns>The order items added by the client, or null if they were cancelled or incomplete.</returns>
        private IList<OrderItem> AddAllNewItems(SaleItem[] items, Deal deal)
        {
            AddNewItemEventArgs args = new AddNewItemEventArgs(items, deal, deal.VoucherInfo);

            OnAddNewItems(args);

            // The client must return at least as many order items as were requested.
            if (args.Cancel || (args.OrderItems.Count < args.Items.Count))
            {
                // The client did not add an item for every new item...
                return null;
            }

            return args.OrderItems;
        }

        internal void ApplyExistingDeals(ICollection<Deal> deals, Boolean updateValues)
        {
            // Can have more than one completed deal - especially if they are vouchers
            // Reset the items in the deal to remove any possible uncorrelated errors
            if (deals.Count > 0)
            {
                int count = 0;

                foreach (Deal deal in deals)
                {
                    foreach (Item item in deal.Items)
                    {
                        // Items from deals restored by the caller are added if they are missing.
                        // AddItem ignores null and items already present.
                        AddItem(item.OrderItem, false);
                    }

                    // Mutable voucher deals are re-registered as required deals so later
                    // recalculations keep them. First throws if the code is not among the loaded
                    // deal types.
                    if (!deal.Immutable && (deal.VoucherInfo != null))
                    {
                        AddRequiredDeal(m_DealTypes.First(d => d.Code.Equals(deal.Code, StringComparison.OrdinalIgnoreCase)), deal.VoucherInfo);
                    }

                    deal.Apply(updateValues);
                    // Restored deals are inserted at the front, in their given order, ahead of any
                    // deals already active.
                    m_Deals.Insert(count++, deal);
                }

                m_Items.Sort();
                OnDealsApplied(EventArgs.Empty);
            }
        }

        #endregion

        #region Serialisation

        [System.Runtime.Serialization.OnDeserialized()]
        private void OnDeserialize(System.Runtime.Serialization.StreamingContext context)
        {
            // Fields marked NonSerialized come back null after deserialisation, so they are
            // rebuilt here to keep the properties and methods from failing.
            m_Items = new List<OrderItem>();
            m_AvailableItems = new OrderItemCollection(m_Items);

            m_Deals = new List<Deal>();
            m_ActiveDeals = new DealCollection(m_Deals);

            m_RequiredDeals = new List<VoucherDealType>();
        }

        #endregion
    }
}
