namespace Quavoria.UP.Base.WebApi
{
    /// <summary>
    /// Result of the client and service version check.
    /// </summary>
    public enum CommunicationValidation
    {
        Compatible,
        ClientOutdated,
        ServiceOutdated,
    }
}
