/*
 * The two values IResultHistory.HistoryType takes: count (0) or rejects (1).
 */
namespace Quavoria.UP.Base.Models
{
    public enum ResultHistoryType
    {
        ResultHistoryCount = 0,

        ResultHistoryRejects = 1
    }
}
