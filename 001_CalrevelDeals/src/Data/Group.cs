namespace Calrevel.Deals.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using Calrevel.Deals.Client;

    using Debug = System.Diagnostics.Debug;
    using Trace = System.Diagnostics.Trace;

    /// <summary>
    /// Identifies a restriction on the number of components available for the deal.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class Group
    {
        private DealType m_DealType;
        private int m_Id;
        private int m_Sequence;
        private string m_DisplayText;
        private string m_AltDisplayText;
        private int m_MinimumQuantityRequired;
        private int m_MaximumQuantityAvailable;
        private bool m_RequireMinimumValue;
        private bool m_RequireValueMultiple;
        private decimal m_MinimumValueRequired;
        private bool m_Tickets;
        private bool m_HasZeroValueItems;

        private ComponentCollection m_Components;

        /// <summary>
        /// Reads one promotion data row. Components are supplied by the caller, already assigned to
        /// this group.
        /// </summary>
        internal Group(DataReader reader, DealType dealType, IList<Component> components)
        {
            m_Id = reader.GetInt32("PromotionDG_intID");
            m_Sequence = reader.GetInt32("PromotionDG_intGroupNo");
            m_DisplayText = reader.GetString("PromotionDG_strListComment");
            m_AltDisplayText = reader.GetString("PromotionDG_strListCommentAltLang");
            // When there is no alternative-language text, the local text is used so callers never
            // get null or empty here.
            if (string.IsNullOrEmpty(m_AltDisplayText))
            {
                m_AltDisplayText = m_DisplayText;
            }

            // "Y" sets a minimum spend and "E" sets a value multiple; both read the spend amount.
            // Any other value falls back to quantity limits, so spend groups keep zero minimum and
            // maximum quantities.
            string requiresMinimumSpend = reader.GetString("PromotionDG_strRequiresMinimumSpend");
            if (requiresMinimumSpend.Equals("Y", StringComparison.OrdinalIgnoreCase))
            {
                m_RequireMinimumValue = true;
                m_MinimumValueRequired = reader.GetDecimal("PromotionDG_curMinimumSpend");
            }
            else if (requiresMinimumSpend.Equals("E", StringComparison.OrdinalIgnoreCase))
            {
                m_RequireValueMultiple = true;
                m_MinimumValueRequired = reader.GetDecimal("PromotionDG_curMinimumSpend");
            }
            else
            {
                m_MinimumQuantityRequired = reader.GetInt32("PromotionDG_intMinimumRequired");
                m_MaximumQuantityAvailable = reader.GetInt32("PromotionDG_intMaximumAvailable");
            }

            // Case-insensitive compare, so "t" also marks a ticket group.
            m_Tickets = string.Compare(reader.GetString("PromotionDG_strType"), "T", StringComparison.InvariantCultureIgnoreCase) == 0;

            m_DealType = dealType;
            m_Components = new ComponentCollection(components);
        }

        /// <summary>
        /// Gets the unique identifier for the group.
        /// </summary>
        public int Id
        {
            get
            {
                return m_Id;
            }
        }

        /// <summary>
        /// Gets the display text, in the local language, for the group.
        /// </summary>
        public string DisplayText
        {
            get
            {
                return m_DisplayText;
            }
        }

        /// <summary>
        /// Gets the display text, in the alternative language, for the group.
        /// </summary>
        public string AltDisplayText
        {
            get
            {
                return m_AltDisplayText;
            }
        }

        /// <summary>
        /// Gets the quantity of components required by this group.
        /// </summary>
        public int MinimumQuantityRequired
        {
            get
            {
                return m_MinimumQuantityRequired;
            }
        }

        /// <summary>
        /// Gets the maximum quantity of components accepted by this group.
        /// </summary>
        public int MaximumQuantityAvailable
        {
            get
            {
                return m_MaximumQuantityAvailable;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether a minimum monetary value on components is required.
        /// </summary>
        public bool RequireMinimumValue
        {
            get
            {
                return m_RequireMinimumValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a monetary value on components must be a multiple of the required value.
        /// </summary>
        public bool RequireValueMultiple
        {
            get
            {
                return m_RequireValueMultiple;
            }
        }

        /// <summary>
        /// Gets the minimum monetary value required for each component in this group.
        /// </summary>
        public decimal MinimumValueRequired
        {
            get
            {
                return m_MinimumValueRequired;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this group contains ticket components.
        /// </summary>
        public bool Tickets
        {
            get
            {
                return m_Tickets;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this group contains components with zero value.
        /// </summary>
        /// <remarks>
        /// This value will be false until the client binding indicates all data has been loaded.
        /// </remarks>
        public bool HasZeroValueItems
        {
            get
            {
                return m_HasZeroValueItems;
            }
        }

        /// <summary>
        /// Gets the components that are available for this group.
        /// </summary>
        public ComponentCollection Components
        {
            get
            {
                return m_Components;
            }
        }

        /// <summary>
        /// Gets the sequence number that components are assigned to groups.
        /// </summary>
        internal int Sequence
        {
            get
            {
                return m_Sequence;
            }
        }

        /// <summary>
        /// Gets the parent collection that this group belongs to.
        /// </summary>
        internal DealType DealType
        {
            get
            {
                return m_DealType;
            }
        }


        internal decimal? MinimumSavings { get; set; }


        internal decimal? MaximumSavings { get; set; }


        /// <summary>
        /// Matches using the client data the order item came from.
        /// </summary>
        internal Component GetMatchingComponent(OrderItem item)
        {
            return GetMatchingComponent(item.Source);
        }

        /// <summary>
        /// Gets a component from this collection that matches a supplied set of client data.
        /// </summary>
        /// <param name="data">Source set of client data.</param>
        /// <returns>Return value is a component that represents the source set of client data, or null if no such item exists.</returns>
        internal Component GetMatchingComponent(ClientData data)
        {
            // Components are checked in collection order and the first match wins, so their order
            // decides which component a basket item binds to.
            foreach (Component component in m_Components)
            {
                if (data.IsMatch(m_DealType, component))
                {
                    // Ordinary deals return the stored component unchanged.
                    if (!m_DealType.SeasonPass && !m_DealType.TicketUpgrade)
                    {
                        return component;
                    }

                    // For season pass and upgrade deals a ticket component must also match one of
                    // the deal's ticket types. A new component carrying that type's pricing and
                    // ticket type codes is returned, and the shared stored one is never returned.
                    TicketComponent ticketComponent = component as TicketComponent;
                    if (ticketComponent != null)
                    {
                        foreach (TicketType ticketType in m_DealType.TicketTypes)
                        {
                            if (data.IsMatch(ticketType))
                            {
                                return new TicketComponent(ticketComponent, ticketType, this);
                            }
                        }

                        // A ticket component with no matching ticket type is skipped, and the
                        // search carries on with the next component.
                        continue;
                    }

                    // Non-ticket components are returned only for upgrade deals, so a season pass
                    // deal never matches them.
                    if (m_DealType.TicketUpgrade)
                    {
                        return component;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Called once all components are loaded; until then HasZeroValueItems stays false.
        /// </summary>
        internal void LoadComplete()
        {
            m_HasZeroValueItems = m_Components.Any(c => c.ZeroValue);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebuggerDisplay
        {
            get
            {
                return m_DisplayText;
            }
        }
    }
}
