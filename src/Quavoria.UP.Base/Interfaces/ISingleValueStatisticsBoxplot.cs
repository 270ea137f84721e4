using Rs = Quavoria.UP.Base.Models.ResultDatabase.SvalStatistic_Record;
using Ssp = Quavoria.UP.Base.Models.ResultDatabase.SvalStatStickParameters;

namespace Quavoria.UP.Base.Interfaces
{
    /// <summary>
    /// Boxplot statistics model, configured by the stick parameters.
    /// </summary>
    public interface ISingleValueStatisticsBoxplot : ISingleValueStatistics
    {
        #region Public Properties
        public Ssp Parameters { get; set; }
        #endregion
    }
}
