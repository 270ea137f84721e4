/*
 * Size, space, backup and compatibility figures for one database, built through a static factory.
 */
using System;

namespace  Quavoria.UP.Base.Database.Models{
    public class DbPropertiesObject {
        public string DbName { get; set; }
        public string DbPath { get; set; }
        public double DbSize { get; set; }
        public double FreeSpace { get; set; }
        public double UnallocatedSpace { get; set; }
        public double LogSize { get; set; }
        public DateTime? Backup { get; set; }
        public string Compatibility { get; set; }
        /// <summary>
        /// DbPath is not a parameter, so it stays null until set directly. Backup is nullable,
        /// which lets a database with no recorded backup be represented.
        /// </summary>
        public static DbPropertiesObject CreateDbPropertiesObject(string dbName,double dbSize,double freeSpace, double unallocatedSpace,double logSize,DateTime? backup,string compatibility) {
            return new DbPropertiesObject {
                DbName = dbName,
                DbSize = dbSize,
                FreeSpace = freeSpace,
                UnallocatedSpace = unallocatedSpace,
                LogSize = logSize,
                Backup = backup,
                Compatibility = compatibility
            };
        }
    }
}
