/*
 * Read-only list of deal types with lookup by code, which scans the list in order using
 * case-sensitive ordinal comparison.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;

namespace Calrevel.Deals.Data
{
    [Serializable]
    [DebuggerDisplay( "Count = {Count}" )]
    public class DealTypeCollection : ReadOnlyCollection<DealType>
    {
        public DealTypeCollection( IList<DealType> deals ) : base( deals )
        {
        }

        /// <summary>
        /// Copies the sequence into a new list, so later changes to the source do not show here;
        /// the IList constructor wraps the given list instead.
        /// </summary>
        public DealTypeCollection( IEnumerable<DealType> deals ) : base( new List<DealType>( deals ) )
        {
        }

        /// <summary>
        /// Returns the first type whose code matches; a missing code throws ArgumentException, so
        /// call ContainsKey first when the code may be absent.
        /// </summary>
        public DealType this[string key]
        {
            get
            {
                foreach( DealType deal in Items )
                {
                    if( key.Equals( deal.Code, StringComparison.Ordinal ) )
                    {
                        return deal;
                    }
                }

                throw new ArgumentException( "Specified code does not exist." );
            }
        }

        public bool ContainsKey( string key )
        {
            foreach( DealType deal in Items )
            {
                if( key.Equals( deal.Code, StringComparison.Ordinal ) )
                {
                    return true;
                }
            }

            return false;
        }
    }   //  class DealTypeCollection
}   //  namespace Calrevel.Deals.Data
