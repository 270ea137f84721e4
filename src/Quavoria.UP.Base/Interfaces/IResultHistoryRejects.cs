/*
 * Extends IResultHistory with rejects parameters, so one object carries both parameter sets.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IResultHistoryRejects : IResultHistory
    {
        #region Public Properties

        public ResultHistoryRejectsParameters RejectsParameters { get; set; }

        #endregion
    }
}
