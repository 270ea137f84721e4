/*
 * Holds the client's persisted configuration: helper program and report logo paths, working
 * folders, module switches, menu state and classification settings. Create deserializes a stored
 * instance by name through the supplied serializer context, fills in defaults with Initialize and
 * keeps the context. Only then does it clear the construction flag, so later Serialize calls write
 * back to that context. SerializeToXml renders the same object into a string and does not depend
 * on that flag.
 */
using Quavoria.Project;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Quavoria.UP.Client.WPF.Properties;

namespace Quavoria.UP.Client.WPF.Models
{
    public class ConfigurationParameterModel : ISerializableObject
    {
        /// <summary>
        /// Within this class only Create sets it, and Serialize hands it to the serializer, so it
        /// stays null for an instance built with the constructor.
        /// </summary>
        protected ObjectSerializerContext m_objectSerializerContext;

        #region Properties
        public string InstancePath { get; set; }

        [XmlElement]
        public string PresentationPath { get; set; }

        [XmlElement]
        public string PresentationBasePath { get; set; }

        [XmlElement]
        public string PresentationReport { get; set; }

        [XmlElement]
        public bool UsePresentationParameters { get; set; }

        [XmlElement]
        public string TasWavEditorPath { get; set; }

        [XmlElement]
        public string QuavoriaReportLogo { get; set; }

        [XmlElement]
        public string CustomerReportLogo { get; set; }

        [XmlElement]
        public string WorkingDirectory { get; set; }

        [XmlElement]
        public string ResourcesDirectory { get; set; }

        /// <summary>
        /// Marked to be skipped by XML serialization; the constructor gives it an empty list so it
        /// is never null after construction.
        /// </summary>
        [XmlIgnore]
        public SortedList<string, DataSet> IdNameTableCollection { get; set; }

        [XmlElement]
        public string SelectedLine { get; set; }

        [XmlElement]
        public bool LoadLastQuery { get; set; }

        [XmlElement]
        public bool IncludeResultDbModule { get; set; }

        [XmlElement]
        public bool IncludeParamDbModule { get; set; }

        [XmlElement]
        public bool IncludeKinematicsModule { get; set; }

        [XmlElement]
        public bool IncludeToolsModule { get; set; }

        [XmlElement]
        public bool IsLeftMenuExpanded { get; set; }  

        [XmlElement]
        public bool IsRightMenuExpanded { get; set; }

        [XmlElement]
        public string Classification {get;set;} = "Internal";

        [XmlElement]
        public bool ShowClassification { get; set; }

        public string ClassificationAddText { get; set; } = "";

        [XmlElement]
        public bool AutomaticChangePersistence { get; set; }

        /// <summary>
        /// Starts true, so Serialize returns without writing until Create has finished building the
        /// instance; Create is the only member here that clears it.
        /// </summary>
        protected bool m_isUnderConstruction = true;
        #endregion

        public ConfigurationParameterModel()
        {
            IdNameTableCollection = new SortedList<string, DataSet>();
        }
        /// <summary>
        /// Fills empty path and logo settings with defaults, some of them built from the current
        /// Windows user name. It also overrides two module switches whatever was stored: the result
        /// database module always ends up on and the parameter database module always off.
        /// </summary>
        public void Initialize()
        {
            if (string.IsNullOrEmpty(QuavoriaReportLogo))
            {
                QuavoriaReportLogo = "QuavoriaLogoHiRes.png";
            }

            if (string.IsNullOrEmpty(PresentationPath))
            {
                PresentationPath = "C:\\Users\\" + System.Environment.UserName + "\\AppData\\Local\\Quavoria\\Presentation\\Presentation.exe";
            }

            if (string.IsNullOrEmpty(PresentationBasePath))
            {
                PresentationBasePath = "C:\\Quavoria\\Analysis\\Presentations\\QuavoriaData\\Base.bse";
            }
            
            if (string.IsNullOrEmpty(TasWavEditorPath))
            {
                TasWavEditorPath = "C:\\Users\\" + System.Environment.UserName + "\\AppData\\Local\\Quavoria\\TasWavEditor\\TasWavEditor.exe";
            }

            if (!IncludeResultDbModule)
            {
                IncludeResultDbModule = true;
            }

            if (IncludeParamDbModule)
            {
                IncludeParamDbModule = false;
            }
        }

        public string InstanceName { get; set; }
        public static ConfigurationParameterModel Create(string instanceName, ObjectSerializerContext sc)
        {
            // Deserialize runs before Initialize, so stored values win over defaults; Initialize
            // replaces only null or empty strings.
            ConfigurationParameterModel obj = ObjectSerializer<ConfigurationParameterModel>.Deserialize(instanceName, sc);
            obj.Initialize();
            obj.m_objectSerializerContext = sc;
            obj.m_isUnderConstruction = false;
            return obj;
        }

        public void Serialize()
        {
            if (m_isUnderConstruction == true)
                return;
            ObjectSerializer<ConfigurationParameterModel>.Serialize(this, m_objectSerializerContext);
        }
        public void SerializeToXml(ref string str)
        {
            ObjectSerializer<ConfigurationParameterModel>.SerializeToXml(this, ref str);
        }

    }
}
