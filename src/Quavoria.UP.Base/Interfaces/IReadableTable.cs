/*
 * Contract for a table that can produce its query objects and read itself into a
 * GeneralThematicModel. It reads from a connection keyed by meter, job guide, protocol type or Web
 * API command, or from a list of other readable tables.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using System.Collections.Generic;
using System.Data;

namespace Quavoria.UP.Base.Interfaces {
    public interface IReadableTable {
        string TableName { get; }
        List<QueryObject> GetQueryObjects(IDbManager dbManager);
        /// <summary>
        /// Each Read takes the model by ref, so an implementation may replace the caller's model
        /// instance, not only change it.
        /// </summary>
        void Read(IDbConnection dbConnection, Meter meter, ref GeneralThematicModel generalThematicModel);
        void Read(IDbConnection dbConnection, DevJobGuide devJobGuide, ref GeneralThematicModel generalThematicModel);
        void Read(IDbConnection dbConnection, ProtocolType protocolType, ref GeneralThematicModel generalThematicModel);
        void Read(IDbConnection dbConnection, WebApiCommand webApiCommand, ref GeneralThematicModel generalThematicModel);
        void Read(List<IReadableTable> databaseTables, ref GeneralThematicModel generalThematicModel, string providedSerialNumber = null, DevJobGuide devJobGuide = null);

    }
}
