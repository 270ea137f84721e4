/*
 * How a where part joins: omitted (0, default), AND, or OR.
 */
namespace Quavoria.UP.Base.Models
{
    public enum SqlWhere
    {
        Omit = 0,
        AndConcatenation = 1,
        OrConcatenation = 2
    }
}
