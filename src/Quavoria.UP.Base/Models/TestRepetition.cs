/*
 * Values start at 2, so default(TestRepetition) is 0 and names no member.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TestRepetition
    {
        LastTest = 2,
        FirstTest = 3,
        CurrentRejects = 4,
        DirectTest = 5,
        NTests = 6,
        AllTests = 7
    }
}
