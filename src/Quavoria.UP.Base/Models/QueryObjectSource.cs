/*
 * Source kinds for a query object; Undefined (0) is the unset default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum QueryObjectSource
    {
        Undefined = 0,

        Database = 1,
        
        StringResource = 2,

        ViewModel = 3
    }
}
