namespace Quavoria.Project
{
    /// <summary>
    /// The format ObjectSerializer writes a stored object in.
    /// </summary>
    public enum eSerializationFormat { Xml, Json, Zipped }
}
