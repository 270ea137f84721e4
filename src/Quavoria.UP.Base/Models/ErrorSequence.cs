/*
 * Which errors to take: first, N, or all, numbered 0 to 2.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ErrorSequence
    {
        FirstError = 0,
        
        NErrors = 1,
        
        AllErrors = 2
    }
}
