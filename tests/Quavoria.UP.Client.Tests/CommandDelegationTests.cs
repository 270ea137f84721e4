/*
 * Calls CommandDelegation.Delegate with a thematic model and a workspace, and checks the cases
 * where the returned CmdDelReturn carries an error. These are its own checks on workspace and
 * model, a local run whose database cannot be reached, and web API runs refused for the registered
 * version or for the user's permissions. Errors come back as IsException with a message rather
 * than as thrown exceptions. The last test covers how CmdDelReturn gives its value or raises its
 * stored error.
 */
using Quavoria.Project;
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Custodian.Services;
using Quavoria.UP.Database.Models;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Quavoria.UP.Client.Tests
{
    // One class: the connected web API version is process-wide (Versions), so these run one after another.
    public class CommandDelegationTests
    {
        private static readonly FMLine Line = new FMLine { Name = "L1" };

        /// <summary>
        /// A fresh workspace is built on each call, so one test's changes to the db manager or the
        /// permission model never reach another.
        /// </summary>
        private static CommonAppWorkspace Workspace(string user = @"DOM\ann")
        {
            var sc = new ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType.Stateless, "", "App", user);
            return new CommonAppWorkspace(sc, new User(user), new JWTAuthenticatedByKey())
            {
                DbManager = new MsSqlDbManager(),
                PermissionModel = new PermissionModel(),
                WebApiServiceConnection = "http://127.0.0.1:9"
            };
        }

        // As FactoryModelViewModel.RequestChangeNotification builds it.
        private static GeneralThematicModel ChangeNotification(string paramDb = "Server=x;Database=p")
        {
            // A ChangeNotification request on the ParamDb of L1. Its connection string is what the
            // local path hands to the db manager.
            var op = new GeneralThematicModel("RequestChangeNotification", Line, QuavoriaDbType.ParamDb) { SelectedCommand = WebApiCommand.ChangeNotification };
            op.QueryObjectList.ParamDbConnectionString = paramDb;
            op.AddRequestParameter(new KeyValueObject("Database", "p"));
            return op;
        }

        [Fact]
        public async Task BaseChecks_AreReportedNotThrown()
        {
            var ws = Workspace();
            ws.DbManager = null;
            // With no db manager, Delegate puts the localized message into the result instead of
            // throwing.
            var noDbManager = await CommandDelegation.Delegate(true, ChangeNotification(), ws, SerializationType.Xml, typeof(ChangeNotificationObject));
            Assert.True(noDbManager.IsException);
            Assert.Equal(LangResource.CommandDelegation_DbManagerNotDefined, noDbManager.ExceptionMessage);

            // A model without a selected command is refused before anything runs.
            var noCommand = await CommandDelegation.Delegate(false, new GeneralThematicModel("x", Line, QuavoriaDbType.Unspecified), Workspace());
            Assert.True(noCommand.IsException);
            Assert.Equal("The ThematicModel's SelectedCommand is not defined.", noCommand.ExceptionMessage);
        }

        [Fact]
        public async Task LocalPath_ReportsAFailedDatabaseConnection()
        {
            // Binding port 0 gets a free port from the system. Stopping the listener leaves
            // nothing on that port, so the connection attempt fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Connect Timeout=1 keeps the failing attempt short.
            var model = ChangeNotification($"Data Source=tcp:127.0.0.1,{port};Initial Catalog=p;Connect Timeout=1;Integrated Security=false;User ID=u;Password=p");
            var ws = Workspace();
            Assert.True(ws.Initialize());

            var ret = await CommandDelegation.Delegate(true, model, ws, SerializationType.Xml, typeof(ChangeNotificationObject));

            Assert.True(ret.IsException);
            Assert.StartsWith("The database connection failed", ret.ExceptionMessage);
            // Before connecting, Delegate set up the db manager from the model, with ParamDb
            // commands and the model's connection string naming the unused port.
            Assert.IsType<MsSqlParamDbCommands>(ws.DbManager.DbCommands);
            Assert.Contains(port.ToString(), ws.DbManager.ConnectionString);
        }

        [Fact]
        public async Task WebApi_CommandTheConnectedVersionLacks_IsRefusedBeforeAnyRequest()
        {
            // Version 2.2 does not offer CurrentRejects, so this request is refused by the version
            // check.
            Versions.AddWebServiceVersion(WebServiceType.WebApi, new Version(2, 2));
            var model = new CurrentRejectsModel("Current rejects", Line) { SelectedCommand = WebApiCommand.SelectData };
            model.QueryObjectList.ResultDbConnectionString = "Server=x;Database=r";

            var ret = await CommandDelegation.Delegate(false, model, Workspace(), SerializationType.Xml, typeof(System.Data.DataSet));

            Assert.Equal(LangResource.CommandDelegation_CommandIncompatibleWithWebApi, ret.ExceptionMessage);
            Assert.NotEqual("WebApiRequest", model.InstanceName); // nothing stored for the server
        }

        [Fact]
        public async Task WebApi_UserWithoutPermission_IsRefusedByThePermissionModel()
        {
            // With 2.3 registered, the refusal that follows comes from the permission model, not
            // from the version check.
            Versions.AddWebServiceVersion(WebServiceType.WebApi, new Version(2, 3));
            var ws = Workspace(@"DOM\viewer");
            ws.PermissionModel.Initialize();
            // This viewer is the only user listed, and the ChangeNotification command is refused
            // for this user.
            ws.PermissionModel.AddUser2PermissionGroup(new PermissionUser { Name = @"DOM\viewer" }, PermissionGroup.Viewers);
            var model = ChangeNotification();

            var ret = await CommandDelegation.Delegate(false, model, ws, SerializationType.Xml, typeof(ChangeNotificationObject));

            Assert.Equal(LangResource.CommandDelegation_NotAuthorized, ret.ExceptionMessage);
            Assert.NotEqual("WebApiRequest", model.InstanceName);
        }

        [Fact]
        public void CmdDelReturn_GivesTheValueOrThrowsTheError()
        {
            var ok = new CmdDelReturn { Value = 42 };
            Assert.Equal(42, ok.GetValue());
            // A CmdDelReturn with no Value throws from GetValue with this message.
            Assert.Equal("The request did not return a valid value (null).", Assert.Throws<Exception>(() => new CmdDelReturn().GetValue()).Message);

            // After SetError, GetValue throws the stored message even though a Value is set.
            ok.SetError("failed");
            Assert.True(ok.IsException);
            Assert.Equal("failed", Assert.Throws<Exception>(() => ok.GetValue()).Message);
        }
    }
}
