/*
 * Declares a thematic model holding a list of KeyValueObject entries;
 * IResultDbCommands.GetLinesActivity takes it.
 */
using System.Collections.Generic;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ILinesActivity : IThematicModel
    {
        #region Public Properties

        List<KeyValueObject> Lines { get; set; }

        #endregion
    }
}
