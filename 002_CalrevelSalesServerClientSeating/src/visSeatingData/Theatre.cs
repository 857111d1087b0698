using System.Collections.Generic;

namespace visSeatingData {
    /// <summary>
    /// The seat plan: its areas, and their categories keyed by category code.
    /// </summary>
    public class Theatre {
        private readonly AreaCollection m_Areas;
        private readonly Dictionary<string, AreaCategory> m_AreaCategories = new Dictionary<string, AreaCategory>();

        public Theatre() {
            m_Areas = new AreaCollection(this);
        }

        public AreaCollection Areas {
            get { return m_Areas; }
        }

        public Dictionary<string, AreaCategory> AreaCategories {
            get { return m_AreaCategories; }
        }
    }
}
