/*
 * Checks that report texts come from the embedded resources: header strings built as the report
 * view models build them, and TranslatedList, which returns translated copies of record lists and
 * leaves the source untouched.
 */
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Xunit;

namespace Quavoria.UP.Reporting.Tests
{
    public class ReportTranslationTests
    {
        [Fact]
        public void ReportEnvironment_HeaderTextsComeFromTheEmbeddedResources()
        {
            // Filled as the report view models do; the views build the title from it.
            var re = new ReportEnvironment { LineName = RepLangResource.RepLine + " A ", SubtitleInfo = RepLangResource.RepLastN };
            // Two spaces are expected: LineName ends with a space and the title join adds another.
            Assert.Equal("Line A  Production Statistics", re.LineName + " " + RepLangResource.ProductionStatistics);
            Assert.Equal("Last N", re.SubtitleInfo);
            Assert.Equal("Internal", RepLangResource.ResourceManager.GetString("Classification_Internal"));
        }

        [Fact]
        public void TranslatedList_FilterDoc_TranslatesKnownKeysOnCopies()
        {
            var src = new List<FilterDocOds_Record>
            {
                new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "TypeA, TypeB", 1),
                new FilterDocOds_Record("NoSuchKey", "x", 2)
            };

            // The key in ParamName is translated when the resources know it; unknown keys stay as
            // they are.
            var result = src.TranslatedList();

            Assert.Equal("Restrict to Type", result[0].ParamName);
            Assert.Equal("TypeA, TypeB", result[0].ParamValue);
            Assert.Equal("NoSuchKey", result[1].ParamName);
            Assert.Equal(2, result[1].SortId);
            // The source record still holds its key, so the translation went into a copy.
            Assert.Equal("SelectionStore_Sect_TypeSelection", src[0].ParamName);
        }

        [Fact]
        public void TranslatedList_ResultCountOverview_TranslatesIdentifier()
        {
            var src = new List<ResultCountOverviewOds_Record> { new ResultCountOverviewOds_Record("RepOverall", 95, 2, 3, 100) };

            var result = src.TranslatedList();

            Assert.Equal("Overall", result[0].Identifier);
            // Counts pass through unchanged, such as BadUnits, the value 3 given fourth.
            Assert.Equal(3, result[0].BadUnits);
            Assert.Equal("RepOverall", src[0].Identifier);
        }

        [Fact]
        public void TranslatedList_NullSourceGivesEmptyList()
        {
            // Being extension methods, they can be called on a null list, which yields an empty
            // list.
            Assert.Empty(((List<FilterDocOds_Record>)null).TranslatedList());
            Assert.Empty(((List<ResultCountOverviewOds_Record>)null).TranslatedList());
        }
    }
}
