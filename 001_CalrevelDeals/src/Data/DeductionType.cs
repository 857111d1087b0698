namespace Calrevel.Deals.Data
{
    /// <summary>
    /// Indicates how the deal is calculated.
    /// </summary>
    public enum DeductionType
    {       
        /// <summary>
        /// The deal doesn't apply any deduction.
        /// </summary>
        None = 0,

        /// <summary>
        /// The deal sets the value of the eligible items to a fixed value.
        /// </summary>
        FixedValue,                     

        /// <summary>
        /// The deal reduces the value of the eligible item(s) by a specific amount.
        /// </summary>
        FixedValueOff,                  

        /// <summary>
        /// The deal reduces the value of the eligible items by a percentage. 
        /// </summary>
        FixedPercentOff                 
    }
}
