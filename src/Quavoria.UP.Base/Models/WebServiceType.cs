/*
 * Service kinds; Undefined (0) is the unset default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum WebServiceType
    {
        Undefined = 0,
        WebApi = 1,
        AuthenticationService = 2,
        SerializationService = 3
    }
}
