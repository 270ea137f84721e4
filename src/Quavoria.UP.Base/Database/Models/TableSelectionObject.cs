/*
 * Describes a selection over several tables: the table names, the join rules between them, the
 * selected columns per table, and whether primary-key columns are left out. Every constructor and
 * Reset set that last option to true.
 */
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models {
    public class TableSelectionObject {
        public List<string> Tables { get; set; }
        public List<SqlJoinRule> JoinRules { get; set; }
        public List<SelectionColumnObject> SelectionColumns { get; set; }
        public bool OmitPrimaryKeyColumns { get; set; }

        public TableSelectionObject() {
            SelectionColumns = new List<SelectionColumnObject>();
            JoinRules = new List<SqlJoinRule>();
            OmitPrimaryKeyColumns = true;
        }

        public TableSelectionObject(List<string> tables) {
            Tables = tables;
            SelectionColumns = new List<SelectionColumnObject>();
            JoinRules = new List<SqlJoinRule>();
            OmitPrimaryKeyColumns = true;
        }

        /// <summary>
        /// Stores the passed lists themselves, so later changes by the caller show up here, and
        /// Reset also clears the caller's lists.
        /// </summary>
        public TableSelectionObject(List<string> tables, List<SelectionColumnObject> selectionColumns, List<SqlJoinRule> joinRules) {
            Tables = tables;
            SelectionColumns = selectionColumns;
            JoinRules = joinRules;
            OmitPrimaryKeyColumns = true;
        }

        /// <summary>
        /// Clears the existing lists in place instead of replacing them, so references held
        /// elsewhere also see empty lists. OmitPrimaryKeyColumns goes back to its default of true.
        /// </summary>
        public void Reset() {
            if(Tables.Count>0) {
                Tables.Clear();
            }
            if (SelectionColumns.Count > 0) {
                SelectionColumns.Clear();
            }
            if (JoinRules.Count > 0) {
                JoinRules.Clear();
            }
            OmitPrimaryKeyColumns = true;
        }
    }
}
