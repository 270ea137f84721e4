/*
 * Supplies the SvalStatDistParameters type that
 * ISingleValueStatisticsTimeSeries.DistributionParameters holds.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IGetSvalStatDistParameters
    {
        public SvalStatDistParameters GetSvalStatDistParameters();
    }
}
