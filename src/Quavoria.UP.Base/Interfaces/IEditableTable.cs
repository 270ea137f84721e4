/*
 * Declares a thematic model for table edits: a SqlCommandType, three DatabaseRow slots for update,
 * copy and single-row use, and separate insert, update and delete flags plus a DeleteTarget
 * string.
 */
using Quavoria.UP.Base.Database.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IEditableTable : IThematicModel
    {
        #region Public Properties

        SqlCommandType CommandType
        {
            get;
            set;
        }

        DatabaseRow Row2Update
        {
            get;
            set;
        }

        DatabaseRow Row2Copy
        {
            get;
            set;
        }

        DatabaseRow SingleRow
        {
            get;
            set;
        }

        /// <summary>
        /// IReadableTable declares the same IncludeWherePart, so a class implementing both
        /// satisfies both with one property.
        /// </summary>
        bool IncludeWherePart
        {
            get;
            set;
        }

        bool InsertData
        {
            get;
            set;
        }

        bool UpdateData
        {
            get;
            set;
        }

        bool DeleteData
        {
            get;
            set;
        }

        string DeleteTarget
        {
            get;
            set;
        }
        #endregion
    }
}
