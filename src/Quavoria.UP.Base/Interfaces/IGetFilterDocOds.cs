using Odf = Quavoria.UP.Base.Models.FilterDocOds_Record;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Interfaces
{
    /// <summary>
    /// Supplies the filter records for a document export.
    /// </summary>
    public interface IGetFilterDocOds
    {
        public List<Odf> GetFilterDocOds();
    }
}
