/*
 * Supplies a SvalStatStickParameters object, the same type
 * ISingleValueStatisticsBoxplot.Parameters holds.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IGetSvalStickParameters
    {
        #region Public Methods

        public SvalStatStickParameters GetSvalStickParameters();

        #endregion
    }
}
