/*
 * Thematic model that adds one integer shift id, taken by GetRejectsByShift and its DO variant.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IRejectsByShift : IThematicModel
    {
        #region Public Properties
        public int ShiftId { get; set; }
        #endregion
    }
}
