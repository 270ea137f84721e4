/*
 * Base of the table, boxplot and time-series statistics models. StatisticsType holds the kind,
 * MultipleSelectionTargets is read-only, and GetSelectedItemName returns a name for one target.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.FileDownload;

using System.Collections.Generic;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ISingleValueStatistics : IThematicModel
    {
        #region Public Properties
        public SingleValueStatistics StatisticsType { get; set; }
        public List<QueryObjectTarget> MultipleSelectionTargets { get; }
        #endregion

        #region Public Methods

        public string GetSelectedItemName(QueryObjectTarget target);

        #endregion
    }
}
