/*
 * Static helpers that build T-SQL text from table and column metadata and process SQL script
 * files. GetSelectCommand turns a list of DatabaseTable objects and a thematic model into a SELECT
 * with a FROM/JOIN clause, naming each output column "Table-Column" by default.
 * TransferDataTableMetadata uses that same key to copy per-column flags from the metadata onto a
 * filled DataTable. For update scripts, ReadUpdateSqlScript loads the lines and GetNextCommand
 * walks them one GO-separated batch at a time, with the caller carrying the line index between
 * calls. ParseInsertFactoryModelScript fills an XML value into a template script and writes the
 * result to a target folder.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Globalization;

using Quavoria.UP.Base.Database.Models;
using Services = Quavoria.UP.Base.WebApi;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Database.Models
{
    public static class Utility
    {
        /// <summary>
        /// Marks each DataTable column with the TableName, Referenced2Table, IsUniqueIndexColumn,
        /// IsPrimaryKeyColumn and IsIdentity extended properties, taken from the matching
        /// DatabaseColumn; columns with no match are left untouched.
        /// </summary>
        public static void TransferDataTableMetadata(DataTable dataTable, List<DatabaseTable> databaseTables)
        {
            string keyName = "";
            foreach (DatabaseTable table in databaseTables)
            {
                foreach (DatabaseColumn col in table.Columns)
                {
                    // The key matches the default alias written by GetSelectCommand, e.g. column
                    // Id of table Orders is looked up as "Orders-Id".
                    keyName = col.TableName + "-" + col.ColumnName;
                    if (dataTable.Columns.Contains(keyName))
                    {
                        DataColumn dataColumn = dataTable.Columns[keyName];

                        // Each property is only added when absent, so values already on the
                        // column, or set by an earlier table in the list with the same key, are
                        // kept rather than overwritten.
                        if(!dataColumn.ExtendedProperties.ContainsKey("TableName"))
                        {
                            dataColumn.ExtendedProperties.Add("TableName", table.TableName);
                        }

                        if (!dataColumn.ExtendedProperties.ContainsKey("Referenced2Table"))
                        {
                            if (col.IsReferenced2Table)
                            {
                                dataColumn.ExtendedProperties.Add("Referenced2Table", true);
                            }
                            else
                            {
                                dataColumn.ExtendedProperties.Add("Referenced2Table", false);
                            }
                        }

                        if (!dataColumn.ExtendedProperties.ContainsKey("IsUniqueIndexColumn"))
                        {
                            if (col.IsUniqueIndexColumn)
                            {
                                dataColumn.ExtendedProperties.Add("IsUniqueIndexColumn", true);
                            }
                            else
                            {
                                dataColumn.ExtendedProperties.Add("IsUniqueIndexColumn", false);
                            }
                        }

                        if (!dataColumn.ExtendedProperties.ContainsKey("IsPrimaryKeyColumn"))
                        {
                            if (col.IsPrimaryKeyColumn)
                            {
                                dataColumn.ExtendedProperties.Add("IsPrimaryKeyColumn", true);
                            }
                            else
                            {
                                dataColumn.ExtendedProperties.Add("IsPrimaryKeyColumn", false);
                            }
                        }

                        if (!dataColumn.ExtendedProperties.ContainsKey("IsIdentity"))
                        {
                            if (col.IsIdentity)
                            {
                                dataColumn.ExtendedProperties.Add("IsIdentity", true);
                            }
                            else
                            {
                                dataColumn.ExtendedProperties.Add("IsIdentity", false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the column list from every column of every table, then a FROM clause from the
        /// model's join rules; returns an empty string when tables is empty.
        /// </summary>
        public static string GetSelectCommand(List<DatabaseTable> tables, IThematicModel tm, bool updateOnly = false, int topN = 0)
        {
            string command = "";
            string fromWhereClause = "";
            string columnValue = "";
            if (tables.Count > 0)
            {
                command += "SELECT ";

                // updateOnly takes precedence over topN: TOP(0) yields the result schema with no
                // rows, while topN = 50 gives "SELECT  TOP(50) ".
                if(updateOnly)
                {
                    command += " TOP(0) ";
                }
                else if (topN > 0)
                {
                    command += " TOP(" + topN.ToString() + ") ";
                }

                foreach (DatabaseTable table in tables)
                {
                    foreach (DatabaseColumn col in table.Columns)
                    {
                        // Matching is by column name only, so a column name that appears in
                        // several tables picks up the same first matching ColumnValue for each of
                        // them.
                        if (tm.BaseTables.SelectionColumns.Any(i => i.ColumnValues.Any(j => j.ColumnName == col.ColumnName)))
                        {
                            ColumnValue columnInfo = (from i in tm.BaseTables.SelectionColumns
                                               where i.ColumnValues.Any(j => j.ColumnName == col.ColumnName)
                                               select i).First().ColumnValues.Where(j => j.ColumnName == col.ColumnName).First();

                            if (!columnInfo.Ignore)
                            {
                                // A non-null Value is emitted as-is in place of the column
                                // reference; otherwise the column is written as
                                // ParentTable.ColumnName.
                                if (columnInfo.Value != null)
                                {
                                    columnValue = (columnInfo.Value).ToString();
                                }
                                else
                                {
                                    columnValue = columnInfo.ParentTable + "." + columnInfo.ColumnName;
                                }

                                // An aggregate wraps the expression, e.g. SUM with Orders.Amount
                                // becomes "SUM(Orders.Amount)".
                                if (!string.IsNullOrEmpty(columnInfo.AggregateFunction))
                                {
                                    columnValue = columnInfo.AggregateFunction + "(" + columnValue + ")";
                                }

                                if (columnInfo.AliasName != "")
                                {
                                    columnValue += " As [" + columnInfo.AliasName + "],";
                                }
                                else
                                {
                                    // With no alias the output name follows the
                                    // "ParentTable-ColumnName" pattern that
                                    // TransferDataTableMetadata searches for.
                                    columnValue += " As [" + columnInfo.ParentTable + "-" + columnInfo.ColumnName + "],";
                                }
                                command += columnValue;
                            }
                        }
                        else if(col.IsReferenced2Table)
                        {

                            // A referenced column needs a matching relationship entry on its
                            // table; First() throws InvalidOperationException when there is none.
                            TableRelationship tRel = (from i in table.Relationships
                                                      where i.ColumnName == col.ColumnName
                                                      select i).First();


                            string refTableName = tRel.ReferencedTable;
                            string refColName = tRel.ReferencedColumn;

                            // The foreign-key column is only selected when its referenced table is
                            // not part of this query; otherwise it is left out of the column list.
                            if (!(from i in tables
                                  where i.TableName == refTableName
                                  select i).Any())
                            {
                                columnValue = "[" + table.TableName + "].[" + col.ColumnName + "] As [" + table.TableName + "-" + col.ColumnName + "],";
                                command += columnValue;
                            }
                        }
                        else
                        {
                            columnValue = "[" + table.TableName + "].[" + col.ColumnName + "] As [" + table.TableName + "-" + col.ColumnName + "],";
                            command += columnValue;

                        }

                    }
                }

                // Drops the trailing comma left by the last column expression.
                command = command.Remove(command.Length - 1, 1);

                command += " FROM ";

                DatabaseTable fromTable = tables[0];

                if (tm.BaseTables.JoinRules.Count != 0)
                {
                    foreach (SqlJoinRule rule in tm.BaseTables.JoinRules)
                    {
                        // Single() throws unless each table named in the rule occurs exactly once
                        // in tables.
                        DatabaseTable leftTable = tables.Where(i => i.TableName == rule.TablesToJoin.Item1).Single();
                        DatabaseTable rightTable = tables.Where(i => i.TableName == rule.TablesToJoin.Item2).Single();

                        if (rule.ColumnsToJoin.Count > 0)
                        {
                            // Only the first rule writes its left table; later rules append just
                            // the right table, so the rules must be ordered so each new table
                            // joins onto ones already in the clause.
                            if (rule == tm.BaseTables.JoinRules.First())
                            {
                                command += "[" + leftTable.TableName + "] " + GetEnumDescription(rule.JoinType) + " [" + rightTable.TableName + "]";
                            }
                            else
                            {
                                command += " " + GetEnumDescription(rule.JoinType) + " [" + rightTable.TableName + "]";
                            }

                            // The first column pair starts the ON condition and later pairs are
                            // chained with AND; the pair texts are inserted unchanged, so they
                            // must already be valid column references.
                            foreach (StringPair columnPair in rule.ColumnsToJoin)
                            {
                                if (columnPair == rule.ColumnsToJoin.First())
                                {
                                    command += " ON " + columnPair.Item1 + " = " + columnPair.Item2;
                                }
                                else
                                {
                                    command += " AND " + columnPair.Item1 + " = " + columnPair.Item2;
                                }
                            }
                        }
                        else if (leftTable.Relationships.Any(i => i.TableName == rightTable.TableName))
                        {
                            TableRelationship relationship = leftTable.Relationships.Where(i => i.TableName == rightTable.TableName).First();

                            if (rule == tm.BaseTables.JoinRules.First())
                            {
                                command += "[" + relationship.ReferencedTable + "] " + GetEnumDescription(rule.JoinType) + " [" + relationship.TableName + "] ON [" + relationship.ReferencedTable + "].[" + relationship.ReferencedColumn + "] = [" + relationship.TableName + "].[" + relationship.ColumnName + "]";
                            }
                            else
                            {
                                command += " " + GetEnumDescription(rule.JoinType) + " [" + relationship.TableName + "] ON [" + relationship.ReferencedTable + "].[" + relationship.ReferencedColumn + "] = [" + relationship.TableName + "].[" + relationship.ColumnName + "]";
                            }
                        }
                    }
                }
                else
                {
                    // With no join rules only the first table is used, written without brackets.
                    command += fromTable.TableName;
                }

                command += fromWhereClause;
            }
            return command;
        }

        /// <summary>
        /// Returns the text of the enum member's DescriptionAttribute, or the member name when it
        /// has none; this is how the join rule's JoinType becomes SQL text.
        /// </summary>
        private static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            return (attributes != null && attributes.Any()) ? attributes.First().Description : value.ToString();
        }

        /// <summary>
        /// Builds a SQL literal from the runtime type name. A null value throws. Other types are
        /// converted with the invariant culture, so numbers always use a period as decimal separator.
        /// </summary>
        public static string GetSqlConformedValue(object value)
        {
            // The branch is chosen by the runtime type's short name, so only DateTime and String
            // get quoted; all other types are emitted unquoted.
            string name = value.GetType().Name;
            string sqlValue = "";

            if (name == "DateTime")
            {
                DateTime date = (DateTime)value;
                // Uses a 24-hour clock with whole seconds, so any fractional seconds are dropped.
                sqlValue = "'" + date.ToString("yyyy-MM-dd HH:mm:ss") + "'"; // sql compatible date
            }
            else if (name == "String")
            {
                // Single quotes are doubled, so the text it's becomes 'it''s'.
                sqlValue = "'" + value.ToString().Replace("'", "''") + "'";
            }
            else
            {
                // For example, the decimal 3.5 becomes 3.5 regardless of the current culture.
                sqlValue = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return sqlValue;
        }

        /// <summary>
        /// Rewinds the stream to its start and returns every line trimmed; empty lines are kept so
        /// that line indexes stay aligned for GetNextCommand.
        /// </summary>
        public static List<string> ReadUpdateSqlScript(Stream stream)
        {
            List<string> lines = new List<string>();

            StreamReader reader = new StreamReader(stream);
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            string line = reader.ReadLine();
            while (line != null)
            {
                line = line.Trim();
                lines.Add(line);
                line = reader.ReadLine();
            }

            return lines;
        }

        public static string GetVersionFromUpdateSqlScript(Stream stream)
        {
            string line = "";
            string versionKey = "SET @scriptVersion = ";

            StreamReader reader = new StreamReader(stream);
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            line = reader.ReadLine();
            while (line != null)
            {
                line = line.Trim();
                if (line.Contains(versionKey))
                {
                    // For "SET @scriptVersion = '1.2.3'" the second split element is " '1.2.3'",
                    // which becomes "1.2.3"; only the text between the first and second '=' is
                    // used.
                    string[] splits = line.Split(new char[] { '=' });
                    if (splits.Length > 1)
                    {
                        return splits[1].Replace("'","").Trim();
                    }
                    else
                    {
                        return "";
                    }
                }
                line = reader.ReadLine();
            }

            // Reached only when no line matched, so the result is null.
            return line;
        }

        /// <summary>
        /// Collects lines from index lineId up to the next line that is exactly GO, skipping empty
        /// lines and ending each kept line with CRLF. For lines [a, GO, b, GO] and lineId 0 the
        /// first call yields "a" and sets lineId to 2, the second yields "b" and sets lineId to 4,
        /// and the third returns false.
        /// </summary>
        public static bool GetNextCommand(List<string> commands, StringBuilder sqlCommand, ref int lineId)
        {
            bool bFound = false;

            try
            {
                string line;
                // Clears the builder so every call returns only its own batch.
                sqlCommand.Length = 0;
                int counter = 0;
                foreach (string tempLine in commands)
                {
                    if (counter >= lineId)
                    {
                        line = tempLine.Trim();
                        // Compared case-sensitively after trimming; the GO line itself is not
                        // added to the batch.
                        if (line == "GO")
                        {
                            // Points past the GO line, so the next call starts with the following
                            // batch.
                            lineId = counter + 1;
                            bFound = true;
                            break;
                        }
                        else
                        {
                            if (line != "")
                            {
                                sqlCommand.Append(line);
                                sqlCommand.Append("\r\n");
                            }
                        }
                    }

                    counter++;
                }
            }
            catch (Exception)
            {
                // Any exception is reported the same way as reaching the end with no further GO
                // line.
                bFound = false;
            }

            return bFound;
        }

        public static string ParseInsertFactoryModelScript(string path, string xml)
        {
            string errorMsg = "";

            try
            {

                // CodeBase is a URI, so the path is unescaped to turn sequences such as %20 back
                // into spaces before the SqlScripts folder is appended.
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // The template is read as Windows-1252.
                StreamReader reader = new StreamReader(Uri.UnescapeDataString(Path.GetDirectoryName(uriBuilder.Uri.AbsolutePath)) + "\\SqlScripts\\InsertFactoryModelScript.sql", Encoding.GetEncoding(1252));
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                string line;
                List<string> lines = new List<string>();
                line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Contains("SET @xml"))
                    {
                        // Quotes in the XML are doubled so it remains a single SQL string literal;
                        // a null XML gives an empty literal.
                        line = "SET @xml = '" + (xml ?? "").Replace("'", "''") + "'";
                    }
                    lines.Add(line);
                    line = reader.ReadLine();
                }

                // The output file keeps the template's name and is placed under path;
                // File.WriteAllLines writes it as UTF-8.
                File.WriteAllLines(Services.ConcatWSeparator.Concat(path, @"\", "InsertFactoryModelScript.sql"), lines);
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
            }

            return errorMsg;
        }
    }
}
