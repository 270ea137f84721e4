using Ssp = Quavoria.UP.Base.Models.ResultDatabase.SvalStatDistParameters;

namespace Quavoria.UP.Base.Interfaces
{
    /// <summary>
    /// Supplies the distribution parameters for single value statistics.
    /// </summary>
    public interface IGetSvalStatDistParameters
    {
        public Ssp GetSvalStatDistParameters();
    }
}
