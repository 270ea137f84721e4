namespace Quavoria.UP.Base.WebApi
{
    /// <summary>
    /// Serialization format.
    /// </summary>
    public enum SerializationType
    {
        Xml,
        Binary,
        /// <summary>
        /// DataTable or DataSet as JSON, read with DataTableCustomFormatter.
        /// </summary>
        Custom
    }
}
