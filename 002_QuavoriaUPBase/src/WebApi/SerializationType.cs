namespace Quavoria.UP.Base.WebApi
{
    /// <summary>
    /// Serialization format.
    /// </summary>
    public enum SerializationType
    {
        Xml,
        Binary
    }
}
