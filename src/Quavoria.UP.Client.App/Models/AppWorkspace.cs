/*
 * Keeps the application's shared runtime state in static properties and wires the loaded AppConfig
 * into it. Initialize must run first. It stores the config, loads the language, download and
 * configuration-parameter models through the serializer context, and picks an authentication
 * manager. It then builds and initializes CommonAppWorkspace from the config's connections and
 * finally fills the configuration parameters from the config and the factory model. Serialize
 * copies connection settings that may have changed in CommonAppWorkspace back into the config,
 * then saves the config and the three models. IsLocal reads and writes the stored config directly,
 * so it also depends on Initialize.
 */
using System;
using Quavoria.Project;
using Quavoria.UP.Client.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Custodian.Models;
using Quavoria.UP.Custodian.Services;
using System.Globalization;
using Quavoria.UP.Client.WPF.Models;
using Microsoft.Extensions.Options;
using Quavoria.UP.Client.App.Models;
using Quavoria.UP.Custodian.Interfaces;

namespace Quavoria.UP.Client.App.Models
{
    public static class AppWorkspace
    {
        public static CommonAppWorkspace CommonAppWorkspace { get; private set; }
        public static FileDownloadSettings DownloadSettings { get; private set; }
        public static LanguageSelectionModel LanguageSelectionModel { get; private set; }
        public static ConfigurationParameterModel ConfigurationParameters { get; private set; }
        /// <summary>
        /// Initialize sets this, and CurrentLanguageBinding reads it when a binding is constructed,
        /// so bindings created before Initialize get whatever value it held then.
        /// </summary>
        public static CultureInfo SelectedCulture { get; set; }

        public static bool IsLocal {
            get { return _appConfig.IsLocal; }
            // Changes only the in-memory config; the new value reaches the file on the next
            // Serialize.
            set
            {
                if (value == _appConfig.IsLocal)
                {
                    return;
                }
                _appConfig.IsLocal = value;
            } 
        }

        private static AppConfig _appConfig { get; set; }
       
        public static bool Initialize(ObjectSerializerContext osc, IUser user, AppConfig appConfig)
        {
            bool succeded = false;
            try
            {
                _appConfig = appConfig;
                LanguageSelectionModel = LanguageSelectionModel.Create("LanguageSelection", osc);
                // 'auto' follows the operating system culture. Any other value must be a culture
                // name, or the CultureInfo constructor throws and the catch below reports a fatal
                // error with the later steps skipped.
                if (LanguageSelectionModel.SelectedLanguage == "auto")
                {
                    SelectedCulture = CultureInfo.CurrentCulture;
                }
                else
                {
                    SelectedCulture = new CultureInfo(LanguageSelectionModel.SelectedLanguage);
                }

                // These two are created only on the first call, so a repeated Initialize keeps the
                // existing download and parameter models, while the language model is reloaded
                // every time.
                if (DownloadSettings is null)
                {
                    DownloadSettings = FileDownloadSettings.Create("FileDownloadSettings", osc);
                }
                // The default download folder is built from the current Windows user name under
                // the profile folders on drive C.
                DownloadSettings.Initialize(@"C:\Users\"+ Environment.UserName + @"\Downloads\");
                

                if (ConfigurationParameters is null)
                {
                    ConfigurationParameters = ConfigurationParameterModel.Create("ConfigurationParameters", osc);
                }

                // Key-based JWT handling is the default; a service-backed manager, given
                // AuthenticationServiceConnection, replaces it only when the config enables
                // AuthenticatedByService.
                IAuthenticationManager authenticationManager = new JWTAuthenticatedByKey(null);
                if (appConfig.AuthenticatedByService)
                {
                    var applicationData = new AuthenticationApplicationData();
                    applicationData.Connection = appConfig.AuthenticationServiceConnection;
                    // The client identifier is the serializer context's Application value.
                    var authenticateRequest = new AuthenticateRequest() {Authentication= "Dummy Authentication Key",ClientIdentifier = osc.Application };
                    authenticationManager = new JWTAuthenticatedByService(Options.Create(applicationData),authenticateRequest);
                }
                CommonAppWorkspace = new CommonAppWorkspace(osc, user, authenticationManager, appConfig.ServerHost)
                {
                    WebApiServiceConnection = appConfig.WebApiServiceConnection,
                    WebApiRequestPersistanceType = appConfig.WebApiRequestPersistanceType,
                    AuthenticationServiceConnection = appConfig.AuthenticationServiceConnection,
                    SerializationServiceConnection = appConfig.SerializationServiceConnection,
                    SerializationDatabaseConnection = appConfig.SerializationDatabaseConnection,
                    SelectedLine = ConfigurationParameters.SelectedLine,
                    AlternativeUserName = appConfig.AlternativeUserName
                };

                // This must precede InitializeConfigurationParameters, which reads FactoryModel
                // from this workspace.
                CommonAppWorkspace.Initialize();

                InitializeConfigurationParameters();
            }
            catch (Exception e)
            {
                // Any failure is shown as a fatal message instead of propagating, and the static
                // properties stay set up to the step that failed.
                var errMsg = "Error on loading CommonAppWorkspace " + e.ToString();
                UiMessage.Display(errMsg, errMsg, UiMessage.eType.Fatal);
            }
            
            return succeded;
        }

        /// <summary>
        /// Requires Initialize to have created CommonAppWorkspace and all three models, since each
        /// is used directly.
        /// </summary>
        public static void Serialize()
        {
            //restore changed members before store to XML file
            if (!CommonAppWorkspace.WebApiServiceConnection.Equals(_appConfig.WebApiServiceConnection))
            {
                _appConfig.WebApiServiceConnection = CommonAppWorkspace.WebApiServiceConnection;
            }
            if (!CommonAppWorkspace.AuthenticationServiceConnection.Equals(_appConfig.AuthenticationServiceConnection))
            {
                _appConfig.AuthenticationServiceConnection = CommonAppWorkspace.AuthenticationServiceConnection;
            }
            if (!CommonAppWorkspace.SerializationServiceConnection.Equals(_appConfig.SerializationServiceConnection))
            {
                _appConfig.SerializationServiceConnection = CommonAppWorkspace.SerializationServiceConnection;
            }
            if (!CommonAppWorkspace.SerializationDatabaseConnection.Equals(_appConfig.SerializationDatabaseConnection))
            {
                _appConfig.SerializationDatabaseConnection = CommonAppWorkspace.SerializationDatabaseConnection;
            }
            // Copied unconditionally, so clearing the alternative name in the workspace also
            // clears it in the saved config.
            _appConfig.AlternativeUserName = CommonAppWorkspace.AlternativeUserName;
            // Writes AppConfig.xml in the process's current directory.
            _appConfig.SaveToXML();
            DownloadSettings.Serialize();
            LanguageSelectionModel.Serialize();
            ConfigurationParameters.Serialize();
        }

        /// <summary>
        /// Empty parameters are filled from computed defaults, so values the user already has are
        /// kept. The module flags and ClassificationAddText always take the config's value, and
        /// Classification does whenever the config's value is non-empty.
        /// </summary>
        private static void InitializeConfigurationParameters()
        {
            var cReportLogo = "";
            // A missing factory model or logo leaves the fallback empty.
            if(CommonAppWorkspace.FactoryModel!=null && !string.IsNullOrEmpty(CommonAppWorkspace.FactoryModel.CustomerReportLogo))
            {
                cReportLogo = CommonAppWorkspace.FactoryModel.CustomerReportLogo;
            }
            var resDir = "";
            // Example: 'D:\App' and 'D:\App\' both give 'D:\App\Resources\'. WorkingDirectory must
            // be non-null here, as it is for a config obtained through TheAppConfigManager.
            if(_appConfig.WorkingDirectory.EndsWith(@"\"))
            {
                resDir = _appConfig.WorkingDirectory + @"Resources\";
            }
            else
            {
                resDir = _appConfig.WorkingDirectory + @"\Resources\";
            }
            if (string.IsNullOrEmpty(ConfigurationParameters.CustomerReportLogo))
            {
                ConfigurationParameters.CustomerReportLogo = cReportLogo;
            }
            if (string.IsNullOrEmpty(ConfigurationParameters.ResourcesDirectory))
            {
                ConfigurationParameters.ResourcesDirectory = resDir;
            }
            if (string.IsNullOrEmpty(ConfigurationParameters.WorkingDirectory))
            {
                ConfigurationParameters.WorkingDirectory = _appConfig.WorkingDirectory;
            }
            if (ConfigurationParameters.IncludeResultDbModule != _appConfig.IncludeResultDbModule)
            {
                ConfigurationParameters.IncludeResultDbModule = _appConfig.IncludeResultDbModule;
            }
            if (ConfigurationParameters.IncludeParamDbModule != _appConfig.IncludeParamDbModule)
            {
                ConfigurationParameters.IncludeParamDbModule = _appConfig.IncludeParamDbModule;
            }
            if (ConfigurationParameters.IncludeKinematicsModule != _appConfig.IncludeKinematicsModule)
            {
                ConfigurationParameters.IncludeKinematicsModule = _appConfig.IncludeKinematicsModule;
            }
            if (ConfigurationParameters.IncludeToolsModule != _appConfig.IncludeToolsModule)
            {
                ConfigurationParameters.IncludeToolsModule = _appConfig.IncludeToolsModule;
            }
            if(!string.IsNullOrEmpty(_appConfig.Classification))
            {
                ConfigurationParameters.Classification = _appConfig.Classification;
            }
            ConfigurationParameters.ClassificationAddText = _appConfig.ClassificationAddText;
        }

    }
}
