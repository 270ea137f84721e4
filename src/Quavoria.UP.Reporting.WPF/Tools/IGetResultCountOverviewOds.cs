/*
 * Contract for supplying result count overview records; RejectByShiftViewModel implements it and
 * takes its unit counts from these records.
 */
using System.Collections.Generic;

using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Reporting.WPF.Tools
{
    public interface IGetResultCountOverviewOds
    {
        List<ResultCountOverviewOds_Record> GetResultCountOverviewOds();
    }
}
