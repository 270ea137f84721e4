/*
 * Translates entries of the shared ApplicationFile.SeaDict settings into a persistence type and
 * its connection strings. Every property reads the dictionary at call time. Each result therefore
 * reflects whatever has been loaded into the dictionary by then, such as the project file that
 * CreateSerializerContext inserts.
 */
using System.Collections.Generic;

namespace Quavoria.Project
{
    public class ConnectionStoreGeneral
    {
        public enum eConnectionType
        {
            File,
            Database,
            Stateless,
            Service
        }

        public static eConnectionType PersistanceConnectionType
        {
            get
            {
                Dictionary<string, string> dict = ApplicationFile.SeaDict;

                // Values are matched exactly and case-sensitively; a missing key, "Stateless",
                // "file" or any other text all fall through to Stateless.
                if (dict.ContainsKey("PersistanceConnectionType"))
                {
                    if (dict["PersistanceConnectionType"] == "File")
                    {
                        return eConnectionType.File;
                    }
                    else if (dict["PersistanceConnectionType"] == "Database")
                    {
                        return eConnectionType.Database;
                    }
                    else if (dict["PersistanceConnectionType"] == "Service")
                    {
                        return eConnectionType.Service;
                    }
                }

                return eConnectionType.Stateless;
            }
        }

        public static string PersistanceDbConnectionString
        {
            get
            {
                Dictionary<string, string> dict = ApplicationFile.SeaDict;
                // Returns null rather than an empty string when the key is absent; callers only
                // use this value when the type is Database.
                if (dict.ContainsKey("PersistanceConnection"))
                {
                    return dict["PersistanceConnection"];
                }
                else return null;
            }
        }

        public static string ServiceConnectionString
        {
            get
            {
                Dictionary<string, string> dict = ApplicationFile.SeaDict;
                // Read by callers only when the type is Service; null when the key is absent.
                if (dict.ContainsKey("ServiceConnection"))
                {
                    return dict["ServiceConnection"];
                }
                else return null;
            }
        }
    }
}
