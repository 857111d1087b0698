namespace Calrevel.Deals.Client
{
    /// <summary>
    /// Specifies how a deal will be created.
    /// </summary>
    public class DealCreationData
    {
        /// <summary>
        /// Constructs a new DealCreationData with empty values.
        /// </summary>
        public DealCreationData()
        {
            // Defaults: no voucher, no required item, existing items may be reused, and both empty
            // and incomplete deals are rejected.
            this.VoucherInfo        = null;

            RequiredItem            = null;
            // When true, a match may use items already taken for the deal, not just newly added
            // ones.
            UseExistingItems        = true;
            AllowEmptyDeals         = false;
            AllowIncompleteDeals    = false;
        }

        /// <summary>
        /// The voucher information used when matching a deal.
        /// </summary>
        /// <remarks>Defaults to null.</remarks>
        public VoucherInfo VoucherInfo { get; set; }

        /// <summary>
        /// An item the matched deal must contain.
        /// </summary>
        /// <remarks>Defaults to null.</remarks>
        public OrderItem RequiredItem { get; set; }
        /// <summary>
        /// Whether a match can include items already being taken for the deal.
        /// </summary>
        /// <remarks>Defaults to true.</remarks>
        public bool UseExistingItems { get; set; }
        /// <summary>
        /// Can a deal be matched if no items are added to it which form a part of the match group?
        /// </summary>
        /// <remarks>Defaults to false.</remarks>
        public bool AllowEmptyDeals { get; set; }

        /// <summary>
        /// Can a deal be matched which only contains some of the items in the components of the match.
        /// </summary>
        /// <remarks>This setting is not publicly settable.</remarks>
        internal bool AllowIncompleteDeals { get; set; }
    }
}
