/*
 * Serializes objects of a type T to XML or JSON and stores or loads them under a key made of
 * application, user, type name and instance name. ObjectSerializerContext carries that key, the
 * format and the store. Database and Service types go through an IPersistObjectXml store, while
 * File and Stateless types go through the static PersistObjectXmlToFile. ObjectSerializer<T> picks
 * the path from a given context or one built from current settings. Failures are shown through
 * UiMessage and become false on store, or a new T named by the requested instance on load.
 */
using Quavoria.Project.Json;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Quavoria.Project
{
    internal static class XmlSerializerExtension
    {
        /// <summary>
        /// Produces an element for the file store with no XML declaration; the empty
        /// prefix-to-namespace mapping keeps XmlSerializer from adding its default xsi and xsd
        /// namespace attributes.
        /// </summary>
        public static XElement SerializeAsXElement(this XmlSerializer xs, object o)
        {
            var xws = new XmlWriterSettings();
            xws.OmitXmlDeclaration = true;

            var xsn = new XmlSerializerNamespaces();
            xsn.Add("", "");

            var doc = new XDocument();
            using (XmlWriter writer = XmlWriter.Create(doc.CreateWriter(), xws)) { xs.Serialize(writer, o, xsn); }

            var element = doc.Root;
            // Detaching the root from its XDocument leaves an element with no parent, so the
            // caller can attach it elsewhere without XElement making a copy.
            element.Remove();
            return element;  // No parent.
        }
    }

    public static class TheAppObjectSerializer
    {
        /// <summary>
        /// Null until CreateSerializerContext runs; Context returns whatever that call built.
        /// </summary>
        static ObjectSerializerContext m_objectSerializerContext;
        public static ObjectSerializerContext Context
        {
            get
            {
                return m_objectSerializerContext;
            }
        }
        public static void CreateSerializerContext(string applicationName, string userName)
        {
            // The "Generic" project entries must be loaded first, because the
            // ConnectionStoreGeneral properties read below come from ApplicationFile.SeaDict.
            ApplicationFile.InsertXmlProjectFileIntoDict("Generic", ApplicationFile.SeaDict);

            ApplicationSeaBase.TheBaseApplicationSea.User = userName;
            ApplicationSeaBase.TheBaseApplicationSea.Project = applicationName;
            // File and Stateless types keep the empty string, since their path needs no connection
            // string.
            string conString = "";
            switch(ConnectionStoreGeneral.PersistanceConnectionType)
            {
                case ConnectionStoreGeneral.eConnectionType.Database:
                    conString = ConnectionStoreGeneral.PersistanceDbConnectionString; 
                    break;
                case ConnectionStoreGeneral.eConnectionType.Service:
                    conString = ConnectionStoreGeneral.ServiceConnectionString;
                    break;
            }
            // This context always uses XML and full type names as the storage key.
            m_objectSerializerContext = new ObjectSerializerContext(ConnectionStoreGeneral.PersistanceConnectionType, conString, applicationName, userName, eSerializationFormat.Xml, true);

        }
    }

    /// <summary>
    /// Bundles the storage key parts, the format and the store that one serialize or deserialize
    /// call needs; ObjectSerializer&lt;T&gt; reads it and does not change it.
    /// </summary>
    public class ObjectSerializerContext
    {
        public IPersistObjectXml PersistanceStore { get; set; }
        public ConnectionStoreGeneral.eConnectionType PersistanceType { get; set; }

        public string Application { get; set; }

        public string User { get; set; }

        public eSerializationFormat Format { get; set; }

        /// <summary>
        /// Chooses typeof(T).FullName over Name as the stored type key, so data written with one
        /// setting is not found when read with the other.
        /// </summary>
        public bool FullTypeName { get; set; }

        public string ConnectionString { get; set; }

        public ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType persistanceType, string connectionString, string application, string user, eSerializationFormat format = eSerializationFormat.Xml, bool fullTypeName = true)
        {
            
            PersistanceType = persistanceType;

            ConnectionString = connectionString;
            Application = application;
            User = user;
            Format = format;
            FullTypeName = fullTypeName;

            // Only Database and Service get a store object; for File and Stateless,
            // PersistanceStore stays null, and ObjectSerializer<T> does not use it on those paths.
            switch (persistanceType)
            {
                case ConnectionStoreGeneral.eConnectionType.Database:
                    PersistanceStore = new PersistObjectXmlToSqlServerDb(connectionString);
                    break;
                case ConnectionStoreGeneral.eConnectionType.Service:
                    PersistanceStore = new PersistObjectXmlToIIS(connectionString);
                    break;
            }
        }

        /// <summary>
        /// Takes a ready store instead of building one from the type, so any IPersistObjectXml can
        /// serve the Database or Service paths.
        /// </summary>
        public ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType persistanceType, string connectionString, string application, string user, IPersistObjectXml persistObjectXml, eSerializationFormat format = eSerializationFormat.Xml, bool fullTypeName = true)
        {
            PersistanceType = persistanceType;

            ConnectionString = connectionString;
            Application = application;
            User = user;
            PersistanceStore = persistObjectXml;
            Format = format;
            FullTypeName = fullTypeName;
        }
        /// <summary>
        /// Unwraps text produced by SerializeToXml. When the input starts with the CDATA opener,
        /// the first nine and the last three characters are dropped, e.g.
        /// "&lt;![CDATA[&lt;a/&gt;]]&gt;" becomes "&lt;a/&gt;"; other text is returned as is.
        /// </summary>
        public static string RemoveCData(string input)
        {
            string cDataStartTag = "<![CDATA[";
            string cDataEndTag = "]]>";

            if (!input.StartsWith(cDataStartTag))
            {
                return input;
            }

            string str = input.Substring(cDataStartTag.Length);
            return str.Remove(str.Length - cDataEndTag.Length);
        }
        /// <summary>
        /// Only Database is actually probed, by opening a connection; Service always fails with a
        /// fixed message, and File or Stateless return false leaving errorstring unchanged.
        /// </summary>
        public bool TestConnection(ref string errorstring)
        {
            switch (PersistanceType)
            {
                case ConnectionStoreGeneral.eConnectionType.Database:
                    return new PersistObjectXmlToSqlServerDb(ConnectionString).TestDatabaseConnection(ref errorstring);
                case ConnectionStoreGeneral.eConnectionType.Service:
                    errorstring = "Service Connectiontest not implementet yet.";
                    return false;
            }
            return false;
        }
    }

    /// <summary>
    /// Untyped helpers that serialize by the object's runtime type and deserialize to a Type chosen
    /// at run time.
    /// </summary>
    public static class ObjectSerializerFunctions
    {
        public static string SerializeToXml(object obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());

            var xws = new XmlWriterSettings();
            xws.OmitXmlDeclaration = true;

            var xsn = new XmlSerializerNamespaces();
            xsn.Add("", "");

            StringWriter stringWriter = new StringWriter();

            using (XmlWriter myWriter = XmlWriter.Create(stringWriter, xws))
            {
                serializer.Serialize(myWriter, obj, xsn);
            }

            // Wraps the XML in CDATA markers, the same shape that
            // ObjectSerializer<T>.SerializeToXml stores and RemoveCData strips.
            return "<![CDATA[" + stringWriter + "]]>";
        }

        /// <summary>
        /// Returns null on any failure, including malformed XML or a type that XmlSerializer cannot
        /// handle.
        /// </summary>
        public static object Deserialize(Type t, string xDoc)
        {
            try
            {
                xDoc = ObjectSerializerContext.RemoveCData(xDoc);

                XmlSerializer serializer = new XmlSerializer(t);

                // Text is written into the stream as UTF-16 and read back with the same encoding,
                // so the reader decodes exactly what was written.
                UnicodeEncoding encoding = new UnicodeEncoding();

                MemoryStream ms = new MemoryStream();

                StreamWriter sw = new StreamWriter(ms, encoding);
                sw.Write(xDoc);
                sw.Flush();
                ms.Position = 0;  // Have to set postion to Zero so serializer starts to deserialize.

                StreamReader sr = new StreamReader(ms, encoding);

                return serializer.Deserialize(sr);
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The new() constraint lets a fresh T stand in whenever loading fails.
    /// </summary>
    public static class ObjectSerializer<T> where T : ISerializableObject, new()
    {
        /// <summary>
        /// Builds a fresh context from the current settings on every call, so a change in settings
        /// applies to the next store.
        /// </summary>
        public static bool Serialize(ISerializableObject so)
        {
            string conString = "";

            if (ConnectionStoreGeneral.PersistanceConnectionType == ConnectionStoreGeneral.eConnectionType.Database)
            {
                conString = ConnectionStoreGeneral.PersistanceDbConnectionString;
            }
            else if (ConnectionStoreGeneral.PersistanceConnectionType == ConnectionStoreGeneral.eConnectionType.Service)
            {
                conString = ConnectionStoreGeneral.ServiceConnectionString;
            }

            return Serialize(so, new ObjectSerializerContext(ConnectionStoreGeneral.PersistanceConnectionType, conString, ApplicationSeaBase.TheBaseApplicationSea.Project, ApplicationSeaBase.TheBaseApplicationSea.User));
        }

        public static bool Serialize(ISerializableObject so, ObjectSerializerContext sc)
        {
            // An object without InstanceName has no storage key and is rejected before any
            // serialization work.
            if (so.InstanceName == null)
            {
                return false;
            }

            bool ok = false;
            try
            {
                // For example, a T named Foo in namespace Quavoria.Project is keyed as
                // "Quavoria.Project.Foo" when FullTypeName is set and as "Foo" otherwise.
                string typename = sc.FullTypeName ? typeof(T).FullName : typeof(T).Name;

                if (sc.PersistanceType == ConnectionStoreGeneral.eConnectionType.Database ||
                    sc.PersistanceType == ConnectionStoreGeneral.eConnectionType.Service)
                {
                    // store it in Database or over Services
                    string xDoc = "";

                    if (sc.Format == eSerializationFormat.Json)
                    {
                        // The cast to T throws if so is another ISerializableObject type; the
                        // catch below turns that into an alarm and false.
                        xDoc = JsonObjectSerializer.Serialize<T>((T)so, null);
                    }
                    else
                    {
                        // XML is produced with typeof(T), not the runtime type of so, and comes
                        // back wrapped in CDATA markers.
                        SerializeToXml(so, ref xDoc);
                    }

                    // Database and Service both hand the text to the context's store object, which
                    // decides where it goes.
                    if (sc.PersistanceType == ConnectionStoreGeneral.eConnectionType.Database)
                    {
                        ok = sc.PersistanceStore.Store(sc.Application,
                                                            sc.User,
                                                            typename,
                                                            so.InstanceName,
                                                            xDoc);
                    }
                    else
                    {
                        ok = sc.PersistanceStore.Store(sc.Application,
                                                            sc.User,
                                                            typename,
                                                            so.InstanceName,
                                                            xDoc);
                    }
                }
                else
                {
                    // File and Stateless pass an XElement instead of a string, and also pass the
                    // persistence type on to PersistObjectXmlToFile.
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    XElement xDoc = serializer.SerializeAsXElement(so);

                    ok = PersistObjectXmlToFile.Store(sc.Application,
                        sc.User,
                        sc.PersistanceType,
                        typename,
                        so.InstanceName,
                        xDoc);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from the store, is shown to the user as an alarm
                // and reported as false; nothing is rethrown.
                UiMessage.Display("ObjectSerializer.Serialize failed: " + ex.Message.ToString(), ex.StackTrace, UiMessage.eType.Alarm);
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Returns its result through the ref parameter. The text starts with "&lt;![CDATA[" so
        /// that RemoveCData can strip it on load.
        /// </summary>
        public static void SerializeToXml(ISerializableObject so, ref string xdoc)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            var xws = new XmlWriterSettings();
            xws.OmitXmlDeclaration = true;

            var xsn = new XmlSerializerNamespaces();
            xsn.Add("", "");

            StringWriter stringWriter = new StringWriter();

            using (XmlWriter myWriter = XmlWriter.Create(stringWriter, xws))
            {
                serializer.Serialize(myWriter, so, xsn);
            }

            xdoc = "<![CDATA[" + stringWriter + "]]>";
        }

        /// <summary>
        /// Like the one-argument Serialize, builds a context from the current settings on each
        /// call.
        /// </summary>
        public static T Deserialize(string instanceName)
        {
            string conString = "";

            if (ConnectionStoreGeneral.PersistanceConnectionType == ConnectionStoreGeneral.eConnectionType.Database)
            {
                conString = ConnectionStoreGeneral.PersistanceDbConnectionString;
            }
            else if (ConnectionStoreGeneral.PersistanceConnectionType == ConnectionStoreGeneral.eConnectionType.Service)
            {
                conString = ConnectionStoreGeneral.ServiceConnectionString;
            }

            return Deserialize(instanceName, new ObjectSerializerContext(ConnectionStoreGeneral.PersistanceConnectionType, conString, ApplicationSeaBase.TheBaseApplicationSea.Project, ApplicationSeaBase.TheBaseApplicationSea.User));
        }

        /// <summary>
        /// Never signals a failed load with null. A missing item, a store error or a
        /// deserialization exception all yield a new T whose InstanceName is the requested name.
        /// </summary>
        public static T Deserialize(string instanceName, ObjectSerializerContext sc)
        {
            // Starts empty so that a failed Load that leaves it untouched reads as "not found";
            // the SQL Server store writes exception text here on error.
            string xDoc = "";
            try
            {
                string typename = sc.FullTypeName ? typeof(T).FullName : typeof(T).Name;
                if (sc.PersistanceType == ConnectionStoreGeneral.eConnectionType.Database)
                {
                    if (!sc.PersistanceStore.Load(sc.Application,
                                                        sc.User,
                                                        typename,
                                                        instanceName,
                                                        ref xDoc))
                    {
                        // An empty xDoc means the item was simply not found, which is not shown as an
                        // error.
                        if (!String.IsNullOrEmpty(xDoc))
                        {
                            string message = "PersistanceStore.Load (Database) failed for : " +
                                $"Application: {sc.Application}, User: {sc.User}, TypeName: {typename}, InstanceName: {instanceName}, Error: " + xDoc;
                            UiMessage.Display(message, message, UiMessage.eType.Alarm);
                        }
                        return DefaultInstance(instanceName);
                    }
                }
                else if (sc.PersistanceType == ConnectionStoreGeneral.eConnectionType.Service)
                {
                    if (!sc.PersistanceStore.Load(sc.Application,
                                                        sc.User,
                                                        typename,
                                                        instanceName,
                                                        ref xDoc))
                    {
                        if (!String.IsNullOrEmpty(xDoc))
                        {
                            string message = "PersistanceStore.Load (Service) failed for : " + $"Application: {sc.Application}, User: {sc.User}, TypeName: {typename}, InstanceName: {instanceName}, Error: " + xDoc;
                            UiMessage.Display(message, message, UiMessage.eType.Alarm);
                        }
                        return DefaultInstance(instanceName);
                    }
                }
                else
                {
                    // File and Stateless load through the static file store, which also receives
                    // the persistence type.
                    if (!PersistObjectXmlToFile.Load(sc.Application,
                        sc.User,
                        sc.PersistanceType,
                        typename,
                        instanceName,
                        ref xDoc))
                    {
                        if (!String.IsNullOrEmpty(xDoc))
                        {
                            string message = "PersistObjectXmlToFile.Load failed for : " +
                                $"Application: {sc.Application}, User: {sc.User}, TypeName: {typename}, InstanceName: {instanceName}, Error: " + xDoc;
                            UiMessage.Display(message, message, UiMessage.eType.Alarm);
                        }
                        return DefaultInstance(instanceName);
                    }
                }

                // deserialize (XML or Json)
                if (sc.Format == eSerializationFormat.Json)
                {
                    // deserialize with Json
                    T obj = JsonObjectSerializer.DeSerialize<T>(xDoc);
                    // A JSON payload may lack the instance name, so it is filled from the key used
                    // to load it; the XML path below does no such fix-up.
                    if (obj.InstanceName == null)
                    {
                        obj.InstanceName = instanceName;
                    }
                    return obj;
                }
                else
                {
                    // deserialize with Xml
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    // Strips the CDATA wrapper added at store time before parsing; unwrapped text
                    // passes through unchanged.
                    return (T)serializer.Deserialize(new StringReader(ObjectSerializerContext.RemoveCData(xDoc)));
                }

            }
            catch (Exception ex)
            {
                // The type name is recomputed here because the one in the try block is out of
                // scope.
                string typename = sc.FullTypeName ? typeof(T).FullName : typeof(T).Name;
                UiMessage.Display("ObjectSerializer.Deserialize failed for : " +
                    $"Application: {sc.Application}, User: {sc.User}, TypeName: {typename}, InstanceName: {instanceName}, Error: " + ex.Message.ToString(),
                ex.StackTrace, UiMessage.eType.Alarm);
                return DefaultInstance(instanceName);
            }
        }

        /// <summary>
        /// Typed counterpart of ObjectSerializerFunctions.Deserialize; instead of null, it returns
        /// a fresh T named "Unknown" when anything fails.
        /// </summary>
        public static T DeserializeFromXml(string xdoc)
        {
            try
            {
                xdoc = ObjectSerializerContext.RemoveCData(xdoc);
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                UnicodeEncoding encoding = new UnicodeEncoding();

                MemoryStream ms = new MemoryStream();

                StreamWriter sw = new StreamWriter(ms, encoding);
                sw.Write(xdoc);
                sw.Flush();
                ms.Position = 0;  // Have to set postion to Zero so serializer starts to deserialize.

                StreamReader sr = new StreamReader(ms, encoding);

                return (T)serializer.Deserialize(sr);

            }
            catch
            {
            }
            return DefaultInstance("Unknown");
        }

        /// <summary>
        /// Fallback object for every failed load; only InstanceName is set, and every other member
        /// keeps the constructor's defaults.
        /// </summary>
        private static T DefaultInstance(String instanceName)
        {
            T Data = new T();
            Data.InstanceName = instanceName;
            return Data;
        }

    }
}
