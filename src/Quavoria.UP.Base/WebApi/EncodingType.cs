/*
 * Encoding choice; XML is 0 and the default, then JSON and JSONARY.
 */
namespace Quavoria.UP.Base.WebApi
{
    public enum EncodingType
    {
        XML,
        JSON,
        JSONARY
    }
}
