/*
 * Contract for fetching the additional info records that belong to a given pkIdent string.
 */
using System.Collections.Generic;

using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Reporting.WPF.Tools
{
    public interface IGetAdditionalInfoOds
    {
        List<AdditionalInfoOds_Record> GetAdditionalInfoOds(string pkIdent);
    }
}
