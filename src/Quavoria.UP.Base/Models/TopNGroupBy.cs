/*
 * Top-N grouping, ErrorCode (0) to Channel (8); Type is 1 here but 5 in QueryObjectTarget.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TopNGroupBy
    {
        ErrorCode = 0,

        Type = 1,

        BaseType = 2,

        TestBench = 3,

        Instrument = 4,

        Parameter = 5,

        Mode = 6,

        Location = 7,

        Channel = 8
    }
}
