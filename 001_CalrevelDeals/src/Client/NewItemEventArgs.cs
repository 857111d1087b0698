using System.ComponentModel;

using Calrevel.Deals.Data;
using Component = Calrevel.Deals.Data.Component;

namespace Calrevel.Deals.Client
{
    /// <summary>
    /// Raised while a deal is being built, to prompt for one group's next item; the handler can
    /// cancel, or hand back SaleItem, SaleValue and SaleComponent.
    /// </summary>
    public class NewItemEventArgs : CancelEventArgs
    {
        Deal m_Deal;
        bool m_Mandatory;
        bool m_ZeroValueOnly;
        Group m_Group;
        decimal m_MinimumSavings;

        internal NewItemEventArgs(Deal deal, bool zeroValueOnly, Group group)
        {
            m_Deal = deal;
            m_ZeroValueOnly = zeroValueOnly;
            m_Group = group;
            // Selection is mandatory unless SetMandatory clears it.
            m_Mandatory = true;
        }

        /// <summary>
        /// Gets the internal deal object that is in the process of
        /// being built.
        /// </summary>
        public Deal Deal
        {
            get { return m_Deal; }
        }

        /// <summary>
        /// Gets the LocalDescription of the deal in the process of
        /// being built.
        /// </summary>
        public string Description
        {
            get { return m_Deal.Description; }
        }

        /// <summary>
        /// Gets the Group object which is in the process
        /// of being prompted for.
        /// </summary>
        public Group Group
        {
            get { return m_Group; }
        }

        /// <summary>
        /// Gets in indication of whether the selection is mandatory.
        /// </summary>
        public bool Mandatory
        {
            get { return m_Mandatory; }
        }

        /// <summary>
        /// Gets whether concession items are permitted as part of
        /// a package.
        /// </summary>
        public bool AllowConcessionsInPackages
        {
            get { return m_Deal.AllowConcessionsInPackages; }
        }

        /// <summary>
        /// Gets whether ticket items are permitted as part of
        /// a package.
        /// </summary>
        public bool AllowTicketsInPackages
        {
            get { return m_Deal.AllowTicketsInPackages; }
        }

        /// <summary>
        /// True if only the user can only apply a deal
        /// with zero value components.
        /// </summary>
        public bool ZeroValueOnly
        {
            get { return m_ZeroValueOnly; }
        }

        public int QuantitySelected
        {
            // Reads the group's configured maximum, not a locally limited one. For example a
            // maximum of 3 with 1 still required gives 2 selected.
            get { return m_Group.MaximumQuantityAvailable - QuantityRequired; }
        }
        /// <summary>
        /// The minimum required savings to select the
        /// next item.
        /// </summary>
        public decimal MinimumRequiredSavings
        {
            get { return m_MinimumSavings; }
        }

        public object SaleItem { get; set; }
        public decimal SaleValue { get; set; }
        public Component SaleComponent { get; set;}

        internal void SetMinimumSavings(decimal minimumSavings)
        {
            m_MinimumSavings = minimumSavings;
        }

        internal void SetMandatory(bool mandatory)
        {
            m_Mandatory = mandatory;
        }
        internal int QuantityRequired { get; set; }

        internal bool SelectionComplete { get; set; }
    }
}
