/*
 * Thematic model with a RejectsOnly flag and Serial string, taken by GetRejectMessages and
 * GetAdditionalInfo.
 */
using Quavoria.UP.Base.Database.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IRejectMessages : IThematicModel
    {
        #region Public Properties
        bool RejectsOnly { get; set; }

        string Serial { get; set; }
        #endregion
    }
}
