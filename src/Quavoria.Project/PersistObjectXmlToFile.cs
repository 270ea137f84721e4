/*
 * Stores and loads XML elements in one process-wide XDocument, filed under an
 * Application/User/StorageClass/Instance element path whose levels are named by Name attributes.
 * The first Store or Load call obtains that document through VerifyLoadedXDocument: from the
 * application data file for the File type, or as an empty document for Stateless. Every later call
 * reuses it. Store replaces the element under the path and marks the document modified, and
 * StoreToMedium then writes the whole document back to the data file. StorageNodeHelper does the
 * path walking in both directions.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Quavoria.Project
{
    public static class PersistObjectXmlToFile
    {
        private const int nullValue = -1;
        /// <summary>
        /// Walks or builds the four-level path for one set of names inside the given document. Each
        /// level is matched by element name and its Name attribute, and a node without a Name
        /// attribute makes the lookup throw.
        /// </summary>
        private class StorageNodeHelper
        {
            private const int cHcount = 4;
            protected string[] m_nodeNameAttributes;
            protected XDocument m_doc;
            /// <summary>
            /// Level order shared by Load, Store and CreateNodesInEmptyDocument;
            /// m_nodeNameAttributes holds the name for each level at the same index.
            /// </summary>
            private static string[] m_nodeHierarchy = new string[cHcount] { "Application", "User", "StorageClass", "Instance" };

            public StorageNodeHelper(string application, string user, string storageClass, string instance, XDocument doc)
            {
                m_nodeNameAttributes = new string[cHcount] { application, user, storageClass, instance };
                m_doc = doc;
            }
            /// <summary>
            /// Returns the first child of the Instance node, or null when any level of the path is
            /// missing.
            /// </summary>
            public XElement Load()
            {
                XElement lNodeLevel = m_doc.Root;
                // An empty document gets the full path built with an empty Instance; nothing is
                // stored yet.
                if (lNodeLevel == null)
                {
                    CreateNodesInEmptyDocument();
                    return null;
                }
                // If the Instance node exists but has no child, the First call after the loop
                // throws, and the outer Load turns that into false.
                for (int i = 0; i < cHcount; i++)
                {
                    var nodeSelect = from n in lNodeLevel.Elements(m_nodeHierarchy[i])
                                     where m_nodeNameAttributes[i] == n.Attribute("Name").Value
                                     select n;
                    if (nodeSelect.Count() == 0)
                    {
                        return null;
                    }
                    lNodeLevel = nodeSelect.First();
                }
                // Node found, return the children
                return lNodeLevel.Elements().First();
            }

            public void Store(XElement se)
            {
                // The XDocument is the root
                XElement lNodeLevel = m_doc.Root;
                if (lNodeLevel == null)
                {
                    m_doc.Add(new XElement("Root"));
                    lNodeLevel = m_doc.Root;
                }

                int height = 0;
                while (height < cHcount)
                {
                    var nodeSelect = from n in lNodeLevel.Elements(m_nodeHierarchy[height])
                                     where m_nodeNameAttributes[height] == n.Attribute("Name").Value
                                     select n;
                    if (nodeSelect.Count() == 0)
                    {
                        break;
                    }
                    lNodeLevel = nodeSelect.First();
                    height = height + 1;
                }
                for (int i = height; i < cHcount; i++)
                {
                    XElement newTreeNode = new XElement(m_nodeHierarchy[i], new XAttribute("Name", m_nodeNameAttributes[i]));
                    lNodeLevel.Add(newTreeNode);
                    // we are at Node level
                    lNodeLevel = newTreeNode;
                }

                // At node level, check if any children of this node exists
                // If so delete them
                if (lNodeLevel.Elements().Count() != 0)
                {
                    // Removing the previous children keeps at most one stored element per path.
                    lNodeLevel.Elements().Remove();
                }
                lNodeLevel.Add(se);
            }

            /// <summary>
            /// Builds the full path only when the document has no root; a document that already has
            /// one is left as it is.
            /// </summary>
            public void CreateNodesInEmptyDocument()
            {
                // This is a document with no element
                XElement lNodeLevel = m_doc.Root;
                if (lNodeLevel == null)
                {
                    // start from the document and create nodes.
                    m_doc.Add(new XElement("Root"));
                    lNodeLevel = m_doc.Root;
                    for (int i = 0; i < cHcount; i++)
                    {
                        XElement newTreeNode = new XElement(m_nodeHierarchy[i], new XAttribute("Name", m_nodeNameAttributes[i]));
                        lNodeLevel.Add(newTreeNode);
                        // we are at Node level
                        lNodeLevel = newTreeNode;
                    }
                }
            }
        }

        /// <summary>
        /// Set by each successful Store and never cleared in this class, so every StoreToMedium
        /// call after the first Store writes the file.
        /// </summary>
        static bool m_isModified = false;
        /// <summary>
        /// Once obtained, this document is kept for the rest of the process, because
        /// VerifyLoadedXDocument returns early whenever it is set.
        /// </summary>
        static private XDocument m_xDocument = null;

        /// <summary>
        /// Returns false when no document could be obtained, for example for a connection type
        /// other than File or Stateless, or for an unreadable data file.
        /// </summary>
        public static bool Store(string application, string user, ConnectionStoreGeneral.eConnectionType persistanceType, string storageClass, string instance, XElement so)
        {
            if (!VerifyLoadedXDocument(persistanceType))
            {
                // There is no document
                return false;
            }
            try
            {
                StorageNodeHelper sNodeHelper = new StorageNodeHelper(application, user, storageClass, instance, m_xDocument);
                sNodeHelper.Store(so);
                m_isModified = true;
                return true;
            }
            catch (Exception ex)
            {
                UiMessage.Display("PersistObjectXmlToFile.Store failed: " + ex.Message.ToString(), ex.StackTrace, UiMessage.eType.Alarm);
                return false;
            }
        }

        /// <summary>
        /// Only the first successful call loads anything, so the connection type passed then
        /// decides the source for the whole process. For File, a missing data file is reported and
        /// XDocument.Load then throws into the catch. The alarm there appears only when the file
        /// exists but can't be read.
        /// </summary>
        private static bool VerifyLoadedXDocument(ConnectionStoreGeneral.eConnectionType persistanceType)
        {
            if (m_xDocument != null)
            {
                return true;
            }
            try
            {
                UiMessage.Display("Loading application settings from: " + ProjectDataPath.ApplicationDataFile + " Type:  " + persistanceType.ToString(), UiMessage.eType.Hidden);
                if (persistanceType == ConnectionStoreGeneral.eConnectionType.File)
                {
                    if (!ProjectDataPath.CheckApplicationDataFile())
                    {
                        UiMessage.Display("Application data file " + ProjectDataPath.ApplicationDataFile + " not found. Starting with defaults ", UiMessage.eType.Alarm);
                    }
                    m_xDocument = XDocument.Load(ProjectDataPath.ApplicationDataFile);
                }
                else if (persistanceType == ConnectionStoreGeneral.eConnectionType.Stateless)
                {
                    m_xDocument = new XDocument();
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ProjectDataPath.CheckApplicationDataFile())
                {
                    UiMessage.Display("Can not read XML Application data file (" + ProjectDataPath.ApplicationDataFile + "). Reason: " + ex.Message.ToString(), ex.StackTrace, UiMessage.eType.Alarm);
                }
                m_xDocument = null;
                return false;
            }
        }

        public static bool Load(string application, string user, ConnectionStoreGeneral.eConnectionType persistanceType, string storageClass, string instance, ref string xdoc)
        {
            // When there is no data file, Load carries on with an empty document, so lookups just
            // find nothing. A data file that can't be read gets no document, so nothing overwrites it.
            if (!VerifyLoadedXDocument(persistanceType) && !ProjectDataPath.CheckApplicationDataFile())
            {
                // There is no document
                m_xDocument = new XDocument();
            }

            try
            {
                // m_xDocument is still null here when an existing data file couldn't be read; the
                // helper then throws and the catch returns false. An empty document created above
                // stays cached, so a later Store writes into it.
                StorageNodeHelper sNodeHelper = new StorageNodeHelper(application, user, storageClass, instance, m_xDocument);
                var storedElement = sNodeHelper.Load();
                if (storedElement == null)
                {
                    // There is no stored value
                    return false;
                }
                xdoc = storedElement.ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes to the data file whatever the connection type, so a modified Stateless document
        /// is saved too. Save errors are reported, not thrown.
        /// </summary>
        public static void StoreToMedium()
        {
            if (!m_isModified)
            {
                return;
            }
            try
            {
                m_xDocument.Save(ProjectDataPath.ApplicationDataFile);
            }
            catch (Exception ex)
            {
                // Some error occured during Save, may be the current directory is not writable
                UiMessage.Display("Can not store XML Application data file (" + ProjectDataPath.ApplicationDataFile + "). Reason: " + ex.Message.ToString(), ex.StackTrace, UiMessage.eType.Alarm);
            }
        }
    }
}
