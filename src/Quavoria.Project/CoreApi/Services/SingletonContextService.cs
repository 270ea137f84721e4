/*
 * Builds serializer contexts like ContextService does, but without a caller-chosen user. It always
 * uses the XML format and falls back to a default application name when none is given.
 */
using Quavoria.Project.CoreApi.Interfaces;

namespace Quavoria.Project.CoreApi.Services

{
    public class SingletonContextService : ISingletonContextService
    {
        #region Properties
        public ObjectSerializerContext ObjSerializerContext { get; set; } = null;
        #endregion


        #region Public methods
        public ObjectSerializerContext GetSerializerContext(ConnectionStoreGeneral.eConnectionType connectionType, string connectionString)
        {
            // Fills in the application name "Quavoria.Service.WebAPI" and delegates, so both
            // overloads build the same kind of context.
            return GetSerializerContext(connectionType, connectionString, "Quavoria.Service.WebAPI");
        }

        public ObjectSerializerContext GetSerializerContext(ConnectionStoreGeneral.eConnectionType connectionType, string connectionString, string application)
        {
            // The user is always fixed to "Quavoria", so all callers share one user branch in the
            // store.
            return new ObjectSerializerContext(connectionType, connectionString, application, "Quavoria", eSerializationFormat.Xml, true);
        }
        #endregion
    }
}
