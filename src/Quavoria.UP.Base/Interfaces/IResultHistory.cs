/*
 * Thematic model for result history: HistoryType is ResultHistoryCount or ResultHistoryRejects,
 * and Parameters holds the ResultHistoryParameters.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IResultHistory : IThematicModel
    {
        #region Public Properties
        public ResultHistoryType HistoryType { get; set; }

        public ResultHistoryParameters Parameters { get; set; }
        #endregion
    }
}
