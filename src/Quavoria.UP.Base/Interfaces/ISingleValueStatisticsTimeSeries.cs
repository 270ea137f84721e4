/*
 * Time-series variant holding base and distribution parameter sets, the types
 * IGetSvalStatParameters and IGetSvalStatDistParameters supply, plus a selected-instrument getter.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ISingleValueStatisticsTimeSeries : ISingleValueStatistics
    {
        #region Public Methods

        public SvalStatParameters BaseParameters { get; set; }
        public SvalStatDistParameters DistributionParameters { get; set; }
        public string GetSelectedInstrument();

        #endregion
    }
}
