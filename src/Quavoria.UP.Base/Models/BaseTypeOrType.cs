/*
 * Chooses between base type (0) and type (1); default is BaseType.
 */
namespace Quavoria.UP.Base.Models
{
    public enum BaseTypeOrType
    {
        BaseType = 0,
        Type = 1
    }
}
