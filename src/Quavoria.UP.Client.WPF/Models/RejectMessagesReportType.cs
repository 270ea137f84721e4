
/*
 * Names three report kinds: reject messages, all tests, and serial number.
 */
namespace Quavoria.UP.Client.WPF.Models
{
    public enum RejectMessagesReportType
    {
        RejectMessages,
        AllTests,
        SerialNumber,
    }
}
