namespace Quavoria.UP.Reporting.WPF.Reports.RejectByShift
{
    /// <summary>
    /// Values for the reject-by-shift report that are not per-row data.
    /// </summary>
    public class RejectByShiftParameters
    {
        /// <summary>
        /// Set again on every InsertData call.
        /// </summary>
        public string HeaderTitle { get; set; }

        public RejectByShiftParameters()
        {
        }
    }
}
