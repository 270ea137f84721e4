/*
 * Flushes persisted data to its medium, but only when the persistence type is File; every other
 * type does nothing here. The parameterless overload reads the type from settings, the other reads
 * it from the given context.
 */
namespace Quavoria.Project
{
    public static class PersistData
    {
        public static void StoreToMedium()
        {
            if (ConnectionStoreGeneral.PersistanceConnectionType == ConnectionStoreGeneral.eConnectionType.File)
            {
                PersistObjectXmlToFile.StoreToMedium();
            }
        }
        public static void StoreToMedium(ObjectSerializerContext sc)
        {
            if (sc.PersistanceType == ConnectionStoreGeneral.eConnectionType.File)
            {
                PersistObjectXmlToFile.StoreToMedium();
            }
        }
    }
}
