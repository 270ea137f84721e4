/*
 * Declares a settable serializer context and a way to get one per connection type, connection
 * string, application and user.
 */
namespace Quavoria.Project.CoreApi.Interfaces
{
    public interface IContextService
    {
        ObjectSerializerContext ObjSerializerContext { get; set; }

        ObjectSerializerContext GetSerializerContext(ConnectionStoreGeneral.eConnectionType connectionType, string connectionString, string application, string user);
    }
}
