using System.Collections.Generic;

namespace visSeatingData {
    /// <summary>
    /// Seats that are sold together, such as the places of one sofa.
    /// </summary>
    public class SeatGroup : List<Seat> {
    }
}
