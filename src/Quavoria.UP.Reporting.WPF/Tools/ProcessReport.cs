using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Quavoria.UP.Reporting.LangResource;

using Microsoft.Reporting.WinForms;

namespace Quavoria.UP.Reporting.WPF.Tools {
    /// <summary>
    /// Manipulate an XML version of the .RDLC report at runtime.
    /// </summary>
    public class ProcessReport {
        /// <summary>
        /// Instance to process
        /// </summary>
        private LocalReport m_report;

        /// <summary>
        /// The name space manager is used to access the XML which is namespace-agnostic.
        /// We resolve this by adding a namespace of our choosing.
        /// </summary>
        private XmlNamespaceManager m_nsmgr;

        /// <summary>
        /// The XML document model to process.
        /// </summary>
        private XmlDocument m_doc;

        /// <summary>
        /// Create a new instance to process a Report Viewer
        /// </summary>   
        public ProcessReport(LocalReport report) {
            // The template is read at once, so ReportPath must be set on the LocalReport before
            // construction.
            m_report = report;
            ReadRdlc();
            return;
        }

        /// <summary>
        /// Load the RDLC into an XmlDocument instance
        /// </summary>
        protected bool ReadRdlc() {
            m_doc = new XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities.
            m_doc.XmlResolver = null;
            // With no path and no embedded resource the document stays empty and m_nsmgr stays
            // null.
            if (string.IsNullOrEmpty(m_report.ReportPath) && string.IsNullOrEmpty(m_report.ReportEmbeddedResource)) {
                return false;
            }
            try {
                if (string.IsNullOrEmpty(m_report.ReportPath)) {
                    // A definition embedded in this assembly, such as RejectMessages.rdlc.
                    using (Stream stream = typeof(ProcessReport).Assembly.GetManifestResourceStream(m_report.ReportEmbeddedResource)) {
                        m_doc.Load(stream);
                    }
                } else {
                    // ---
                    // The report path is relative, so resolve the physical path
                    // against the application base directory.
                    // ---
                    string reportPath = m_report.ReportPath;
                    // Example: the base directory plus "Reports/TopNReject/TopNRejectPie.rdlc" gives
                    // an absolute path with backslash separators under that directory.
                    string fullPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reportPath));
                    m_doc.Load(fullPath);
                }
            } catch(XmlException) {
                // Only malformed XML returns false; a missing file or an access failure propagates
                // to the caller.
                return false;
            }

            //
            // Create a namespace manager to access the namespace free XML
            //
            m_nsmgr = new XmlNamespaceManager(m_doc.NameTable);
            // XPath cannot match elements in a default namespace without a prefix, so the report's
            // namespace is bound to "nm" and every query uses it.
            m_nsmgr.AddNamespace("nm", m_doc.DocumentElement.NamespaceURI);
            // Needed for the rd:LocID attribute tested in Localize.
            m_nsmgr.AddNamespace("rd", "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");

            return true;
        }

        /// <summary>
        /// Localize text like textbox labels in the provided RDLC
        /// </summary>
        public void Localize() {
            // ---
            // Simply localize all captions and values that say what the element is named with
            // both a key and a text element.
            // ---

            System.Resources.ResourceManager rm = RepLangResource.ResourceManager;

            // Value elements are translated by their rd:LocID key; ToolTip and Caption elements
            // use their own text as the key.
            string searchString = string.Format("//nm:{0}[@rd:LocID]", "Value");
            TranslateNode(searchString, true);

            searchString = string.Format("//nm:{0}", "ToolTip");
            TranslateNode(searchString, false);

            searchString = string.Format("//nm:{0}", "Caption");
            TranslateNode(searchString, false);
        }

        /// <summary>
        /// Specify the color palette to be used by the Internal Chart implementation
        /// </summary>
        /// <param name="chartName"></param>
        /// <param name="colors"></param>
        public void InsertPalette(string chartName, string[] colors) {
            string searchString = string.Format("//nm:Chart[@Name='{0}']", chartName);
            // A missing chart leaves the document unchanged.
            XmlNode chartNode = m_doc.DocumentElement.SelectSingleNode(searchString, m_nsmgr);
            if (chartNode == null) {
                return;
            }

            // Reference element exists?
            if (chartNode.SelectSingleNode("nm:Palette", m_nsmgr) == null) {
                XmlNode newElement = m_doc.CreateElement("Palette", m_nsmgr.LookupNamespace("nm"));
                newElement.InnerText = "Custom";
                chartNode.AppendChild(newElement);
            }

            // Existing custom palette colors? Delete them
            XmlNode colorsElement = chartNode.SelectSingleNode("nm:ChartCustomPaletteColors", m_nsmgr);
            if (colorsElement != null) {
                // RemoveAll clears the old colors, so the list afterwards holds exactly the given
                // colors.
                colorsElement.RemoveAll();
            } else {
                colorsElement = m_doc.CreateElement("ChartCustomPaletteColors", m_nsmgr.LookupNamespace("nm"));
                chartNode.AppendChild(colorsElement);
            }

            // Palette order follows the array order; an empty array leaves an empty color list.
            foreach (var c in colors) {
                XmlNode colorNode = m_doc.CreateElement("ChartCustomPaletteColor", m_nsmgr.LookupNamespace("nm"));
                colorNode.InnerText = c;
                colorsElement.AppendChild(colorNode);
            }
        }

        /// <summary>
        /// Translate nodes retrieved with an XPATH query language search on the RDLC XML model
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="bLocId">true if we should search for the localization attribute, else false for the visible innerText</param>
        protected void TranslateNode( string searchString, bool bLocId ) {
            System.Resources.ResourceManager rm = RepLangResource.ResourceManager;

            foreach( XmlNode node in m_doc.DocumentElement.SelectNodes(searchString, m_nsmgr)) {
                string innerText = node.InnerText;

                // Text starting with "=" is a report expression evaluated at render time and is
                // never translated.
                if(( innerText == null) || !innerText.StartsWith("=")) {
                    try  {
                        // For LocID queries the XPath only matches nodes that carry this
                        // attribute.
                        string localizationKey = (( bLocId == true) ? node.Attributes["rd:LocID"].Value : innerText);
                        string newString = rm.GetString( localizationKey);
                        // A missing or empty resource keeps the template text.
                        if(( newString != null) && (newString.Length > 0)) {
                            node.InnerText = newString;
                        }
                    } catch( InvalidCastException ) {
                    }
                }
            }
        }

        /// <summary>
        /// Add some sort expressions identified by short names in our app into those of the RDLC report
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="sortDict"></param>
        public void AddSort(string groupName, Dictionary<int, SortEntry> sortDict) {
            // The group must exist and its parent must already hold a SortExpressions element;
            // neither lookup is checked for null.
            string searchString = string.Format("//nm:Group[@Name='{0}']", groupName);
            XmlNode groupNode = m_doc.SelectSingleNode(searchString, m_nsmgr);
            XmlNode sortNode = groupNode.ParentNode.SelectSingleNode("nm:SortExpressions", m_nsmgr);

            sortNode.RemoveAll();

            // Lower keys sort first and gaps are allowed: keys 5, 0, 2 are written in the order 0,
            // 2, 5.
            foreach (int key in sortDict.Keys.OrderBy((k) => k)) {
                SortEntry entry = sortDict[key];
                if ((entry.SortDir != SortEntry.eSortDir.Off) && (entry.FieldName != "None")) {
                    XmlNode newSexpr = m_doc.CreateElement("SortExpression", m_nsmgr.LookupNamespace("nm"));
                    XmlElement value = m_doc.CreateElement("Value", m_nsmgr.LookupNamespace("nm"));
                    // For FieldName "Count" this writes "=Fields!Count.Value".
                    value.InnerXml = string.Format("=Fields!{0}.Value", entry.FieldName);
                    newSexpr.AppendChild(value);
                    // Ascending is the RDL default, so only Descending gets a Direction element.
                    if (entry.SortDir == SortEntry.eSortDir.Desc) {
                        XmlElement direction = m_doc.CreateElement("Direction", m_nsmgr.LookupNamespace("nm"));
                        direction.InnerXml = "Descending";
                        newSexpr.AppendChild(direction);
                    }
                    sortNode.AppendChild(newSexpr);
                }
            }
        }

        /// <summary>
        /// Toggle the "Scalar" value of a chart. The Scalar element is only created on demand. 
        /// </summary>
        /// <param name="chartName"></param>
        /// <param name="isScalar"></param>
        public void SetCategoryAxisModeScalar(string chartName, bool isScalar) {
            // Only the Primary category axis of the chart area named Default is changed.
            string searchString = string.Format("//nm:Chart[@Name='{0}']/nm:ChartAreas/nm:ChartArea[@Name='Default']/nm:ChartCategoryAxes/nm:ChartAxis[@Name='Primary']", chartName);
            XmlNode axisNode = m_doc.SelectSingleNode(searchString, m_nsmgr);
            if (axisNode == null) {
                return;
            }

            // Read element exists?
            XmlNode scalarNode = axisNode.SelectSingleNode("nm:Scalar", m_nsmgr);
            // An absent Scalar element already means false.
            if ((null == scalarNode) && (!isScalar)) {
                // setting to false, nothing to do since the element is just missin
                return;
            }

            if(scalarNode != null) {
                if ((isScalar) && (scalarNode.InnerText == "true")) {
                    // Already set
                    return;
                }
            }
            
            // Element not exists?
            if (null == scalarNode) {
                if(isScalar) {
                    XmlElement newElement = m_doc.CreateElement("Scalar", m_nsmgr.LookupNamespace("nm"));
                    newElement.InnerXml = "true";
                    axisNode.AppendChild(newElement);
                }
            }

            // Element exists and setting is "false"
            if ((null != scalarNode) && (!isScalar)) {
                // Removing the element returns the axis to the default, non-scalar mode.
                axisNode.RemoveChild(scalarNode);
            }
        }


        /// <summary>
        /// Replace the LocalReport Path with the modified one in a non-physical location in memory
        /// Reload the raw XML definition in the report
        /// </summary>
        public void UpdateReport() {
            string path = m_report.ReportPath;
            // With the path cleared, the LocalReport renders the definition loaded from memory
            // next; a new ProcessReport on it needs the path set again.
            m_report.ReportPath = string.Empty;
            // OuterXml of the root element leaves out the XML declaration.
            using (var reader = new StringReader(m_doc.DocumentElement.OuterXml)) {
                m_report.LoadReportDefinition(reader);
            }
        }
    }
}
