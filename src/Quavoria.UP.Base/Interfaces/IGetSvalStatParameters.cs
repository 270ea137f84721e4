using Ssp = Quavoria.UP.Base.Models.ResultDatabase.SvalStatParameters;

namespace Quavoria.UP.Base.Interfaces
{
    /// <summary>
    /// Supplies the base parameters for single value statistics.
    /// </summary>
    public interface IGetSvalStatParameters
    {
        #region Public Methods
        public Ssp GetSvalStatParameters();
        #endregion
    }
}
