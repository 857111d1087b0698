using System.Collections.ObjectModel;

namespace visSeatingData {
    /// <summary>
    /// The areas of a theatre. Adding an area gives it the theatre's category for its code, made
    /// on first use, so areas of one code share one category.
    /// </summary>
    public class AreaCollection : Collection<Area> {
        private readonly Theatre m_Theatre;

        internal AreaCollection(Theatre theatre) {
            m_Theatre = theatre;
        }

        protected override void InsertItem(int index, Area item) {
            AreaCategory category;
            if (!m_Theatre.AreaCategories.TryGetValue(item.AreaCategoryCode, out category)) {
                category = new AreaCategory(item.AreaCategoryCode);
                m_Theatre.AreaCategories.Add(item.AreaCategoryCode, category);
            }
            item.AreaCategory = category;
            base.InsertItem(index, item);
        }
    }
}
