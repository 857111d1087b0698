namespace Calrevel.Deals.Data
{
    /// <summary>
    /// Represents how the deals system will behave when a customer's shopping basket
    /// supports the deal.
    /// </summary>
    public enum AutoSelectionType
    {
        /// <summary>
        /// The deal will not be offered at all.
        /// </summary>
        None = 0,        

        /// <summary>
        /// The deal will appear in the deals system as a prompt to the customer.
        /// </summary>
        Prompt,                         
        
        /// <summary>
        /// The deal is applied automatically to zero value items.
        /// </summary>
        ApplyZeroValueItems,            // Deal will be applied to zero value items without prompting

        /// <summary>
        /// The deal is applied automatically to all appropriate items.
        /// </summary>
        AutomaticallyApply              // Deal will be always be applied without prompting
    }
}
