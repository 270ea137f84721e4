/*
 * Works out where the application's XML files live: a settable directory, with the current working
 * directory as fallback, joined to a default file name for the project file and for the data file.
 * ApplicationFile and PersistObjectXmlToFile rely on these paths and on the existence checks.
 * Because the directory part always ends with a separator, the file properties can join it to the
 * name by plain concatenation.
 */
using System.IO;

namespace Quavoria.Project
{
    public static class ProjectDataPath
    {
        private static string m_applicationDataDir;
        private static string m_projectFileName;
        private static string m_dataFileName;

        private static string ApplicationFileName
        {
            get { return m_projectFileName; }
            set { m_projectFileName = value; }
        }

        private static string ApplicationDataFileName
        {
            get { return m_dataFileName; }
            set { m_dataFileName = value; }
        }
        public static string ApplicationDataDir
        {
            get
            {
                // With no directory set, falls back to the current working directory with the
                // platform's directory separator added.
                if (m_applicationDataDir == null)
                {
                    // Default directory, possibly running as a server
                    string cd = Directory.GetCurrentDirectory();
                    if (!cd.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        cd = cd + Path.DirectorySeparatorChar;
                    }
                    return cd;
                }
                return m_applicationDataDir;
            }

            set
            {
                // Null or empty clears the setting, so the getter falls back to the working
                // directory again.
                if (string.IsNullOrEmpty(value))
                {
                    m_applicationDataDir = null;
                    return;
                }

                m_applicationDataDir = value;
                // Any forward slash marks the path as Unix style, and the matching separator is
                // appended when missing. For example, "C:\data" becomes "C:\data\", "/srv/app"
                // becomes "/srv/app/" and "C:/data" becomes "C:/data/".
                bool isLinuxDir = m_applicationDataDir.Contains("/");
                if (!isLinuxDir && !m_applicationDataDir.EndsWith("\\"))
                {
                    m_applicationDataDir = m_applicationDataDir + "\\";
                }
                if (isLinuxDir && !m_applicationDataDir.EndsWith("/"))
                {
                    m_applicationDataDir = m_applicationDataDir + "/";
                }
            }
        }
        public static string ApplicationProjectFile
        {
            get
            {
                // Falls back to "Application.xml" when no project file name is set.
                string tmpFileName = m_projectFileName;
                if (string.IsNullOrEmpty(tmpFileName))
                {
                    tmpFileName = "Application.xml";
                }
                return ApplicationDataDir + tmpFileName;
            }
        }

        public static bool CheckApplicationProjectFile()
        {
            return File.Exists(ApplicationProjectFile);
        }

        public static bool CheckApplicationDataFile()
        {
            return File.Exists(ApplicationDataFile);
        }
        public static string ApplicationDataFile
        {
            get
            {
                // Falls back to "ApplicationData.xml" when no data file name is set.
                string tmpFileName = m_dataFileName;
                if (string.IsNullOrEmpty(tmpFileName))
                {
                    tmpFileName = "ApplicationData.xml";
                }
                return ApplicationDataDir + tmpFileName;
            }
        }
    }
}
