using System.Collections.Generic;
using Kvo = Quavoria.UP.Base.Models.KeyValueObject;

namespace Quavoria.UP.Base.Interfaces
{
    /// <summary>
    /// A query model that carries the production lines to report activity for.
    /// </summary>
    public interface ILinesActivity : IThematicModel
    {
        #region Public Properties

        List<Kvo> Lines { get; set; }

        #endregion
    }
}
