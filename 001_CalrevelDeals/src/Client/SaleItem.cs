namespace Calrevel.Deals.Client
{
    using Calrevel.Deals.Data;

    /// <summary>
    /// Contains data needed for processing a client item.
    /// </summary>
    /// <remarks>
    /// A SaleItem does not store a reference to <see cref="Calrevel.Deals.Client.Sale"/> object that it
    /// is added to. This allows programmers to implement their own parent/child references.
    /// </remarks>
    public class SaleItem
    {
        /// <summary>
        /// Gets or sets a user defined parameter for this object.
        /// </summary>
        public object Parameter { get; set; }


        /// <summary>
        /// Gets or sets the sale item value.
        /// </summary>
        /// <remarks>
        /// This value is only used by the <see cref="AppliedSale.ApplyDeals(Sale,ClientData,DealType[],bool,AutoSelectionType,CalculationMethod)">ApplyDeals</see>
        /// method. It is ignored by <see cref="AppliedSale.FindEligibleDeals(ClientData,DealType[],bool)">FindEligibleDeals</see>.
        /// </remarks>
        public decimal Value { get; set; }


        /// <summary>
        /// Gets or sets the component used with this item.
        /// </summary>
        public Component Component { get; set; }
    }
}
