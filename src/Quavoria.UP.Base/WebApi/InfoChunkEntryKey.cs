namespace Quavoria.UP.Base.WebApi
{
    /// <summary>
    /// Keys of entries in an info chunk.
    /// </summary>
    public static class InfoChunkEntryKey
    {
        #region Public Members

        /// <summary>
        /// Line instance as serialized <see cref="FMLine"/> object, e.g. as serialized xml.
        /// </summary>
        public const string Line = "Line";

        /// <summary>
        /// Hierarchical path displayed to user instead of target name as serialized <see cref="string"/> object, e.g. as serialized xml.
        /// </summary>
        public const string PresentationPath = "PresentationPath";

        /// <summary>
        /// Name displayed to user instead of target name as serialized <see cref="string"/> object, e.g. as serialized xml.
        /// </summary>
        public const string PresentationReportValue = "PresentationReportValue";

        #endregion
    }
}
