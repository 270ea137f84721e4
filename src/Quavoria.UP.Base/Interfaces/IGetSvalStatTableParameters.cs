/*
 * Supplies the SvalStatTableParameters type held by ISingleValueStatisticsTable.Parameters.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IGetSvalStatTableParameters
    {
        public SvalStatTableParameters GetSvalStatTableParameters();
    }
}
