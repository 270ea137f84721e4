/*
 * Field and direction of one sort key that ProcessReport.AddSort writes into an RDLC group. It
 * skips entries that are Off or whose field is "None".
 */
namespace Quavoria.UP.Reporting.WPF.Tools {
    public class SortEntry {
        public string FieldName { get; set; }

        public eSortDir SortDir { get; set; }

        public bool Active { get; set; }

        public SortEntry(string fieldName, eSortDir sortDir) {
            FieldName = fieldName;
            SortDir = sortDir;
            Active = true;
        }

        public enum eSortDir {
            Off,
            Asc,
            Desc,
        }
    }
}
