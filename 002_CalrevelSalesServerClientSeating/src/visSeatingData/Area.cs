using System.Collections.Generic;

namespace visSeatingData {
    /// <summary>
    /// A seating area: a grid of RowCount rows by ColumnCount places.
    /// </summary>
    public class Area {
        private List<Row> m_Rows = new List<Row>();
        private int m_ColumnCount;

        public int AreaNumber { get; set; }
        public string AreaCategoryCode { get; set; }
        public string AreaDescription { get; set; }
        public string AreaDescriptionAlt { get; set; }
        public bool IsAllocatedSeating { get; set; }
        public bool HasSofaSeatingEnabled { get; set; }
        public float Top { get; set; }
        public float Left { get; set; }

        /// <summary>
        /// Set when the area is added to a theatre's Areas.
        /// </summary>
        public AreaCategory AreaCategory { get; set; }

        public List<Row> Rows {
            get { return m_Rows; }
        }

        /// <summary>
        /// Setting a higher count adds empty rows of ColumnCount places.
        /// </summary>
        public int RowCount {
            get { return m_Rows.Count; }
            set {
                while (m_Rows.Count < value) {
                    m_Rows.Add(new Row(m_ColumnCount));
                }
            }
        }

        /// <summary>
        /// Resizes every row, keeping the seats already placed.
        /// </summary>
        public int ColumnCount {
            get { return m_ColumnCount; }
            set {
                m_ColumnCount = value;
                foreach (Row row in m_Rows) {
                    row.Resize(value);
                }
            }
        }

        /// <summary>
        /// Row and column are 0-based; an empty place gives null.
        /// </summary>
        public Seat get_Seats(int row, int column) {
            return m_Rows[row].get_Seats(column);
        }

        public void set_Seats(int row, int column, Seat seat) {
            m_Rows[row].Seats[column] = seat;
            seat.Area = this;
            seat.RowIndex = row;
            seat.ColumnIndex = column;
        }
    }
}
