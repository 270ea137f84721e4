/*
 * Table variant of ISingleValueStatistics; Parameters has the type IGetSvalStatTableParameters
 * supplies.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ISingleValueStatisticsTable : ISingleValueStatistics
    {
        #region Public Properties

        public SvalStatTableParameters Parameters { set; get; }

        #endregion
    }
}
