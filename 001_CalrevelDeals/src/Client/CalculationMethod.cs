namespace Calrevel.Deals.Client
{
    /// <summary>
    /// Indicates the method used to calculate the best deal.
    /// </summary>
    public enum CalculationMethod
    {
        /// <summary>
        /// The system focuses on finding the deal with the highest customer benefit.
        /// </summary>
        HighestSavings = 0,

        /// <summary>
        /// The system focuses on finding the deal with the lowest savings to the customer.
        /// </summary>
        LowestSavings = 1,

        /// <summary>
        /// The system focuses on finding the deal with the highest overall margin.
        /// </summary>
        HighestMargin = 2
    }
}
