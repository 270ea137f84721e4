/*
 * Extension methods that hand a list of filter records or result-count overview records to
 * Translater and return its list, giving an empty list instead of calling it when the source list
 * is null.
 */
namespace Quavoria.UP.Reporting.Tools;

using System.Collections.Generic;
using Base.Models;
using Base.Models.ResultDatabase;

public static class LocalizeDataEntry
{
    public static List<FilterDocOds_Record> TranslatedList(this List<FilterDocOds_Record> srcList)
    {
        var retVal = new List<FilterDocOds_Record>();
        if (srcList != null)
        {
            retVal = Translater<FilterDocOds_Record>.TranslateTheList(srcList);
        }

        return retVal;
    }
    public static List<ResultCountOverviewOds_Record> TranslatedList(this List<ResultCountOverviewOds_Record> srcList)
    {
        var retVal = new List<ResultCountOverviewOds_Record>();
        if (srcList != null)
        {
            retVal = Translater<ResultCountOverviewOds_Record>.TranslateTheList(srcList);
        }

        return retVal;
    }
}
