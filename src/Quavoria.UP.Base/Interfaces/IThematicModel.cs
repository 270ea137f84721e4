/*
 * Base of the thematic model interfaces: holds the query object collection, the base table
 * selection and the selected WebApiCommand.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.FileDownload;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IThematicModel
    {
        #region Public Properties

        QueryObjectCollection QueryObjectList { get; set; }
        TableSelectionObject BaseTables { get; set; }
        WebApiCommand SelectedCommand { get; set; }
        #endregion
    }
}
