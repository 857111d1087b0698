using System.Collections.Generic;

namespace Calrevel.Common.FBPriceBook
{
    /// <summary>
    /// Food and beverage price book: the retail price of each item, looked up by item id.
    /// </summary>
    public class clsPriceBook
    {
        List<string> m_ItemIds = new List<string>();
        List<decimal> m_Prices = new List<decimal>();

        /// <summary>
        /// Sets the price of an item, replacing any price it already has.
        /// </summary>
        public void SetItemPrice(string itemId, decimal price)
        {
            int index = GetItemIndex(ref itemId);

            if (index < 0)
            {
                m_ItemIds.Add(itemId);
                m_Prices.Add(price);
            }
            else
            {
                m_Prices[index] = price;
            }
        }

        /// <summary>
        /// Index of the item in the price book, or -1 when it has no price.
        /// </summary>
        public int GetItemIndex(ref string itemId)
        {
            return m_ItemIds.IndexOf(itemId);
        }

        /// <summary>
        /// Gives the price of the item at the index; false when the index does not hold that item.
        /// </summary>
        public bool GetBestItemPrice(ref decimal price, int index, string itemId)
        {
            if ((index < 0) || (index >= m_ItemIds.Count) || (m_ItemIds[index] != itemId))
            {
                return false;
            }

            price = m_Prices[index];
            return true;
        }
    }
}
