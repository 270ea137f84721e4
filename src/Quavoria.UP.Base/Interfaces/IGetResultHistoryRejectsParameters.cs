using Rhr = Quavoria.UP.Base.Models.ResultDatabase.ResultHistoryRejectsParameters;

namespace Quavoria.UP.Base.Interfaces
{
    /// <summary>
    /// Supplies the parameters for a result history rejects query.
    /// </summary>
    public interface IGetResultHistoryRejectsParameters
    {
        public Rhr GetRejectsParameters();
    }
}
