/*
 * Declares one provider method returning a list of FilterDocOds_Record items.
 */
using Quavoria.UP.Base.Models;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IGetFilterDocOds
    {
        public List<FilterDocOds_Record> GetFilterDocOds();
    }
}
