using System.Collections.Generic;

namespace visSeatingData {
    /// <summary>
    /// Shared by all areas of one category code; the caller adds the seats it chooses to SelectedSeats.
    /// </summary>
    public class AreaCategory {
        private List<Seat> m_SelectedSeats = new List<Seat>();

        public AreaCategory(string areaCategoryCode) {
            AreaCategoryCode = areaCategoryCode;
        }

        public string AreaCategoryCode { get; private set; }
        public int SeatsToAllocate { get; set; }

        public List<Seat> SelectedSeats {
            get { return m_SelectedSeats; }
        }
    }
}
