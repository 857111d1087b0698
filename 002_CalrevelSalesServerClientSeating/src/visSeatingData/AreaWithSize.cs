namespace visSeatingData {
    /// <summary>
    /// An area of layout data, which also gives its size.
    /// </summary>
    public class AreaWithSize : Area {
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
