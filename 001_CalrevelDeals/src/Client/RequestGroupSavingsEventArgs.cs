/*
 * Event data exposing one group's components and letting the handler return the minimum and
 * maximum savings for that group.
 */
using System;

using Calrevel.Deals.Data;

namespace Calrevel.Deals.Client
{
    public class RequestGroupSavingsEventArgs : EventArgs
    {
        ComponentCollection m_Components;
        
        internal RequestGroupSavingsEventArgs(Group group)
        {
            m_Components = group.Components;
        }

        public ComponentCollection Components
        {
            get { return m_Components; }
        }

        public decimal MinimumSavings { get; set;}

        public decimal MaximumSavings { get;set;}
    }
}
