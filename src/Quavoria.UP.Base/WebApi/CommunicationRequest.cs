/*
 * Holds one string constant, WebApiRequest, whose value equals its name.
 */
namespace Quavoria.UP.Base.WebApi
{
    public static class CommunicationRequest
    {
        public const string WebApiRequest = "WebApiRequest";
    }
}
