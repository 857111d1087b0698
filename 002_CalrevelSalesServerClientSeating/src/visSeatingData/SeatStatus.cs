/*
 * Lists the states a seat in the plan can have, including aisle places.
 */
namespace visSeatingData {
    public enum SeatStatus {
        Vacant,
        Blocked,
        Damaged,
        Restricted,
        Allocated,
        Sold,
        Aisle,
        NoSeatReserved
    }
}
