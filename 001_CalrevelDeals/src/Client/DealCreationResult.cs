namespace Calrevel.Deals.Client
{
    /// <summary>
    /// Contains the result of an attempt to create a deal.
    /// </summary>
    public class DealCreationResult
    {
        #region Private Fields
        /// <summary>
        /// Stays false until the deals engine calls SetMinimumSpendRequired; outside callers can
        /// read it but cannot set it.
        /// </summary>
        private bool    m_MinimumSpendRequired;
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// Determines if the given deal requires a minimum spend to be met before it can be matched.
        /// </summary>
        public bool MinimumSpendRequired
        {
          get { return m_MinimumSpendRequired; }
        }
        #endregion Public Properties

        #region Internal Methods
        internal void SetMinimumSpendRequired(bool value)
        {
          m_MinimumSpendRequired = value;
        }
        #endregion Internal Methods
    }
}
