/*
 * Declares one method that supplies the ResultHistoryParameters type held by
 * IResultHistory.Parameters.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IGetResultHistoryParameters
    {
        #region Public Methods

        public ResultHistoryParameters GetParameters();

        #endregion
    }
}
