/*
 * Declares one method supplying the parameter type of IResultHistoryRejects.RejectsParameters.
 */
using Quavoria.UP.Base.Models.ResultDatabase;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IGetResultHistoryRejectsParameters
    {
        public ResultHistoryRejectsParameters GetRejectsParameters();
    }
}
