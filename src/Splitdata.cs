using System.IO;

namespace jalvoza.lanrera
{
    /// <summary>
    /// What a split needs: the source file and sheet, the first data row, the 1-based columns
    /// to group by and which of them are used; each group is saved beside the source.
    /// </summary>
    class Splitdata
    {
        public string fileName;
        public string tableName;
        public int startRow;
        public int column1;
        public int column2;
        public FieldFilterState fieldFilterState;

        public enum FieldFilterState { None, One, Two, Double }

        /// <summary>
        /// One group's values in column1 and column2; an unused column's value is null.
        /// </summary>
        public class FilterText
        {
            public string T1 { get; }
            public string T2 { get; }
            public FilterText(string T1, string T2)
            {
                this.T1 = T1;
                this.T2 = T2;
            }
        }

        /// <summary>
        /// The group's workbook beside the source: the source's name, then the value of each
        /// used column, with the source's extension.
        /// </summary>
        protected string GetFileName(FilterText filterText)
        {
            var name = Path.GetFileNameWithoutExtension(fileName);
            if (fieldFilterState != FieldFilterState.Two) name += "_" + filterText.T1;
            if (fieldFilterState != FieldFilterState.One) name += "_" + filterText.T2;
            return Path.Combine(Path.GetDirectoryName(fileName), name + Path.GetExtension(fileName));
        }
    }
}
