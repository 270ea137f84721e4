/*
 * Kinds of query object, from Undefined (0, the default) to StaticSql (9), numbered without gaps.
 */
namespace Quavoria.UP.Base.Models
{
    public enum QueryObjectType
    {
        Undefined = 0,

        Boolean = 1,

        DateTime = 2,

        IdNameTable = 3,

        ValueRange = 4,

        ValueList = 5,

        TopN = 6,

        GroupBy = 7,

        OrderBy = 8,

        StaticSql = 9
    }
}
