using System;

namespace visSeatingData {
    /// <summary>
    /// One row of an area; each place holds a seat or null.
    /// </summary>
    public class Row {
        private Seat[] m_Seats;

        public Row(int columnCount) {
            m_Seats = new Seat[columnCount];
        }

        public string PhysicalName { get; set; }

        public Seat[] Seats {
            get { return m_Seats; }
        }

        public Seat get_Seats(int index) {
            return m_Seats[index];
        }

        /// <summary>
        /// Keeps the seats already placed.
        /// </summary>
        internal void Resize(int columnCount) {
            Array.Resize(ref m_Seats, columnCount);
        }
    }
}
