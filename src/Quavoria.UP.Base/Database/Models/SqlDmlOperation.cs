/*
 * Records a DML operation's table name, affected row count, duration as a float and command type.
 */
namespace Quavoria.UP.Base.Database.Models
{
    public class SqlDmlOperation
    {
        public string TableName { get; set; }
        public int AffectedRows { get; set; }
        public float Duration { get; set; }
        public SqlCommandType CommandType { get; set; }

        public SqlDmlOperation()
        { 
        }

        /// <summary>
        /// Sets all four properties from the arguments.
        /// </summary>
        public SqlDmlOperation(string tableName, int affectedRows, float duration, SqlCommandType commandType)
        {
            TableName = tableName;
            AffectedRows = affectedRows;
            Duration = duration;
            CommandType = commandType;
        }
    }
}
