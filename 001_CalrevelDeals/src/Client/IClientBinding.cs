namespace Calrevel.Deals.Client
{
    using System;
    using Calrevel.Deals.Data;

    /// <summary>
    /// Allows the deals system to communicate properties and events for a software-specific
    /// base item class (e.g. POSLine).
    /// </summary>
    /// <remarks>
    /// This interface is used internally during the process of calculating deals. However, in
    /// order to allow control over <see cref="OrderItem">OrderItems</see> created during this process
    /// the interface is public. Custom consumers of this interface should be derived from <see cref="OrderItem"/>
    /// whenever possible, rather than this interface.
    /// </remarks>
    public interface IClientBinding : IEquatable<IClientBinding>, IComparable<IClientBinding>
    {
        /// <summary>
        /// Gets a value indicating whether an item is part of a package.
        /// </summary>
        bool PackageItem { get; }


        /// <summary>
        /// Gets a value indicating whether this item is valid for deal processing.
        /// </summary>
        bool ValidForDeals { get; }

        /// <summary>
        /// Determines whether the supplied item is a parent, or a child, of this item.
        /// </summary>
        /// <remarks>
        /// If no concept of item hierarchy exists this method should always return false.
        /// </remarks>
        bool ParentOrChild(IClientBinding other);


        /// <summary>
        /// Clears the deals that this item qualifies for.
        /// </summary>
        void ClearAvailableDeals();


        /// <summary>
        /// Adds a deal that this item qualifies for.
        /// </summary>
        /// <param name="dealType">A valid deal type.</param>
        void AddToAvailableDeals(DealType dealType);


        /// <summary>
        /// Applies a specific deal to the client item.
        /// </summary>
        /// <param name="deal">The specific deal.</param>
        /// <param name="orderItem">The copy of the client item as passed to the deals engine.</param>
        /// <param name="price">The new price.</param>
        /// <param name="updateValue">
        /// Determines whether the value should be updated via <see cref="Calrevel.Deals.Data.Component.UpdateValue"/> for tickets.
        /// </param>
        /// <remarks>
        /// The order items supplied to DealInfo are copies of the original objects supplied by the client.
        /// In addition, the deal system will combine like OrderItems into a single entry, for the system
        /// to perform calculations. Therefore, each OrderItem that makes up a deal must be applied
        /// individually.
        /// </remarks>
        void ApplyDeal(Deal deal, OrderItem orderItem, decimal price, bool updateValue);


        /// <summary>
        /// Resets the client item to the original state created by the client application.
        /// </summary>
        void RevokeDeal();
    }
}
