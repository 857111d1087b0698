using System;

using Calrevel.Deals.Data;

namespace Calrevel.Deals.Client
{
    /// <summary>
    /// Arguments for the ValidateDeal event.
    /// </summary>
    public class ValidateDealEventArgs : EventArgs
    {
        DealType m_Type;

        /// <summary>
        /// Defaults to valid with no quantity given, so a handler that does nothing lets the deal
        /// through.
        /// </summary>
        public ValidateDealEventArgs(DealType type)
        {
            m_Type = type;
            Valid = true;
            QuantityAvailable = null;
        }

        /// <summary>
        /// Gets the DealType specified by the server.
        /// </summary>
        public DealType Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Used by the handler to specify whether a deal should
        /// be applied. If set to false, the deal will not be applied.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets the number of items requested by the source of this DealType.
        /// </summary>
        public int? QuantityAvailable { get; set; }
    }
}
