/*
 * Contract for supplying the result count history records to a report.
 */
using System.Collections.Generic;

using Quavoria.UP.Base;
using Quavoria.UP.Base.Models.ResultDatabase;
namespace Quavoria.UP.Reporting.WPF.Tools
{
    public interface IGetResultCountHistory
    {
        List<ResultCountHistory_Record> GetResultCountHistory();
    }
}
