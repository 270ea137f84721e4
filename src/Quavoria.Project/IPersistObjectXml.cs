namespace Quavoria.Project
{
    /// <summary>
    /// A store that keeps XML documents per application, user, storage class and instance.
    /// </summary>
    public interface IPersistObjectXml
    {
        string InstanceName { get; set; }

        string ConnectionString { get; }

        bool Store(string application, string user, string storageClass, string instance, string xdoc);

        bool Load(string application, string user, string storageClass, string instance, ref string xdoc);
    }
}
