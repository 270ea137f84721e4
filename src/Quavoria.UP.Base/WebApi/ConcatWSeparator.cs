/*
 * Joins in1 and in2 with sep, skipping sep when in1 already ends with it: "api/" and "x" give
 * "api/x".
 */
namespace Quavoria.UP.Base.WebApi
{
    public static class ConcatWSeparator
    {
        public static string Concat(string in1, string sep, string in2)
        {
            if (in1.EndsWith(sep))
                return in1 + in2;
            else
                return in1 + sep + in2;
        }
    }
}
