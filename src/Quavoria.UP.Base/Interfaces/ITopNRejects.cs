/*
 * Thematic model adding the integer N used by IResultDbCommands.GetTopNRejects.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ITopNRejects : IThematicModel
    {
        #region Public Properties
        int TopNCount { get; set; }
        #endregion
    }
}
