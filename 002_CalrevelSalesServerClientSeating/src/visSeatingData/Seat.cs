namespace visSeatingData {
    /// <summary>
    /// One seat of an area; Area, RowIndex and ColumnIndex (0-based) are set when the area places it.
    /// </summary>
    public class Seat {
        public string Id { get; set; }
        public SeatStatus Status { get; set; }
        public int Priority { get; set; }
        public SeatGroup Group { get; set; }
        /// <summary>
        /// 'S' starts a group, 'M' is inside it and 'E' ends it.
        /// </summary>
        public char GroupType { get; set; }
        public Area Area { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }
}
