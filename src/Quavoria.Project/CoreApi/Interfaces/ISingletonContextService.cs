/*
 * Like the per-user context service, but gets a serializer context from connection type and
 * connection string alone, optionally with an application, and takes no user.
 */
namespace Quavoria.Project.CoreApi.Interfaces
{
    public interface ISingletonContextService
    {
        ObjectSerializerContext ObjSerializerContext { get; set; }

        ObjectSerializerContext GetSerializerContext(ConnectionStoreGeneral.eConnectionType connectionType, string connectionString);

        ObjectSerializerContext GetSerializerContext(ConnectionStoreGeneral.eConnectionType connectionType, string connectionString, string application);
    }
}
