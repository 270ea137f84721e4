/*
 * Enumerations shared by the database layer: join kinds, SQL command types, database roles, object
 * kinds, update outcomes, server hosts, command rules and permission levels.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quavoria.UP.Base.Database.Models
{
    public enum SqlJoin
    {
        /// <summary>
        /// The Description text can only be read through reflection on the enum field; the member
        /// name itself has no space.
        /// </summary>
        [Description("Inner Join")]
        InnerJoin,
        [Description("Left Join")]
        LeftJoin,
        [Description("Right Join")]
        RightJoin
    }
    public enum SqlCommandType
    {
        Select,
        Update,
        Insert,
        Delete,
        Create
    }

    public enum QuavoriaDbType
    {
        Unspecified,
        ResultDb,
        ParamDb,
        PersistenceDb
    }

    public enum SqlObjectType
    {
        /// <summary>
        /// The explicit values start at 1, so default(SqlObjectType), which is 0, names no member.
        /// </summary>
        Tables = 1,
        Procedures = 2,
        Views = 3
    }

    public enum DatabaseUpdate
    {
        Failure,
        Success,
        UpToDate
    }

    public enum SqlServerHost
    {
        MsSqlServer,
        MySql
    }

    public enum SqlCommandRule
    {
        NoRule,
        Base,
        Reference,
        Join,
        Permute
    }

    public enum DbPermission
    {
        Read,
        Edit
    }
}
