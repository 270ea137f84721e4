/*
 * Builds serializer contexts for a given connection, application and user, and always chooses the
 * XML format.
 */
using Quavoria.Project.CoreApi.Interfaces;
using Quavoria.Project.Json;

namespace Quavoria.Project.CoreApi.Services

{
    public class ContextService : IContextService

    {

        #region Properties
        public ObjectSerializerContext ObjSerializerContext { get; set; } = null;
        #endregion


        #region Public methods
        public ObjectSerializerContext GetSerializerContext(ConnectionStoreGeneral.eConnectionType connectionType, string connectionString, string application, string user)
        {
            // Each call returns a new context, and nothing is cached here.
            return new ObjectSerializerContext(connectionType, connectionString, application, user, eSerializationFormat.Xml, true);
        }
        #endregion
    }
}
