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

        /// <summary>
        /// Unit counts of the overall result count record: good, bad, warnings (suspicious), not
        /// evaluated (critical) and all units.
        /// </summary>
        public int Good { get; set; }
        public int Reject { get; set; }
        public int Suspicious { get; set; }
        public int Critical { get; set; }
        public int Total { get; set; }

        /// <summary>
        /// The values of the column named by HeaderTitle that occur in the rejects, comma separated.
        /// </summary>
        public string Selected { get; set; }

        public RejectByShiftParameters()
        {
        }
    }
}
