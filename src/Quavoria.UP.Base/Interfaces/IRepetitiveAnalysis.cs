/*
 * Thematic model with an integer repetition limit, the input of
 * IResultDbCommands.GetRepetitionCount.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IRepetitiveAnalysis : IThematicModel
    {
        #region Public Properties
        public int MaxRepetitions { get; set; }
        #endregion
    }
}
