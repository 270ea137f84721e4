/*
 * Boxplot variant of ISingleValueStatistics whose Parameters are typed SvalStatStickParameters,
 * the type GetSvalStickParameters supplies.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ISingleValueStatisticsBoxplot : ISingleValueStatistics
    {
        #region Public Properties
        public SvalStatStickParameters Parameters { get; set; }
        #endregion
    }
}
