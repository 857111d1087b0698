/*
 * Serializable read-only list of components that only this assembly can construct.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calrevel.Deals.Data
{
    [Serializable]
    public class ComponentCollection : ReadOnlyCollection<Component>
    {
        internal ComponentCollection(IList<Component> components)
            : base(components)
        {
        }
    }
}
