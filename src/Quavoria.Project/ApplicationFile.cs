/*
 * Keeps one process-wide string dictionary of settings and fills it from the application project
 * XML file. InitPersistanceConnectionInfo passes that dictionary to InsertXmlProjectFileIntoDict,
 * which uses ProjectDataPath to check that the file exists and then copies each session entry of
 * the named project into it. PersistanceConnectionType reads and writes one key of the same
 * dictionary, so its value depends on which init call ran first.
 */
using System.Collections.Generic;
using System.Xml;

namespace Quavoria.Project
{
    public static class ApplicationFile
    {
        private static Dictionary<string, string> m_theSeaDict = new Dictionary<string, string>(); // Selecet Me Api Dictionary

        public static Dictionary<string, string> SeaDict
        {
            get { return m_theSeaDict; }
        }

        /// <summary>
        /// Does nothing when the project file is missing, so the dictionary stays as it was.
        /// </summary>
        public static void InsertXmlProjectFileIntoDict(string projectName, Dictionary<string, string> session)
        {
            if (!ProjectDataPath.CheckApplicationProjectFile())
            {
                return;
            }
            string projectFilePath = ProjectDataPath.ApplicationProjectFile;
            InsertXmlProjectFileIntoDict(projectName, session, projectFilePath);
        }

        public static void InsertXmlProjectFileIntoDict(string projectName, Dictionary<string, string> session, string projectFilePath)
        {
            XmlDocument projectSetting = new XmlDocument();
            // With no resolver, the load fetches no external DTDs or entities.
            projectSetting.XmlResolver = null;
            try
            {
                projectSetting.Load(projectFilePath);
                // Each ProjectSettings/<projectName>/session element supplies a key and a value
                // attribute, and a later element with the same key overwrites an earlier one. If
                // an attribute is missing or the file can't be loaded, the empty catch ends the
                // copy silently and any entries already copied stay.
                foreach (XmlNode newSes in projectSetting.SelectNodes("ProjectSettings/" + projectName + "/session"))
                {
                    XmlAttributeCollection xa = newSes.Attributes;
                    string key = xa["key"].Value;
                    string val = xa["value"].Value;
                    if (session.ContainsKey(key))
                    {
                        session[key] = val;
                    }
                    else
                    {
                        session.Add(key, val);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static string PersistanceConnectionType
        {
            get
            {
                Dictionary<string, string> sea = SeaDict;
                if (sea.ContainsKey("PersistanceConnectionType"))
                {
                    return sea["PersistanceConnectionType"];
                }
                else
                {
                    return "Stateless";
                }
            }
            set
            {
                Dictionary<string, string> sea = SeaDict;
                if (sea.ContainsKey("PersistanceConnectionType"))
                {
                    sea["PersistanceConnectionType"] = value;
                }
                else
                {
                    sea.Add("PersistanceConnectionType", value);
                }
            }
        }

        public static void InitPersistanceConnectionInfo(string projectName)
        {
            InsertXmlProjectFileIntoDict(projectName, m_theSeaDict);
        }

        /// <summary>
        /// Add throws if the key is already in the dictionary, so this must run before anything
        /// else sets PersistanceConnectionType.
        /// </summary>
        public static void InitPersistanceConnectionAsFile(string projectPath)
        {
            m_theSeaDict.Add("PersistanceConnectionType", "File");
            ProjectDataPath.ApplicationDataDir = projectPath;
        }
    }
}
