/*
 * Names SQL clauses: Where 0, Select 1, Group 2, Order 3.
 */
namespace Quavoria.UP.Base.Models
{
    public enum SqlPart
    {
        Where = 0,
        Select = 1,
        Group = 2,
        Order = 3
    }
}
