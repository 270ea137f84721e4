/*
 * Persists user-facing paths and options through the context-based ObjectSerializer and repairs
 * missing or unsuitable paths after loading. Create deserializes an instance by name, fills
 * defaults in Initialize, then attaches the serializer context and clears the construction flag.
 * Serialize does nothing until all of that has happened, so only instances obtained from Create
 * are written back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Quavoria.Project;
using Quavoria.UP.Client.App.Models;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Client.App.LangResources;

namespace Quavoria.UP.Client.App.Models
{
    public class AppSettings : ISerializableObject
    {
        protected ObjectSerializerContext m_objectSerializerContext = null;
        public string InstancePath { get; set; }

        [XmlElement]
        public string PresentationPath { get; set; }

        [XmlElement]
        public string TasWavEditorPath { get; set; }

        [XmlElement]
        public string QuavoriaReportLogo { get; set; }

        /// <summary>
        /// This exists only in memory; the constructor supplies an empty list because the XML never
        /// fills it.
        /// </summary>
        [XmlIgnore]
        public SortedList<string, DataSet> IdNameTableCollection { get; set; }

        [XmlElement]
        public string SelectedLine { get; set; }

        [XmlElement]
        public bool LoadLastQuery { get; set; }

        public AppSettings()
        {
            IdNameTableCollection = new SortedList<string, DataSet>();
        }

        public void Initialize()
        {
            if(string.IsNullOrEmpty(QuavoriaReportLogo))
            {
                QuavoriaReportLogo = "QuavoriaLogoHiRes.png";
            }
            // A path is replaced when it is empty or contains 'bin' (case-sensitive), so
            // 'D:\src\bin\Presentation.exe' becomes the installed location. The null test on the
            // right keeps Contains off null even though | evaluates both sides.
            if (String.IsNullOrEmpty(PresentationPath) | (!string.IsNullOrEmpty(PresentationPath) && PresentationPath.Contains("bin")))
            {
                PresentationPath = @"C:\Program Files (x86)\Quavoria\Presentation\Presentation.exe";
            }
            if (String.IsNullOrEmpty(TasWavEditorPath) | (!string.IsNullOrEmpty(TasWavEditorPath) && TasWavEditorPath.Contains("bin")))
            {
                TasWavEditorPath = @"C:\Program Files (x86)\Quavoria\TasWavEditor\TasWavEditor.exe";
            }
        }

        //---------------- deserialization handling -------------------------------------------
        protected bool m_isUnderConstruction = true;
        public string InstanceName { get; set; }

        public static AppSettings Create(string instanceName, ObjectSerializerContext sc)
        {
            AppSettings instance = ObjectSerializer<AppSettings>.Deserialize(instanceName, sc);
            instance.Initialize();

            instance.m_objectSerializerContext = sc;
            instance.m_isUnderConstruction = false;
            return instance;
        }

        /// <summary>
        /// This is skipped while m_isUnderConstruction is true, which covers deserialization and
        /// any instance made with the constructor instead of Create.
        /// </summary>
        public void Serialize()
        {
            if (m_isUnderConstruction)
            {
                return;
            }
            ObjectSerializer<AppSettings>.Serialize(this, m_objectSerializerContext);
        }
        //---------------- deserialization handling -------------------------------------------

        public void SerializeToXml(ref string str)
        {
            ObjectSerializer<AppSettings>.SerializeToXml(this, ref str);
        }
    }
}
