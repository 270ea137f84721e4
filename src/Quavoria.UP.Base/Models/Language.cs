/*
 * Language codes with auto first, so auto (0) is the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum Language
    {
        auto,
        en,
        de,
        zh,
        cs,
        es,
        hu,
        it,
        ko,
        pt,
        sk
    }
}
