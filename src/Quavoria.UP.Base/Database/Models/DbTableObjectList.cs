/*
 * Wraps a list of DatabaseTable objects that starts empty, so callers can add without a null
 * check.
 */
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models {
    public class DbTableObjectList {
        public List<DatabaseTable> Objects { get; set; }

        public DbTableObjectList() {
            Objects = new List<DatabaseTable>();
        }
    }
}
