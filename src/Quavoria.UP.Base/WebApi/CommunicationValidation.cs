namespace Quavoria.UP.Base.WebApi
{
    /// <summary>
    /// Result of the client and service version check.
    /// </summary>
    public enum CommunicationValidation
    {
        // First, so it is the value of a response whose service sent no check (service version 1).
        Undefined,
        Compatible,
        ClientOutdated,
        ServiceOutdated,
    }
}
