namespace Quavoria.Project
{
    /// <summary>
    /// A callback registered under a reason in ApplicationCallback; tag is what the caller hands on.
    /// </summary>
    public delegate void ApplicationCallbackDelegate(object tag);
}
