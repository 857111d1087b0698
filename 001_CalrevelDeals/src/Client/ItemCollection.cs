/*
 * Read-only list of Item objects whose AddItem lets this assembly append to the wrapped list after
 * construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calrevel.Deals.Client
{
    public class ItemCollection : ReadOnlyCollection<Item>
    {
        public ItemCollection(IList<Item> items)
            : base(items)
        {
        }

        internal void AddItem(Item item)
        {
            Items.Add(item);
        }
    }
}
