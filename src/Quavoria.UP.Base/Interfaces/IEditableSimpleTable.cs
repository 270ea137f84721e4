/*
 * Declares a thematic model whose edits are carried as a list of DatabaseRowDML rows.
 */
using Quavoria.UP.Base.Database.Models;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IEditableSimpleTable : IThematicModel
    {
        #region Public Properties
        List<DatabaseRowDML> Rows
        {
            get;
            set;
        }
        #endregion
    }
}
