namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// The form in which the web service returns a result.
    /// </summary>
    public enum WebApiReturnType
    {
        DataTable,
        Report,
        Xml,
        View,
        File,
        /// <summary>
        /// No result is requested.
        /// </summary>
        None
    }
}
