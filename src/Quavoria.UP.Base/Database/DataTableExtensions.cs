using System;
using System.Data;
using System.IO;
using System.Text;

namespace Quavoria.UP.Base.Database
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Every field, headers included, is double-quoted with embedded quotes doubled, and the
        /// trailing comma of each line becomes a newline. For example, the value ab"c is written as
        /// "ab""c".
        /// </summary>
        public static void WriteToCsvFile(this DataTable dataTable, string filePath)
        {

            StringBuilder fileContent = new StringBuilder();

            // A table without columns writes no file at all, and any existing file is left as it
            // is.
            if (dataTable.Columns.Count == 0) // Return if DataTable is empty
                return;


            foreach (var col in dataTable.Columns)
            {

                // Column objects are never null here; the check only matters for row values.
                if (col == null)

                    fileContent.Append(","); // DBNull is not supported so we simply escape this case. :)

                else

                    fileContent.Append("\"" + col.ToString().Replace("\"", "\"\"") + "\","); // Our CSV must have \" here!
            }

            fileContent.Replace(",", Environment.NewLine, fileContent.Length - 1, 1);


            foreach (DataRow dr in dataTable.Rows)
            {
                foreach (var column in dr.ItemArray)
                {
                    // DBNull is not null, so it is written as "" through ToString.
                    if (column == null)

                        fileContent.Append(","); // Nulls are not supported

                    else

                        fileContent.Append("\"" + column.ToString().Replace("\"", "\"\"") + "\",");  // Our CSV must have \" here!
                }

                fileContent.Replace(",", Environment.NewLine, fileContent.Length - 1, 1);
            }

            // Writes with the default UTF-8 encoding and no BOM, overwriting any existing file.
            File.WriteAllText(filePath, fileContent.ToString());
        }
    }
}
