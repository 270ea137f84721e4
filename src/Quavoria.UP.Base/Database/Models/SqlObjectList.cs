/*
 * Wraps a list of SqlObject entries that starts empty, so callers can add at once.
 */
using Quavoria.UP.Base.Database.Models;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models {
    public class SqlObjectList {
        public List<SqlObject> Objects { get; set; }

        public SqlObjectList() {
            Objects = new List<SqlObject>();
        }
    }
}
