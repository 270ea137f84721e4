/*
 * Contract for a view model that supplies the reject-by-shift report parameters.
 */
namespace Quavoria.UP.Reporting.WPF.Reports.RejectByShift
{
    public interface IGetRejectByShiftParameters
    {
        RejectByShiftParameters GetRejectByShiftParameters();
    }
}
