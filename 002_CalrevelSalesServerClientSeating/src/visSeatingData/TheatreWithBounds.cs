namespace visSeatingData {
    /// <summary>
    /// A theatre read from layout data, which also gives the screen and the plan's boundaries.
    /// </summary>
    public class TheatreWithBounds : Theatre {
        public decimal ScreenStart { get; set; }
        public decimal ScreenWidth { get; set; }
        public decimal BoundaryLeft { get; set; }
        public decimal BoundaryTop { get; set; }
        public decimal BoundaryRight { get; set; }
    }
}
