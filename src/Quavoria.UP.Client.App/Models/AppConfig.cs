/*
 * Holds the client's startup configuration as an XML-serializable object and turns parts of it
 * into a connection string and a user identity. TheAppConfigManager.GetAppConfig builds a template
 * whose WorkingDirectory is the process's current directory and asks it to restore itself.
 * LocalObjectSerializer then reads the type-named XML file from that directory, or writes a fresh
 * default file when none exists. Because the constructor runs Initialize before the serializer
 * sets any element, every setting missing from the file keeps its constructor default.
 * WorkingDirectory is not stored in the file, so RestoreFromXML copies it onto whatever object
 * comes back.
 */
using System;
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Client.App.Models;
using Quavoria.UP.Client.App;
using Quavoria.UP.Custodian;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Base.Interfaces;
using System.Collections.Generic;

namespace Quavoria.UP.Client.App.Models
{
    public static class TheAppConfigManager
    {
        public static AppConfig GetAppConfig()
        {
            // The template only supplies the lookup directory; its other defaults are replaced by
            // whatever object the serializer returns.
            var template = new AppConfig() { WorkingDirectory = Environment.CurrentDirectory };
            return template.RestoreFromXML();
        }
    }

    public class AppConfig : ILocalSerializableObject
    {
        /// <summary>
        /// This has no XmlIgnore, so it is written and read like the elements below; the
        /// serializer's CreateNew sets it to the file name it looked up.
        /// </summary>
        public string InstancePath { get; set; }

        /// <summary>
        /// Because this is excluded from the XML, a deserialized object has no value here until
        /// RestoreFromXML copies it back.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string WorkingDirectory { get; set; }

        [System.Xml.Serialization.XmlElement]
        public ConnectionStoreGeneral.eConnectionType LocalPersistanceType { get; set; }

        [System.Xml.Serialization.XmlElement]
        public ConnectionStoreGeneral.eConnectionType WebApiRequestPersistanceType { get; set; }

        [System.Xml.Serialization.XmlElement]
        public SqlServerHost ServerHost { get; set; }
        [System.Xml.Serialization.XmlElement]
        public UserType User { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string AuthenticationServiceConnection { get; set; }
        
        [System.Xml.Serialization.XmlElement]
        public string SerializationServiceConnection { get; set; }
        [System.Xml.Serialization.XmlElement]
        public string WebApiServiceConnection { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string SerializationDatabaseConnection { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool IsLocal { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool AuthenticatedByService { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool IncludeResultDbModule { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool IncludeParamDbModule { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool IncludeKinematicsModule { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool IncludeToolsModule { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool ShowDashboard { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool Configured { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool UseTls { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool ShowNewFeatures { get; set; } = true;
        [System.Xml.Serialization.XmlElement]
        public string Version { get; set; }
        [System.Xml.Serialization.XmlElement]
        public bool ShowClassification { get; set; } = true;
        [System.Xml.Serialization.XmlElement]
        public string Classification { get; set; } = "Internal";
        [System.Xml.Serialization.XmlElement]
        public string ClassificationAddText { get; set; } = "";
        /// <summary>
        /// This has no attribute, but as a public read-write property it is still serialized; the
        /// initializer keeps it non-null when the file has no Languages element.
        /// </summary>
        public List<string> Languages { get; set; } = new List<string>();
        [System.Xml.Serialization.XmlElement]
        public string AlternativeUserName { get; set; }


        /// <summary>
        /// XmlSerializer and LocalObjectSerializer use this parameterless form, so its InstancePath
        /// and the Initialize values become the defaults for every absent element.
        /// </summary>
        public AppConfig()
        {
            InstancePath = @"C:\Quavoria\Analysis\WebPalViewer\";
            this.Initialize();
        }

        public AppConfig(string instancePath)
        {
            InstancePath = instancePath;
            this.Initialize();
        }
        /// <summary>
        /// Sets defaults for every connection, persistence type and module flag; it runs in the
        /// constructor, so values later read from the XML override it.
        /// </summary>
        private void Initialize()
        {
            this.Configured = false;
            this.IsLocal = true;
            this.User = UserType.DomainUser;
            this.LocalPersistanceType = ConnectionStoreGeneral.eConnectionType.File;
            this.WebApiRequestPersistanceType = ConnectionStoreGeneral.eConnectionType.Service;
            this.ServerHost = SqlServerHost.MsSqlServer;
            this.UseTls = true;
            if (UseTls)
            {
                this.SerializationServiceConnection = "https://localhost/Quavoria.Up.Custodian";
                this.AuthenticationServiceConnection = "https://localhost/Quavoria.Up.Custodian";
                this.WebApiServiceConnection = "https://localhost/Quavoria.Up.WebApi";
            }
            else
            {
                this.SerializationServiceConnection = "http://localhost/Quavoria.Up.Custodian";
                this.AuthenticationServiceConnection = "http://localhost/Quavoria.Up.Custodian";
                this.WebApiServiceConnection = "http://localhost/Quavoria.Up.WebApi";
            }
            
            
            this.SerializationDatabaseConnection = "Server=(local);Database=QuavoriaWebApiBackend;WindowsAuthentication=True;";
            ShowDashboard = false;
            AuthenticatedByService = false;
            IncludeKinematicsModule = false;
            IncludeParamDbModule = false;
            // Of the four module flags, only the result database module is on by default;
            // AppWorkspace copies all four into the configuration parameters at start-up.
            IncludeResultDbModule = true;
            IncludeToolsModule = false;
        }

        /// <summary>
        /// Returns an empty string for File and any other type not listed.
        /// </summary>
        public string GetConnectionString()
        {
            var connectionString = "";
            // A value held in ConnectionStoreGeneral takes precedence, and this object's own
            // setting is used only when that value is null or empty. Example: Database with an
            // empty PersistanceDbConnectionString returns SerializationDatabaseConnection.
            switch (this.LocalPersistanceType)
            {
                case ConnectionStoreGeneral.eConnectionType.Database:
                    connectionString = ConnectionStoreGeneral.PersistanceDbConnectionString;
                    if (string.IsNullOrEmpty(connectionString))
                    {
                        connectionString = SerializationDatabaseConnection;
                    }
                    break;
                case ConnectionStoreGeneral.eConnectionType.Service:
                    connectionString = ConnectionStoreGeneral.ServiceConnectionString;
                    if (string.IsNullOrEmpty(connectionString))
                    {
                        connectionString = SerializationServiceConnection;
                    }
                    break;
            }
            return connectionString;
        }
               

        /// <summary>
        /// Starts from the signed-in Windows account, with the kind chosen by User (DomainUser for
        /// any value other than the two tested below), then lets a non-empty AlternativeUserName
        /// replace it entirely.
        /// </summary>
        public IUser GetUser()
        {
            IUser user = new DomainUser(Environment.UserName, Environment.UserDomainName);
            if (this.User == UserType.DomainUserWithGroups)
            {
                user = new DomainUserWithGroups(Environment.UserName, Environment.UserDomainName);
            }
            else if (this.User == UserType.LocalUser)
            {
                user = new LocalUser(Environment.UserName);
            }
            if(!string.IsNullOrEmpty(AlternativeUserName))
            {
                if(AlternativeUserName.Contains(@"\"))
                {
                    user = new DomainUser(AlternativeUserName.Split('\\')[1], AlternativeUserName.Split('\\')[0]);
                    // Alternative identities have default credentials switched off explicitly.
                    user.UseDefaultCredentials = false;
                }
                else
                {
                    user = new LocalUser(AlternativeUserName);
                    user.UseDefaultCredentials = false;
                }
            }
            return user;
        }

        public void SaveToXML()
        {
            // Writes AppConfig.xml relative to the process's current directory, not to
            // WorkingDirectory or InstancePath.
            LocalObjectSerializer<AppConfig>.Serialize(this);
        }

        public AppConfig RestoreFromXML()
        {
            var restoredItem = LocalObjectSerializer<AppConfig>.Deserialize(this, this.WorkingDirectory);
            // WorkingDirectory is XmlIgnore and every path through Deserialize returns a new
            // object, so without this copy the result would lose the directory that AppWorkspace
            // later builds resource paths from.
            restoredItem.WorkingDirectory = this.WorkingDirectory;
            
            return restoredItem;
        }
    }
}
