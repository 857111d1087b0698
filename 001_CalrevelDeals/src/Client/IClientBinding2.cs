namespace Calrevel.Deals.Client
{
    using System.Collections.Generic;

    /// <summary>
    /// Allows the deals system to communicate properties and events for a software-specific
    /// base item class (e.g. POSLine).
    /// </summary>
    public interface IClientBinding2 : IClientBinding
    {
        /// <summary>
        /// Removes a list of dealtypes from the list of available deals maintained for the item 
        /// by the client binding.
        /// </summary>
        /// <param name="dealTypeCodes">A list of the dealtypes to be removed.</param>
        /// <remarks>
        /// This method is called by the client at the end of each iteration in the
        /// <see cref="DealInfo.Check(Client,ClientData,bool,DealType[])"/> method.
        /// </remarks>
        void RemoveFromAvailableDeals(IEnumerable<string> dealTypeCodes);

        /// <summary>
        /// Updates the order item's data.
        /// </summary>
        void UpdateData(ClientData data);
    }
}
