// Stand-in for the product's web API server and its authentication/storage service (the Custodian),
// which are not in this repository and cannot be had here. It hosts the Custodian middleware of Quavoria.UP.Custodian
// as the real server would and answers, in the wire format the client reads (XmlTransferObject
// envelope, 'success' header, 'FileName' header, ResponseStatus names), only what the client calls.
// Every reply is computed from the request and the files of its data folder (plant model,
// permission model, WAV file, test archive); requests, settings and logos it is sent are kept in
// files under its storage folder. With no SQL Server here, api/values reports the database failure.
// Settings (appsettings.json, or --Key=value on the command line): Urls (127.0.0.1 only),
// Middleware (JWTAuthenticatedByKeyMiddleware, JWTAuthenticatedByServiceMiddleware or
// WindowsAuthenticationMiddleware), DataFolder, StorageFolder, AuthenticationApplicationData
// (the sign-in service the server itself uses in the service variant) and SigningKey (of the
// tokens the sign-in service issues).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Quavoria.Project;
using Quavoria.Project.Json;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Middleware;
using Quavoria.UP.Custodian.Models;
using Quavoria.UP.Custodian.Services;
using Quavoria.UP.Database.Models;

namespace WebApiServer
{
    public static class Program
    {
        public static void Main(string[] args) => BuildApp(args).Run();

        /// <summary>
        /// Builds the server; its settings and data folder are read from the program's own folder.
        /// </summary>
        public static WebApplication BuildApp(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var config = builder.Configuration;
            string middleware = config["Middleware"];
            builder.Services.Configure<AuthenticationApplicationData>(config.GetSection(nameof(AuthenticationApplicationData)));
            builder.Services.AddSingleton<IUiMessageService, UiMessageService>();
            if (middleware == nameof(JWTAuthenticatedByServiceMiddleware))
            {
                builder.Services.AddSingleton<IAuthenticationManager, JWTAuthenticatedByService>();
                builder.Services.AddSingleton<IValidationService, QuavoriaValidationService>();
            }
            else if (middleware == nameof(WindowsAuthenticationMiddleware))
                builder.Services.AddAuthentication(NegotiateDefaults.AuthenticationScheme).AddNegotiate();

            var app = builder.Build();
            app.Services.GetRequiredService<IUiMessageService>().AttachLogging();
            if (middleware == nameof(JWTAuthenticatedByServiceMiddleware))
                app.UseMiddleware<JWTAuthenticatedByServiceMiddleware>();
            else if (middleware == nameof(WindowsAuthenticationMiddleware))
            {
                app.UseAuthentication();
                app.UseMiddleware<WindowsAuthenticationMiddleware>();
            }
            else
                app.UseMiddleware<JWTAuthenticatedByKeyMiddleware>();

            // The middleware only attaches a user; as the real server, every request but the
            // connection test and the sign-in service is refused without one (the client then
            // refreshes its token and retries).
            app.Use(async (c, next) =>
            {
                if (c.Items["User"] == null && !c.Request.Path.StartsWithSegments("/api/testconnection") && !c.Request.Path.StartsWithSegments("/api/authentication"))
                    await (middleware == nameof(WindowsAuthenticationMiddleware) ? Results.Challenge() : Results.Unauthorized()).ExecuteAsync(c);
                else
                    await next(c);
            });

            string data = Path.Combine(app.Environment.ContentRootPath, config["DataFolder"]);
            string storage = Path.Combine(app.Environment.ContentRootPath, config["StorageFolder"]);
            string logos = Path.Combine(storage, "Logos");

            #region Plant and permission model
            FactoryModel factory = null;
            PermissionModel permissions = null;
            void Reload()
            {
                factory = ObjectSerializer<FactoryModel>.DeserializeFromXml(File.ReadAllText(Path.Combine(data, "FactoryModel.xml")));
                factory.Initialize();
                permissions = ObjectSerializer<PermissionModel>.DeserializeFromXml(File.ReadAllText(Path.Combine(data, "PermissionModel.xml")));
                permissions.Initialize();
            }
            Reload();
            #endregion

            #region Request store (per application, user, storage class and instance)
            static string Segment(string s) => Uri.EscapeDataString(s ?? "").Replace("..", "%2E%2E");
            string Slot(string application, string user, string storageClass, string instance) =>
                Path.Combine(storage, Segment(application), Segment(user), Segment(storageClass), Segment(instance) + ".xml");
            string LoadRequest(string application, string user, string storageClass, string instance)
            {
                string file = Slot(application, user, storageClass, instance);
                return File.Exists(file) ? File.ReadAllText(file) : null;
            }

            app.MapPost("api/storage/store", (SerObject o) =>
            {
                string file = Slot(o.Application, o.User, o.StorageClass, o.Instance);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, o.XDoc ?? "");
                o.IsSuccess = true;
                return o;
            });
            app.MapPost("api/storage/load", (SerObject o) =>
            {
                o.XDoc = LoadRequest(o.Application, o.User, o.StorageClass, o.Instance);
                o.IsSuccess = o.XDoc != null;
                return o;
            });
            #endregion

            #region Web API
            app.MapGet("api/testconnection", c =>
            {
                int.TryParse(c.Request.Query["ComVersion"], out int clientMajor);
                return Reply(c, null, communication: Quavoria.UP.Custodian.ComVersion.Utility.CommunicationValidation(clientMajor));
            });

            app.MapGet("api/initialrequest", async c =>
            {
                var user = (PermissionUser)c.Items["User"];
                string logoKey = c.Request.Query["ReportLogoKey"];
                if (!string.IsNullOrEmpty(logoKey))
                {
                    string logo = Path.Combine(logos, Path.GetFileName(logoKey));
                    await (File.Exists(logo) ? SendBytes(c, File.ReadAllBytes(logo)) : Reply(c, null, ResponseStatus.File_NotFound, logoKey));
                    return;
                }

                var userPermissions = permissions.GetPermissionModelByUser(user.Name, user.DomainGroups);
                var userFactory = factory.GetFactoryModelByLines(userPermissions.GetLinesByPermission());
                if (userFactory.Lines.Count == 0)
                    await Reply(c, null, ResponseStatus.UserSpecificFactoryModel_NoLines, user.Name);
                else
                    await Reply(c, new InitialRequestObject(userPermissions, userFactory));
            });

            // Runs the thematic model the client stored as "WebApiRequest" with the connection
            // strings of the plant model, as the client's local path does with its own.
            app.MapGet("api/values", async c =>
            {
                var q = c.Request.Query;
                var user = (PermissionUser)c.Items["User"];
                Enum.TryParse(q["Command"], out WebApiCommand command);
                if (!permissions.VerifyWebApiRequest(q["Line"], q["Model"], command, user.Name, user.DomainGroups))
                {
                    await Reply(c, null, ResponseStatus.PermissionModel_Denied, $"{q["Model"]} {command} on {q["Line"]}");
                    return;
                }
                string xdoc = LoadRequest(q["Application"], user.Name, typeof(ThematicModel).FullName, "WebApiRequest");
                if (xdoc == null)
                {
                    await Reply(c, null, ResponseStatus.User_NoPersistanceData, user.Name);
                    return;
                }

                var model = ThematicModel.CreateFromXml(xdoc);
                var line = factory.GetLine(q["Line"]);
                if (line != null)
                {
                    model.QueryObjectList.ResultDbConnectionString = line.ResultDb?.GetConnectionString(SqlServerHost.MsSqlServer);
                    model.QueryObjectList.ParamDbConnectionString = line.ParamDb?.GetConnectionString(SqlServerHost.MsSqlServer);
                }
                var dbManager = new MsSqlDbManager();
                dbManager.SetDbCommandsInstance(model.Target);
                if (model.Target == QuavoriaDbType.ResultDb)
                    dbManager.ConnectionString = model.QueryObjectList.ResultDbConnectionString;
                else if (model.Target == QuavoriaDbType.ParamDb)
                    dbManager.ConnectionString = model.QueryObjectList.ParamDbConnectionString;

                object result;
                try
                {
                    result = await model.ExecuteCommand(dbManager);
                }
                catch (Exception e)
                {
                    await Reply(c, null, ResponseStatus.Unknown, e.Message);
                    return;
                }

                if (result == null)
                    await Reply(c, null, dbManager.IsException ? ResponseStatus.Unknown : ResponseStatus.Values_NoData, dbManager.ExceptionMessage);
                else if (q["SerType"] == nameof(SerializationType.Custom))
                {
                    c.Response.Headers["success"] = bool.TrueString;
                    await JsonSerializer.SerializeAsync(c.Response.Body, result, result.GetType(), new JsonSerializerOptions { Converters = { new DataTableJsonConverter(), new DataSetJsonConverter() } });
                }
                else
                    await Reply(c, result);
            });

            // Stop ends the server once the reply is sent; Reload reads the plant and permission
            // model again.
            app.MapGet("api/maintenance/{command}", async (HttpContext c, string command) =>
            {
                if (command == nameof(MaintenanceCommand.Stop))
                    c.Response.OnCompleted(() => { app.Lifetime.StopApplication(); return Task.CompletedTask; });
                else if (command == "Reload")
                    Reload();
                else
                {
                    await Reply(c, null, ResponseStatus.Unknown, $"Unknown maintenance command '{command}'.");
                    return;
                }
                await Reply(c, null);
            });

            // Only the file name of WavUrl is taken, and looked up in the line's sound folder.
            app.MapGet("api/wavdownload", async c =>
            {
                var q = c.Request.Query;
                var user = (PermissionUser)c.Items["User"];
                if (!permissions.VerifyWebApiRequest(q["Line"], "*", WebApiCommand.DownloadWav, user.Name, user.DomainGroups))
                {
                    await Reply(c, null, ResponseStatus.PermissionModel_Denied, $"{WebApiCommand.DownloadWav} on {q["Line"]}");
                    return;
                }
                var line = factory.GetLine(q["Line"]);
                string wav = line == null ? "" : Path.Combine(data, line.Sound.WavPath, Path.GetFileName(q["WavUrl"].ToString().Replace('\\', '/')));
                if (!File.Exists(wav))
                {
                    await Reply(c, null, ResponseStatus.File_NotFound, q["WavUrl"]);
                    return;
                }
                using var ms = new MemoryStream();
                DownLoadFileTools.LoadWav(ms, wav);
                await SendBytes(c, ms.ToArray());
            });

            // The archive records are listed in Index.xml of the line's archive folder, as the
            // result database would list them; the info chunk takes the values of the stored request.
            app.MapGet("api/archivedownload", async c =>
            {
                var q = c.Request.Query;
                var user = (PermissionUser)c.Items["User"];
                string xdoc = LoadRequest(q["Application"], user.Name, typeof(ThematicModel).FullName, "WebApiRequest");
                if (xdoc == null)
                {
                    await Reply(c, null, ResponseStatus.User_NoPersistanceData, user.Name);
                    return;
                }
                var model = ThematicModel.CreateFromXml(xdoc) as GeneralThematicModel ?? new GeneralThematicModel();
                if (!permissions.VerifyWebApiRequest(q["Line"], model.Name, WebApiCommand.DownloadArchive, user.Name, user.DomainGroups))
                {
                    await Reply(c, null, ResponseStatus.PermissionModel_Denied, $"{WebApiCommand.DownloadArchive} on {q["Line"]}");
                    return;
                }
                var line = factory.GetLine(q["Line"]);
                string folder = line == null ? "" : Path.Combine(data, line.Archive.Path);
                string index = Path.Combine(folder, "Index.xml");
                var records = new List<ArchiveFileInfo>();
                if (File.Exists(index))
                    using (var stream = File.OpenRead(index))
                        records = ((List<ArchiveFileInfo>)new XmlSerializer(typeof(List<ArchiveFileInfo>)).Deserialize(stream)).Where(i => i.PkIdent.ToString() == q["PkIdent"]).ToList();
                if (records.Count == 0)
                {
                    await Reply(c, null, ResponseStatus.File_NotFound, $"PkIdent {q["PkIdent"]}");
                    return;
                }

                string Parameter(string key) => model.RequestParameters.FirstOrDefault(i => i.Key == key)?.ObjectValue?.ToString() ?? "";
                var adp = new ArchiveDownloadParameters
                {
                    InfoChunkEntries = new List<InfoChunkEntry> { new("Line", Parameter("Line")), new("PresentationPath", Parameter("PresentationPath")), new("Rapport", Parameter("PresentationReportValue")) },
                    ArchiveFileInfos = records,
                    BasePath = folder
                };
                adp.ConstructFileName();
                // As DownLoadFileTools.LoadArchive writes it, with the paths joined for this machine.
                using var ms = new MemoryStream();
                ArchiveFileTool.WritePinfListChunk(adp.InfoChunkEntries, ms);
                foreach (var record in adp.ArchiveFileInfos)
                    DownLoadFileTools.WriteArchiveContent(ms, new FileInfo(Path.Combine(adp.BasePath, record.RelativeFilePath)), record.Offset);
                c.Response.Headers["FileName"] = adp.FileName;
                await SendBytes(c, ms.ToArray());
            });

            app.MapPost("api/uploadlogo", async c =>
            {
                var file = (await c.Request.ReadFormAsync()).Files.FirstOrDefault();
                if (file == null)
                {
                    await Reply(c, null, ResponseStatus.File_NotFound, "file");
                    return;
                }
                Directory.CreateDirectory(logos);
                using (var fs = File.Create(Path.Combine(logos, Path.GetFileName(file.FileName))))
                    await file.CopyToAsync(fs);
                await Reply(c, new DbInfo { Success = true });
            });
            #endregion

            #region Sign-in service (service variant): issues and checks its own tokens
            var signingKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["SigningKey"]));
            var refreshTokens = new ConcurrentDictionary<string, (RefreshToken Token, PermissionUser User)>();

            AuthenticationResponse SignIn(HttpContext c, string clientIdentifier, PermissionUser user)
            {
                var handler = new JwtSecurityTokenHandler();
                string jwt = handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
                {
                    Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user.Name), new Claim("user", user.Name), new Claim("groups", string.Join(",", user.DomainGroups ?? new List<string>())) }),
                    Expires = DateTime.UtcNow.AddMinutes(15),
                    SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256)
                }));
                var refresh = new RefreshToken
                {
                    ClientIdentifier = clientIdentifier,
                    Token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                    Created = DateTime.UtcNow,
                    Expires = DateTime.UtcNow.AddDays(7),
                    CreatedByIpAddress = c.Connection.RemoteIpAddress?.ToString()
                };
                refreshTokens[refresh.Token] = (refresh, user);
                c.Response.Cookies.Append("refreshToken", refresh.Token, new CookieOptions { HttpOnly = true, Expires = refresh.Expires });
                return new AuthenticationResponse { ClientIdentifier = clientIdentifier, IpAddress = refresh.CreatedByIpAddress, JwtToken = jwt, RefreshToken = refresh.Token };
            }

            PermissionUser Validate(string token)
            {
                try
                {
                    new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters { IssuerSigningKey = signingKey, ValidateIssuer = false, ValidateAudience = false }, out var validated);
                    var claims = ((JwtSecurityToken)validated).Claims;
                    return new PermissionUser(claims.First(i => i.Type == "user").Value, claims.First(i => i.Type == "groups").Value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList());
                }
                catch (Exception)
                {
                    return null;
                }
            }

            app.MapPost("api/authentication/authenticate", (HttpContext c, AuthenticateRequest request) =>
                request.Authentication == config["AuthenticationApplicationData:Authentication"] && !string.IsNullOrEmpty(request.User?.Name)
                    ? Results.Ok(SignIn(c, request.ClientIdentifier, request.User))
                    : Results.Unauthorized());

            app.MapPost("api/authentication/refresh-token", (HttpContext c) =>
            {
                if (!refreshTokens.TryGetValue(c.Request.Cookies["refreshToken"] ?? "", out var old) || !old.Token.IsActive)
                    return Results.Unauthorized();
                var response = SignIn(c, old.Token.ClientIdentifier, old.User);
                old.Token.Revoked = DateTime.UtcNow;
                old.Token.RevokedByIpAddress = response.IpAddress;
                old.Token.ReplacedByToken = response.RefreshToken;
                return Results.Ok(response);
            });

            // Only a caller signed in here (the web API server) may have tokens checked.
            app.MapPost("api/authentication/validate", (HttpContext c, ValidationRequest request) =>
            {
                if (!AuthenticationHeaderValue.TryParse(c.Request.Headers.Authorization, out var caller) || Validate(caller.Parameter) == null)
                    return Results.Unauthorized();
                var user = Validate(request.Token);
                return Results.Ok(new ValidationResponse { User = user, Valid = user != null });
            });
            #endregion

            return app;
        }

        /// <summary>
        /// Writes the XmlTransferObject envelope; the 'success' header is true only for a success.
        /// </summary>
        private static async Task Reply(HttpContext c, object value, ResponseStatus status = ResponseStatus.Success, string message = "", CommunicationValidation communication = CommunicationValidation.Undefined)
        {
            var transferObject = new XmlTransferObject
            {
                Application = c.Request.Query["Application"],
                User = (c.Items["User"] as PermissionUser)?.Name ?? c.Request.Query["User"],
                Communication = communication,
                Status = new KeyValuePair<ResponseStatus, string>(status, message),
                XDoc = value == null ? null : ObjectSerializerFunctions.SerializeToXml(value),
                XDocTypeName = value?.GetType().FullName
            };
            using var ms = new MemoryStream();
            new DataContractSerializer(typeof(XmlTransferObject)).WriteObject(ms, transferObject);
            c.Response.Headers["success"] = (status == ResponseStatus.Success).ToString();
            c.Response.ContentType = "application/xml";
            await c.Response.Body.WriteAsync(ms.ToArray());
        }

        /// <summary>
        /// Writes a file's bytes as a successful reply.
        /// </summary>
        private static async Task SendBytes(HttpContext c, byte[] bytes)
        {
            c.Response.Headers["success"] = bool.TrueString;
            c.Response.ContentType = "application/octet-stream";
            c.Response.ContentLength = bytes.Length;
            await c.Response.Body.WriteAsync(bytes);
        }
    }
}
