/*
 * Holds the client state that CommandDelegation and the serializers share: the authentication
 * manager and its user, the database manager, the permission and factory models, connection
 * strings and the serializer context. The constructor binds the user, the authentication manager
 * and the context. Initialize then fills a default application name, loads the FactoryModel and
 * creates a DbManager. CreateObjectSerializerContext chooses how Web API requests are persisted
 * according to WebApiRequestPersistanceType, which the constructor sets to Database.
 */
using Quavoria.UP.Base;
using Quavoria.UP.Base.Database;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using System;
using System.Security;
using Quavoria.Project;
using Quavoria.UP.Database.Models;
using Quavoria.UP.Custodian.Services;
using Quavoria.UP.Custodian.Interfaces;

namespace Quavoria.UP.Client.WebApi
{
    public class CommonAppWorkspace
    {
        public string ApplicationName { get; set; }

        /// <summary>
        /// Reads through the authentication manager, so replacing AuthenticationManager also
        /// changes the user returned here.
        /// </summary>
        public IUser User => AuthenticationManager.User;

        public IAuthenticationManager AuthenticationManager { get; set; }

        public SqlServerHost SqlServerHost { get; set; }

        public IDbManager DbManager { get; set; }

        public FactoryModel FactoryModel { get; set; }

        public PermissionModel PermissionModel { get; set; }

        public ConnectionStoreGeneral.eConnectionType WebApiRequestPersistanceType { get; set; }

        public string SerializationServiceConnection { get; set; }

        public string SerializationDatabaseConnection { get; set; }

        public string WebApiServiceConnection { get; set; }

        public string AuthenticationServiceConnection { get; set; }

        public ObjectSerializerContext ObjectSerializerContext { get;  }

        public bool WebApiAvailable { get; set; }

        public string SelectedLine { get; set; }

        public string AlternativeUserName { get; set; }
                
        /// <summary>
        /// sqlServerHost decides in Initialize whether a default MsSqlDbManager is created.
        /// </summary>
        public CommonAppWorkspace(ObjectSerializerContext sc, IUser user, IAuthenticationManager authenticationManager, SqlServerHost sqlServerHost = SqlServerHost.MsSqlServer)
        {
            // Writes the user's name into the caller's context object, which is then kept as
            // ObjectSerializerContext.
            sc.User = user.GetUserName();
            ObjectSerializerContext = sc;
            WebApiRequestPersistanceType = ConnectionStoreGeneral.eConnectionType.Database;

            ApplicationName = sc.Application;
            AuthenticationManager = authenticationManager;
            AuthenticationManager.User = user;

            SqlServerHost = sqlServerHost;
        }        

        /// <summary>
        /// Returns false on an error, which is shown to the user instead of being thrown.
        /// </summary>
        public bool Initialize()
        {
            var success = false;
            try
            {
                if (string.IsNullOrEmpty(ApplicationName))
                {
                    // An empty application name falls back to the AnalysisToolbox application type
                    // name.
                    ApplicationName = ApplicationType.AnalysisToolbox.ToString();
                }

                // The factory model is loaded under the instance name "FactoryModel" through the
                // workspace's serializer context.
                FactoryModel = FactoryModel.Create(nameof(FactoryModel), ObjectSerializerContext);

                // A DbManager set before initialization is kept; a default one is only created
                // for an MS SQL Server host.
                if (DbManager == null && SqlServerHost == SqlServerHost.MsSqlServer)
                {
                    DbManager = new MsSqlDbManager();
                }
                success = true;
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, is appended to the message.
                UiMessage.Display( "Error on loading CommonAppWorkspace " + e.ToString(), UiMessage.eType.Exception );
            }
            return success;
        }

        

        /// <summary>
        /// Database persistence reuses the existing context and ignores the arguments; the other
        /// types build a new zipped context.
        /// </summary>
        public ObjectSerializerContext CreateObjectSerializerContext(string applicationName, string userName, SecureString password = null)
        {
            if (WebApiRequestPersistanceType == ConnectionStoreGeneral.eConnectionType.Database)
            {
                return ObjectSerializerContext;
            }
            else if(WebApiRequestPersistanceType == ConnectionStoreGeneral.eConnectionType.Service)
            {
                // Service persistence writes through a custodian persister built from the service
                // connection, the authentication manager and the given password.
                return
                    new ObjectSerializerContext
                       (
                        WebApiRequestPersistanceType,
                        SerializationServiceConnection,
                        applicationName,
                        userName,
                        new PersistObjectXmlToCustodian(SerializationServiceConnection, AuthenticationManager, password),
                        eSerializationFormat.Zipped
                        );

            }
            else if(WebApiRequestPersistanceType == ConnectionStoreGeneral.eConnectionType.File)
            {
                // File persistence takes its location from SerializationDatabaseConnection.
                return
                    new ObjectSerializerContext
                      (
                       WebApiRequestPersistanceType,
                       SerializationDatabaseConnection,
                       applicationName,
                       userName,
                       eSerializationFormat.Zipped
                      );
            }

            // Any other persistence type uses the service connection without a custodian
            // persister.
            return
                    new ObjectSerializerContext
                       (
                        WebApiRequestPersistanceType,
                        SerializationServiceConnection,
                        applicationName,
                        userName,
                        eSerializationFormat.Zipped
                        );
        }

        public bool AuthenticatedByService()
        {
            // True only when the manager is a JWTAuthenticatedByService instance, including
            // derived types.
            return AuthenticationManager is JWTAuthenticatedByService;
        }        
    }
}
