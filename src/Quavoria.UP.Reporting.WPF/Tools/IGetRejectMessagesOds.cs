/*
 * Contract through which a report view gets the reject message records it binds as a report data
 * source.
 */
using System.Collections.Generic;

using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;



namespace Quavoria.UP.Reporting.WPF.Tools
{
    public interface IGetRejectMessagesOds
    {
        List<RejectMessageOds_Record> GetRejectMessageOds();
    }
}
