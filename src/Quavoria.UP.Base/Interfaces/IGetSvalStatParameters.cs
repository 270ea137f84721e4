/*
 * Supplies the SvalStatParameters type held by ISingleValueStatisticsTimeSeries.BaseParameters,
 * through one method.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IGetSvalStatParameters
    {
        #region Public Methods
        public SvalStatParameters GetSvalStatParameters();
        #endregion
    }
}
