using Sp = Quavoria.UP.Base.Models.ResultDatabase.SvalStatStickParameters;

namespace Quavoria.UP.Base.Interfaces
{
    /// <summary>
    /// Supplies the stick parameters for single value statistics.
    /// </summary>
    public interface IGetSvalStickParameters
    {
        #region Public Methods

        public Sp GetSvalStickParameters();

        #endregion
    }
}
