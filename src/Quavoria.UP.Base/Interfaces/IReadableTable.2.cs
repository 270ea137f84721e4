/*
 * Declares a thematic model for reading a table: schema-only or data loading, a row count and the
 * where-part switch.
 */
using Quavoria.UP.Base.Database.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IReadableTable : IThematicModel
    {
        #region Public Properties
        bool LoadSchemaOnly { get; set; }
        bool SelectData{ get; set; }
        int LoadNRows { get; set; }
        bool IncludeWherePart { get; set; }
    }
    #endregion
}
