using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Deals.Data;

namespace Calrevel.Deals.Client
{
    /// <summary>
    /// Gathers deals that staff build by hand, keyed by the caller's own int, and pushes them to
    /// the manager together on Apply.
    /// </summary>
    public class ManualEntryContext
    {
        DealManager m_Manager;
        IDictionary<int, Deal> m_Deals;

        internal ManualEntryContext(DealManager manager)
        {
            m_Manager = manager;
            m_Deals = new Dictionary<int, Deal>();
        }

        public IDictionary<int, Deal> Deals
        {
            get { return m_Deals; }
        }

        public Deal CreateEmptyDeal(string code, string shortDescription, string description)
        {
            // Marked Immutable so the engine keeps the hand-built contents as they are.
            return new Deal(code, shortDescription, description) { Immutable = true };
        }

        public void AddItemToDeal(Deal deal, OrderItem orderItem, int componentId)
        {
            AddItemToDeal(deal, orderItem, componentId, false);
        }

        /// <summary>
        /// First fills an empty slot of an existing item; then makes a new item in a matching
        /// group; and as a last resort adds a group-less item. The last two paths always return
        /// true, so validate only guards the empty-slot path.
        /// </summary>
        public bool AddItemToDeal(Deal deal, OrderItem orderItem, int componentId, bool validate)
        {
            // Deal code matched ordinally; null when no loaded DealType has that code, which skips
            // group matching.
            DealType dealType = m_Manager.DealTypes.FirstOrDefault(d => StringComparer.Ordinal.Equals(d.Code, deal.Code));

            foreach (Item item in deal.Items)
            {
                if (item.OrderItem == null)
                {
                    if (validate)
                    {
                        // If invalid, abort before adding to a group.
                        if (dealType == null)
                            return false;

                        // If time doesn't verify, abort before adding to a group.
                        if (!dealType.VerifyTimeRange(orderItem.TimeOfSale))
                            return false;

                        // If season-pass doesn't match, abort before adding to a group.
                        if (dealType.SeasonPass && !orderItem.Ticket)
                            return false;

                        // If package item doesn't match, abort before adding to a group.
                        if (orderItem.PackageItem)
                        {
                            if (orderItem.Concession && !dealType.AllowConcessionsInPackages)
                                return false;

                            if (orderItem.Ticket && !dealType.AllowTicketsInPackages)
                                return false;
                        }
                    }

                    // Pick out a compatible Component (as well as GroupId) given the Key
                    foreach (Component component in item.Group.Components)
                    {
                        // A concession needs a ConcessionComponent and a ticket needs a
                        // TicketComponent; an item that is neither matches any component type.
                        if (!orderItem.Concession || component is ConcessionComponent)
                        {
                            if (!orderItem.Ticket || component is TicketComponent)
                            {
                                if (component.Key == componentId)
                                {
                                    Component localComponent = null;
                                    DealType componentDealType = component.Group.DealType;

                                    // Ticket comparisons currently rely on creating new
                                    // ticket components for each matching ticket type.
                                    // If not an upgrade or season-pass, just select the
                                    // same component.
                                    if (!componentDealType.SeasonPass && !componentDealType.TicketUpgrade)
                                    {
                                        localComponent = component;
                                    }
                                    else
                                    {
                                        TicketComponent ticketComponent = component as TicketComponent;
                                        if (ticketComponent != null)
                                        {
                                            foreach (TicketType ticketType in componentDealType.TicketTypes)
                                            {
                                                if (orderItem.IsMatch(ticketType))
                                                {
                                                    // We have to create a new ticket component, with the applied
                                                    // ticket types, otherwise ReconcileTickets can not be used to
                                                    // 'fix' a manual ticket deal.
                                                    localComponent = new TicketComponent(ticketComponent,
                                                        ticketType, component.Group);

                                                    break;
                                                }
                                            }
                                        }
                                        else if(componentDealType.TicketUpgrade)
                                        {
                                            localComponent = component;
                                        }
                                    }

                                    // When no ticket type matches, this slot is skipped and the
                                    // search goes on to later slots and components.
                                    if (localComponent != null)
                                    {
                                        item.AttachOrderItem(orderItem, localComponent, m_Manager.CurrencyScale);
                                        return true; // Done
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Find a group that the OrderItem qualifies under
            if (dealType != null)
            {
                bool hasValue = false;
                foreach (Group group in dealType.Groups)
                {
                    // Once any group requires a value multiple, hasValue stays true for every
                    // later group in the loop.
                    if (group.RequireValueMultiple)
                        hasValue = true;

                    Component component = group.Components.FirstOrDefault(c => c.Key == componentId);
                    if (component != null)
                    {
                        if (!hasValue && !group.RequireMinimumValue)
                        {
                            // Components that are neither value nor D-value based are not considered
                            // valid for deals. Stop looking as we have found the group this item
                            // would be available for.
                            break;
                        }
                        
                        // Create a new Item to hold the OrderItem (since the deal is immutable,
                        // just add it to the collection).
                        Item newItem = new Item(group, true, deal.Items.Count == 0);
                        newItem.AttachOrderItem(orderItem, component, m_Manager.CurrencyScale);
                        deal.Items.AddItem(newItem);
                        return true;
                    }
                }
            }

            // Otherwise, just add the item
            deal.Immutable = true;

            // A null component makes the value the OrderItem's current DealPrice.
            Item item2 = new Item(null, true, deal.Items.Count == 0);
            item2.AttachOrderItem(orderItem, null, m_Manager.CurrencyScale);
            deal.Items.AddItem(item2);
            return true;
        }

        /// <summary>
        /// Detaches only the first matching slot and leaves the slot in the deal; nothing happens
        /// when no slot holds the item.
        /// </summary>
        public void RemoveItemFromDeal(Deal deal, OrderItem orderItem)
        {
            // Compares by binding through the IEquatable implementation.
            IEquatable<OrderItem> item = orderItem;
            foreach(Item itm in deal.Items)
            {
                if (itm.OrderItem != null && item.Equals(itm.OrderItem))
                {
                    itm.DetachOrderItem();
                    return;
                }
            }
        }

        public void Apply()
        {
            Apply(false);
        }

        public void Apply(bool updateValues)
        {
            m_Manager.ApplyExistingDeals(m_Deals.Values, updateValues);
        }
    }
}
