/*
 * Starts the web API server once per class on a free loopback port with a temporary storage folder
 * and drives the client's WebApiCommunicator and CommandDelegation against it over HTTP. A
 * workspace is built per test for one user and group; SignedIn repeats the client's start-up so
 * later calls carry the plant and permission models the server returned. Tests cover version
 * registration, the initial request, a data query that fails at the server's database, a group the
 * server refuses, wave and archive downloads, logo upload and download, and tokens that are
 * expired or never valid. File contents are compared with data files under the test's base
 * directory.
 */
using Microsoft.AspNetCore.Builder;
using Quavoria.Project;
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Models;
using Quavoria.UP.Custodian.Services;
using Quavoria.UP.Database.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace WebApiServer.Tests
{
    /// <summary>
    /// Starts the stand-in server on 127.0.0.1 (a free port) once for the class.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// Held between InitializeAsync and DisposeAsync so the same app is stopped.
        /// </summary>
        private WebApplication app;
        public string Url { get; private set; }
        /// <summary>
        /// Created when the fixture is constructed, passed to the server as its storage folder, and
        /// deleted with all contents on dispose.
        /// </summary>
        public string Storage { get; } = Directory.CreateTempSubdirectory().FullName;

        public async Task InitializeAsync()
        {
            // Port 0 makes the system choose a port; the actual address is read from app.Urls once
            // the app has started.
            app = Program.BuildApp(new[] { "--urls", "http://127.0.0.1:0", "--StorageFolder", Storage });
            await app.StartAsync();
            Url = app.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await app.StopAsync();
            // Stopping first means no request is still writing into the folder being removed.
            Directory.Delete(Storage, true);
        }
    }

    // One class: the connected web API version is process-wide (Versions), so these run one after another.
    public class ClientAgainstServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Engineer belongs to Engineers, which the server lets query; Visitor belongs to Visitors,
        /// which it refuses.
        /// </summary>
        private const string Engineer = @"QUAVORIA\erin", Visitor = @"QUAVORIA\vic";
        /// <summary>
        /// xUnit hands in the single ServerFixture shared by all tests of this class.
        /// </summary>
        private readonly ServerFixture server;

        public ClientAgainstServerTests(ServerFixture server) => this.server = server;

        // The client's requests are stored through the server's request store (Service).
        private CommonAppWorkspace Workspace(string user, string group)
        {
            // Stateless context for the application "AnalysisToolbox"; the user has exactly one
            // group.
            var sc = new ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType.Stateless, "", "AnalysisToolbox", user);
            return new CommonAppWorkspace(sc, new User(user, new List<string> { group }), new JWTAuthenticatedByKey())
            {
                // A default MsSqlDbManager and PermissionModel; SignedIn replaces the permission
                // model with the server's, while tests that skip SignedIn keep the default.
                DbManager = new MsSqlDbManager(),
                PermissionModel = new PermissionModel(),
                WebApiServiceConnection = server.Url,
                SerializationServiceConnection = server.Url,
                WebApiRequestPersistanceType = ConnectionStoreGeneral.eConnectionType.Service
            };
        }

        // As the application starts in remote mode: connection test, then the initial request.
        private async Task<CommonAppWorkspace> SignedIn(string user, string group)
        {
            var ws = Workspace(user, group);
            // The connection test runs before the initial request, and its result is asserted so a
            // failed handshake stops the test here.
            Assert.False((await WebApiCommunicator.SendConnectionTest(ws, WebServiceType.WebApi)).IsException);
            var init = (InitialRequestObject)(await CommandDelegation.InitialRequest(ws, SerializationType.Xml, typeof(InitialRequestObject))).GetValue();
            // Tests then look up lines in ws.FactoryModel, so these copies must be in place before
            // any query.
            ws.FactoryModel = init.FactoryModel;
            ws.PermissionModel = init.PermissionModel;
            return ws;
        }

        /// <summary>
        /// Resolves test data relative to the test's base directory, not the working directory.
        /// </summary>
        private static string DataFile(string path) => Path.Combine(AppContext.BaseDirectory, "Data", path);

        private static FileDownloadSettings DownloadFolder()
        {
            var settings = new FileDownloadSettings();
            // Each call makes a new temp folder; the wave, archive and general download locations
            // used below are read from these settings after Initialize.
            settings.Initialize(Directory.CreateTempSubdirectory().FullName + "/");
            return settings;
        }

        [Fact]
        public async Task ConnectionTest_RegistersTheServerVersionAsCompatible()
        {
            var ret = await WebApiCommunicator.SendConnectionTest(Workspace(Engineer, "Engineers"), WebServiceType.WebApi);

            // The response value must be an XmlTransferObject whose Communication is Compatible.
            Assert.Equal(CommunicationValidation.Compatible, Assert.IsType<XmlTransferObject>(ret.Value).Communication);
            // The version store is process-wide, so after this call WebApi is registered with the
            // same version as this build.
            Assert.True(Versions.TryGetWebServiceVersion(WebServiceType.WebApi, out var version));
            Assert.Equal(Versions.This, version);
        }

        [Fact]
        public async Task InitialRequest_ReturnsThePlantModelAndTheUsersPermissionModel()
        {
            var ws = await SignedIn(Engineer, "Engineers");

            Assert.Equal(new[] { "Line1", "Line2" }, ws.FactoryModel.Lines.Select(i => i.Name));
            Assert.Equal(new[] { "Bench11", "Bench12" }, ws.FactoryModel.GetLine("Line1").TestStands.Stands.Select(i => i.Name));
            // The plant model includes each line's parameter database, here Line2_ParamDb.
            Assert.Equal("Line2_ParamDb", ws.FactoryModel.GetLine("Line2").ParamDb.Name);
            // only the assignment of the user's own group is handed out
            Assert.Equal("Engineers", Assert.Single(ws.PermissionModel.PermissionsXADGroups).ADGroup.Name);
        }

        [Fact]
        public async Task RejectMessages_StoredAndSent_ComeBackAsTheServersDatabaseFailure()
        {
            var details = new List<string>();
            // The list is locked both in the callback and when asserting, as the monitor can be
            // called from other threads.
            UiMessage.AttachMessageMonitorEnum((text, detail, type) => { lock (details) details.Add(detail); });
            var ws = await SignedIn(Engineer, "Engineers");
            var line = ws.FactoryModel.GetLine("Line1");
            // The model carries Line1's result database connection string, so the query is run,
            // and fails, on the server side.
            var model = new RejectMessagesModel("Rejects", line, line.ResultDb.GetConnectionString(SqlServerHost.MsSqlServer)) { SelectedCommand = WebApiCommand.SelectData, ReturnType = WebApiReturnType.DataTable };

            var ret = await CommandDelegation.Delegate(false, model, ws, SerializationType.Xml, typeof(DataTable));

            Assert.True(ret.IsException);
            Assert.Null(ret.Value);
            // The client surfaces only the generic unknown-error text; the server's details reach
            // the monitor instead.
            Assert.Equal(LangResource.WebApiCommunicator_UnknownError, ret.ExceptionMessage);
            lock (details) Assert.Contains(details, d => d != null && d.StartsWith("The database connection failed") && d.EndsWith("(Status: Unknown)"));
        }

        [Fact]
        public async Task RefusedGroup_IsDeniedByTheServersPermissionModel()
        {
            // Not signed in, so the workspace keeps its default permission model; the connection
            // test still runs to register the server version.
            var ws = Workspace(Visitor, "Visitors");
            await WebApiCommunicator.SendConnectionTest(ws, WebServiceType.WebApi);
            ws.PermissionModel.Initialize(); // the client's own copy lets every Viewer query
            var model = new RejectMessagesModel("Rejects", new FMLine("Line1"), "Server=x;Database=y") { SelectedCommand = WebApiCommand.SelectData, ReturnType = WebApiReturnType.DataTable };

            var ret = await CommandDelegation.Delegate(false, model, ws, SerializationType.Xml, typeof(DataTable));

            // The denial text comes from the server and ends with the user's account name.
            Assert.Equal(LangResource.WebApiCommunicator_PermissionDenied + Visitor, ret.ExceptionMessage);
        }

        [Fact]
        public async Task WavAndArchiveDownloads_WriteTheirFilesUnderTheDownloadFolder()
        {
            var ws = await SignedIn(Engineer, "Engineers");
            var line = ws.FactoryModel.GetLine("Line1");
            var settings = DownloadFolder();

            // The wave path joins the line's WavPath and the file name with a backslash.
            var wav = await CommandDelegation.DownloadWavFile(settings, ws, line.Sound.WavPath + @"\Bench11_SN0001.wav", "Line1");

            // GetValue gives the local path of the saved file, which lies in the wave download
            // folder.
            Assert.StartsWith(settings.DownloadedWavLocation, (string)wav.GetValue());
            Assert.Equal(File.ReadAllBytes(DataFile("Sound/Line1/Bench11_SN0001.wav")), File.ReadAllBytes((string)wav.Value));

            // As the reject messages screen asks for the archive of a test.
            var request = new GeneralThematicModel("DownloadArchiveFile", line, QuavoriaDbType.ResultDb) { SelectedCommand = WebApiCommand.DownloadArchive, ReturnType = WebApiReturnType.File };
            // The request names its database by connection string and carries the record key 1002
            // and the line's presentation settings as request parameters.
            request.QueryObjectList.ResultDbConnectionString = line.ResultDb.GetConnectionString(SqlServerHost.MsSqlServer);
            request.AddRequestParameter(new KeyValueObject("PkIdent", "1002"));
            request.AddRequestParameter(new KeyValueObject("PresentationPath", line.Archive.PresentationPath));
            request.AddRequestParameter(new KeyValueObject("PresentationReportValue", line.Archive.PresentationReportValue));
            request.AddRequestParameter(new KeyValueObject("Line", line.Name));

            var archive = await CommandDelegation.DownloadArchiveFile(false, request, settings, ws, "1002", "Line1");

            string file = (string)archive.GetValue();
            Assert.StartsWith(settings.DownloadedArchiveLocation, file);
            Assert.EndsWith("Bench12 TypeA SN0002.rdt", file);
            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal("PINFLIST", System.Text.Encoding.ASCII.GetString(bytes, 0, 8));
            Assert.Contains("Presentation/Line1", System.Text.Encoding.UTF8.GetString(bytes));
            // Array equality also compares lengths, so this holds only if the data file is 48
            // bytes: its bytes from offset 24 must be exactly the archive's last 24.
            Assert.Equal(File.ReadAllBytes(DataFile("Archives/Line1/Line1_Results.dat"))[24..], bytes[^24..]);
        }

        [Fact]
        public async Task UploadedLogo_IsStoredAndDownloadedByThePlantModelsKey()
        {
            var ws = await SignedIn(Engineer, "Engineers");
            // The file is named by the plant model's CustomerReportLogo key, the same key used
            // below to download it.
            string logo = Path.Combine(Directory.CreateTempSubdirectory().FullName, ws.FactoryModel.CustomerReportLogo);
            // Only the identity of these bytes after upload and download is checked.
            File.WriteAllBytes(logo, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 });

            var upload = await CommandDelegation.UploadCustomerLogo(ws, logo);
            // The initial request with Custom serialization, no result type and the logo key
            // fetches that file into a new download folder; GetValue returns its local path.
            var download = await CommandDelegation.InitialRequest(ws, SerializationType.Custom, null, ws.FactoryModel.CustomerReportLogo, DownloadFolder().DownloadLocation);

            Assert.True(Assert.IsType<DbInfo>(upload.GetValue()).Success);
            Assert.Equal(File.ReadAllBytes(logo), File.ReadAllBytes((string)download.GetValue()));
        }

        // Hands out a token the server's key did not sign; refreshing does not change it.
        private class InvalidTokenManager : IAuthenticationManager
        {
            public IUser User { get; set; }
            public CookieContainer Cookies { get; } = new CookieContainer();
            public Task<AuthenticationResponse> GetAuthentication(AuthenticateRequest request = null) => Task.FromResult(new AuthenticationResponse { JwtToken = "not a token" });
            public Task<bool> RefreshAuthentication() => Task.FromResult(true);
        }

        [Fact]
        public async Task ExpiredToken_IsRefreshedAndTheUploadSentAgain()
        {
            var ws = Workspace(Engineer, "Engineers");
            // Not signed in; the manager's first token is refused, so the upload succeeds only if
            // the client refreshes and sends again.
            ws.AuthenticationManager = new ExpiredUntilRefreshed { User = ws.User };
            string logo = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Expired.png");
            File.WriteAllBytes(logo, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 4 });

            var upload = await CommandDelegation.UploadCustomerLogo(ws, logo);

            Assert.True(Assert.IsType<DbInfo>(upload.GetValue()).Success);
            // The server keeps the upload under its storage folder in Logos, by file name.
            Assert.Equal(File.ReadAllBytes(logo), File.ReadAllBytes(Path.Combine(server.Storage, "Logos", "Expired.png")));
        }

        // Hands out a token the server refuses until the client refreshes it.
        private class ExpiredUntilRefreshed : IAuthenticationManager
        {
            private readonly JWTAuthenticatedByKey key = new JWTAuthenticatedByKey();
            private bool refreshed;
            public IUser User { get => key.User; set => key.User = value; }
            public CookieContainer Cookies => key.Cookies;
            /// <summary>
            /// Until RefreshAuthentication runs every token is "expired"; afterwards requests get
            /// the inner key's real token.
            /// </summary>
            public async Task<AuthenticationResponse> GetAuthentication(AuthenticateRequest request = null) => refreshed ? await key.GetAuthentication(request) : new AuthenticationResponse { JwtToken = "expired" };
            /// <summary>
            /// The assignment inside FromResult sets the flag and yields true, so one call both
            /// switches tokens and reports success.
            /// </summary>
            public Task<bool> RefreshAuthentication() => Task.FromResult(refreshed = true);
        }

        [Fact]
        public async Task RequestWithoutAValidToken_GetsNoUserAndIsRefused()
        {
            var ws = Workspace(Engineer, "Engineers");
            // Keeps the user of the workspace's default manager, so only the token differs.
            ws.AuthenticationManager = new InvalidTokenManager { User = ws.AuthenticationManager.User };

            var ret = await CommandDelegation.InitialRequest(ws, SerializationType.Xml, typeof(InitialRequestObject));

            // Although refresh reports success the token stays invalid, and the request ends with
            // this message instead of a result.
            Assert.Equal("You are not authorized for refreshing the token.", ret.ExceptionMessage);
        }
    }
}
