namespace Quavoria.Project
{
    /// <summary>
    /// A store whose documents are rows of a database, found by an item index.
    /// </summary>
    public interface IPersistObjectXmlToDb
    {
        int GetOrCreateItemIndex(string application, string user, string storageClass, string instance);

        int GetItemIndex(string application, string user, string storageClass, string instance);

        void StoreXml(string xmlContent, int itemIndex);

        bool LoadXml(ref string content, int itemIndex);

        bool TestDatabaseConnection(ref string errorString);
    }
}
