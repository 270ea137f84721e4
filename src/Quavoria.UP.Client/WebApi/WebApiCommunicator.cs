 /*
  * Sends the client's HTTP requests to the Web API, authentication and serialization services and
  * turns each answer into a CmdDelReturn that carries either a value or an error. Most public
  * methods follow one path: fetch the current authentication, build a handler and a fresh
  * HttpClient, add query parameters and headers, send, and let CheckStatusCodeAsync map the HTTP
  * status and the custom 'success' header to 0, 1 or 2. On 1 the body is read as a payload; on 2
  * it is read as an XmlTransferObject that describes the failure. CheckQuavoriaStatusCode turns a
  * transfer object's version and status fields into the return value or an error, and canceled
  * requests go through it as a synthesized RequestCanceled object. All handlers share the
  * authentication manager's cookie container, and a 401 answer triggers one token refresh and one
  * retry inside the status check.
  */
 namespace Quavoria.UP.Client.WebApi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using Quavoria.Project;
    using Quavoria.UP.Base.ApiVersion;
    using Quavoria.UP.Base.Database;
    using Quavoria.UP.Base.LangResources;
    using Quavoria.UP.Base.Models;
    using Quavoria.UP.Base.Utility;
    using Quavoria.UP.Base.WebApi;
    using Quavoria.UP.Custodian.Models;

    /// <summary>
    /// The WebApiCommunicator class handles the client side of the communication via HTTP requests with the Quavoria Web API. It sends and returns responses with serialized .NET objects.
    /// </summary>
    public static class WebApiCommunicator
    {
        /// <summary>
        /// Core method for all client-side action requests. It initiates the communication, serializes the .NET object to service and sends both to the service as Xml strings.
        /// </summary>
        /// <param name="commonAppWorkspace">The Common Application Workspace.</param>
        /// <param name="line">The line of interest.</param>
        /// <param name="thematicModel">The thematic model designation of interest.</param>
        /// <param name="apiCommand">The WebApiCommand.</param>
        /// <param name="serializationType">The type of serialization.</param>
        /// <param name="returnType">The .NET type of the wished return object.</param>
        /// <param name="netFramework">Indicates if the Quavoria Web API targets the .NET Framework.</param> 
        /// <returns>The CmdDelReturn object.</returns>
        public static async Task<CmdDelReturn> SendActionRequest(CommonAppWorkspace commonAppWorkspace, string line, string thematicModel, WebApiCommand apiCommand, SerializationType serializationType, Type returnType, bool netFramework = true)
        {
            // This is the object returned on every exit path, including the early return after a
            // failed status check; it has no value or error until a later step sets one.
            var cmdDelReturn = new CmdDelReturn();
            // Every action uses the 'api/values' path under the Web API connection; the Command
            // query parameter, not the path, chooses which action runs.
            string webServiceUrl = ConcatWSeparator.Concat(commonAppWorkspace.WebApiServiceConnection, "/", "api/values");

            try
            {
                // The token is fetched before the client is built because
                // SetRequestHeadersAndSecurityProtocol copies its JwtToken into the default
                // headers. If a 401 retry obtains a newer token, that token replaces the headers
                // only on this one client.
                var authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                // A new handler is created for each request, carrying the shared cookie container
                // and the user's credentials; it is disposed together with the HttpClient that
                // wraps it.
                HttpClientHandler handler = CreateClientHandler(commonAppWorkspace);

                using (var client = new HttpClient(handler))
                {
                    // Application and user identify the caller, while Command and SerType tell the
                    // service what to do and how to encode the answer; enum values are sent by
                    // their names.
                    var builder = new UriBuilder(webServiceUrl) { Query = $"Application={commonAppWorkspace.ApplicationName}&User={commonAppWorkspace.User.GetUserName()}&Line={line}&Model={thematicModel}&Command={apiCommand.ToString()}&SerType={serializationType.ToString()}" };
                    // isGet is true here, so the client also sends an Accept header of
                    // 'application/octet-stream'.
                    SetRequestHeadersAndSecurityProtocol(client, commonAppWorkspace, authentication, true, netFramework);

                    // ResponseHeadersRead returns as soon as the headers arrive, so the status and
                    // the 'success' header can be checked before the body is streamed. The token
                    // comes from the workspace's cancellation service, so a user cancel or an
                    // HttpClient timeout ends up in the TaskCanceledException handler.
                    var response = await client.GetAsync(builder.Uri, HttpCompletionOption.ResponseHeadersRead, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token).ConfigureAwait(false);
                    // CheckStatusCodeAsync returns 0 for any non-OK status (also of a 401 retry)
                    // and for a missing 'success' header, so every such case leaves here with the
                    // error already set on cmdDelReturn.
                    int returnCode = await CheckStatusCodeAsync(cmdDelReturn, commonAppWorkspace, builder, authentication, client, response);
                    if (returnCode == 0)
                        return cmdDelReturn;

                    // every serialization type but Custom is answered with an XmlTransferObject
                    if (serializationType != SerializationType.Custom)
                    {
                        // When the 'success' header is false (code 2), the body is still an
                        // XmlTransferObject, so both codes share this branch and the status inside
                        // the object decides the error.
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                            // The outer transfer object carries version, status and user; the
                            // actual payload is the XML document in XDoc.
                            var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);

                            // This runs before the payload is deserialized, so version and status
                            // errors are recorded first. On Success it puts the transfer object
                            // into Value, and the next statement replaces it with the deserialized
                            // payload. Deserialization runs for every status, so Value is
                            // overwritten even after an error was set.
                            CheckQuavoriaStatusCode(cmdDelReturn, transferObject);

                            // return deserialized object from Xml string
                            cmdDelReturn.Value = ObjectSerializerFunctions.Deserialize(returnType, transferObject.XDoc);
                        }
                    }
                    else if (serializationType == SerializationType.Custom)
                    {
                        // With Custom serialization the body format depends on the return code:
                        // raw formatter output on 1, and an XmlTransferObject describing the
                        // failure on 2.
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            if (returnCode == 1)
                            {
                                // Only DataTable and DataSet have custom readers. For any other
                                // type name no case matches, so Value stays unset and no error is
                                // recorded.
                                switch (returnType.Name)
                                {
                                    case string name when name == "DataTable":
                                        cmdDelReturn.Value = DataTableCustomFormatter.DataTableFromStream(stream);
                                        break;

                                    case string name when name == "DataSet":
                                        cmdDelReturn.Value = DataTableCustomFormatter.DataSetFromStream(stream);
                                        break;
                                }
                            }
                            else if (returnCode == 2)
                            {
                                var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                                // Code 2 means the service signaled failure in its 'success'
                                // header, so no payload is read and the status alone produces the
                                // error message.
                                var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);

                                CheckQuavoriaStatusCode(cmdDelReturn, transferObject);
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // A cancel is not shown as an exception. Instead, a transfer object with status
                // RequestCanceled and an empty message is built, so CheckQuavoriaStatusCode
                // records it as an Info-level error, just as it would a cancel reported by the
                // service.
                CheckQuavoriaStatusCode(cmdDelReturn, new XmlTransferObject { Status = new KeyValuePair<ResponseStatus, string>(ResponseStatus.RequestCanceled, string.Empty) });
            }
            catch (Exception e)
            {
                // Here the failure is shown directly through UiMessage.Display rather than
                // SetError, so the returned cmdDelReturn keeps the state it had when the exception
                // was thrown. The text is the certificate hint (if any), then the exception
                // message, then the inner exception message after a space when that message is not
                // empty.
                UiMessage.Display($"{CheckHttpCommunicationExceptionForAdditionalErrorMessages(e)}Client-side action request to Web API failed: {e.Message}{(e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? " " + e.InnerException.Message : string.Empty)}", UiMessage.eType.Error);
            }

            return cmdDelReturn;
        }

        /// <summary>
        /// The SendInitialRequest method sends the initial request. This is used to retrieve initial informations (downloading the logo as img of the client).
        /// </summary>
        /// <param name="commonAppWorkspace">The common application workspace.</param>
        /// <param name="serializationType">The type of serialization to use. This should be set to xml in most cases.</param>
        /// <param name="returnType">The type of the returned object.</param>
        /// <param name="netFramework">The netFramework flag.</param>
        /// <returns>The CmdDelReturn object.</returns>
        public static async Task<CmdDelReturn> SendInitialRequest(CommonAppWorkspace commonAppWorkspace, SerializationType serializationType, Type returnType, string customerReportLogoKey = "", string downloadLocation = "", bool netFramework = true)
        {
            var cmdDelReturn = new CmdDelReturn();
            // The initial request uses its own 'api/initialrequest' endpoint rather than
            // 'api/values'.
            string webServiceUrl = ConcatWSeparator.Concat(commonAppWorkspace.WebApiServiceConnection, "/", "api/initialrequest");

            try
            {
                var authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                HttpClientHandler handler = CreateClientHandler(commonAppWorkspace);

                using (var client = new HttpClient(handler))
                {
                    // ReportLogoKey names the logo the service returns; with the default empty key
                    // the parameter is sent with an empty value.
                    var builder = new UriBuilder(webServiceUrl) { Query = $"Application={commonAppWorkspace.ApplicationName}&User={commonAppWorkspace.User.GetUserName()}&ReportLogoKey={customerReportLogoKey}" };
                    SetRequestHeadersAndSecurityProtocol(client, commonAppWorkspace, authentication, true, netFramework);

                    var response = await client.GetAsync(builder.Uri, HttpCompletionOption.ResponseHeadersRead, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token).ConfigureAwait(false);
                    int returnCode = await CheckStatusCodeAsync(cmdDelReturn, commonAppWorkspace, builder, authentication, client, response);
                    if (returnCode == 0)
                        return cmdDelReturn;

                    // check serialization type
                    if (serializationType == SerializationType.Xml)
                    {
                        // get response as Xml serialized string
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            // With Xml serialization the body is always an XmlTransferObject,
                            // whether the return code is 1 or 2, and the status inside it decides
                            // success or error.
                            var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                            var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);

                            CheckQuavoriaStatusCode(cmdDelReturn, transferObject);

                            // return deserialized object from Xml string
                            cmdDelReturn.Value = ObjectSerializerFunctions.Deserialize(returnType, transferObject.XDoc);
                        }
                    }
                    else if (serializationType == SerializationType.Custom)
                    {
                        // With Custom serialization, code 1 means the body is the raw logo bytes,
                        // which are written to disk instead of being deserialized.
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            if (returnCode == 1)
                            {
                                // The local file name is the logo key itself, joined to
                                // downloadLocation by ConcatWSeparator with a backslash separator.
                                var fullLogoPath = ConcatWSeparator.Concat(downloadLocation, "\\", customerReportLogoKey);

                                // File.Create overwrites any existing file of the same name, so
                                // repeating the request replaces the earlier download.
                                using (FileStream fileStream = File.Create(fullLogoPath))
                                    stream.CopyTo(fileStream);

                                // On this path Value is the local file path, not a deserialized
                                // object.
                                cmdDelReturn.Value = fullLogoPath;
                            }
                            else if (returnCode == 2)
                            {
                                var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                                var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);

                                CheckQuavoriaStatusCode(cmdDelReturn, transferObject);
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                CheckQuavoriaStatusCode(cmdDelReturn, new XmlTransferObject { Status = new KeyValuePair<ResponseStatus, string>(ResponseStatus.RequestCanceled, string.Empty) });
            }
            catch (Exception e)
            {
                // The error is stored on cmdDelReturn with SetError and nothing is displayed here,
                // unlike the catch in SendActionRequest.
                var errorMessage = $"{CheckHttpCommunicationExceptionForAdditionalErrorMessages(e)}Client-side initial request to Web API failed: {e.Message}{(e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? " " + e.InnerException.Message : string.Empty)}";
                cmdDelReturn.SetError(errorMessage, UiMessage.eType.Error);
            }

            return cmdDelReturn;
        }

        /// <summary>
        /// Core method for sending a web service connection test. Uses Xml as "payload" to the service because the Compression Functions IO Socket Library causes problems.
        /// </summary>
        /// <param name="commonAppWorkspace">The Common Application Workspace.</param>
        /// <param name="webServiceType">The web service type.</param>
        /// <param name="serializationType">The type of serialization.</param>
        /// <param name="netFramework">Indicates if the Quavoria Web API targets the .NET Framework.</param>
        /// <returns>The CmdDelReturn object.</returns>
        public static async Task<CmdDelReturn> SendConnectionTest(CommonAppWorkspace commonAppWorkspace, WebServiceType webServiceType, SerializationType serializationType = SerializationType.Xml, bool netFramework = true)
        {
            var cmdDelReturn = new CmdDelReturn();

            // The Web API connection is the default. Only the authentication and serialization
            // service types switch to their own connection strings, so any other WebServiceType
            // tests the Web API.
            string webServiceConnection = commonAppWorkspace.WebApiServiceConnection;
            if (webServiceType == WebServiceType.AuthenticationService)
                webServiceConnection = commonAppWorkspace.AuthenticationServiceConnection;
            else if (webServiceType == WebServiceType.SerializationService)
                webServiceConnection = commonAppWorkspace.SerializationServiceConnection;

            // Every service type uses the same 'api/testconnection' path under its own connection.
            string webServiceUrl = ConcatWSeparator.Concat(webServiceConnection, "/", "api/testconnection");

            try
            {
                var authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                HttpClientHandler handler = CreateClientHandler(commonAppWorkspace);

                using (var client = new HttpClient(handler))
                {
                    // The client's major and minor version are sent with the request, and
                    // CheckQuavoriaStatusCode later turns the answer's Communication field into a
                    // ClientOutdated or ServiceOutdated error.
                    var builder = new UriBuilder(webServiceUrl) { Query = $"Application={commonAppWorkspace.ApplicationName}&User={commonAppWorkspace.User.GetUserName()}&Major={Versions.This.Major.ToString()}&Minor={Versions.This.Minor.ToString()}&ComVersion={Versions.This.Major.ToString()}" };
                    SetRequestHeadersAndSecurityProtocol(client, commonAppWorkspace, authentication, true, netFramework);

                    var response = await client.GetAsync(builder.Uri, HttpCompletionOption.ResponseHeadersRead, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token).ConfigureAwait(false);
                    // The code is only compared with 0 here; codes 1 and 2 are treated alike
                    // because the body is parsed the same way for both.
                    if (await CheckStatusCodeAsync(cmdDelReturn, commonAppWorkspace, builder, authentication, client, response) == 0)
                        return cmdDelReturn;

                    // check serialization type
                    if (serializationType == SerializationType.Xml)
                    {
                        // get response as Xml serialized string
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            // Only Xml serialization reads the body; with any other type, a passed
                            // status check leaves cmdDelReturn without a value or an error.
                            var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                            var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);

                            // The service's Major and Minor are recorded as its version right
                            // after this check, whatever the status, so the stored version is
                            // updated even when an error was set.
                            CheckQuavoriaStatusCode(cmdDelReturn, transferObject);

                            // store version of web service
                            Versions.AddWebServiceVersion(webServiceType, new Version(transferObject.Major, transferObject.Minor));
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                CheckQuavoriaStatusCode(cmdDelReturn, new XmlTransferObject { Status = new KeyValuePair<ResponseStatus, string>(ResponseStatus.RequestCanceled, string.Empty) });
            }
            catch (Exception e)
            {
                // The message names the tested service type, so the text shows which of the three
                // connections failed.
                var errorMessage = $"{CheckHttpCommunicationExceptionForAdditionalErrorMessages(e)}Client-side connection test request to {webServiceType.ToString()} failed: {e.Message}{(e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? " " + e.InnerException.Message : string.Empty)}";
                cmdDelReturn.SetError(errorMessage, UiMessage.eType.Error);
            }

            return cmdDelReturn;
        }

        /// <summary>
        /// Core method for sending a maintenance command to a web service.
        /// </summary>
        /// <param name="commonAppWorkspace">The Common Application Workspace.</param>
        /// <param name="maintenanceCommand">The maintenance command.</param>
        /// <param name="webServiceType">Type of the web service.</param>
        /// <param name="serializationType">The type of serialization.</param>
        /// <param name="netFramework">Indicates if the Quavoria Web API targets the .NET Framework.</param>
        /// <returns>The CmdDelReturn object.</returns>
        public static async Task<CmdDelReturn> SendMaintenanceCommand(CommonAppWorkspace commonAppWorkspace, MaintenanceCommand maintenanceCommand, WebServiceType webServiceType, SerializationType serializationType, bool netFramework = true)
        {
            var cmdDelReturn = new CmdDelReturn();

            // The service is selected the same way as in SendConnectionTest.
            string webServiceConnection = commonAppWorkspace.WebApiServiceConnection;
            if (webServiceType == WebServiceType.AuthenticationService)
                webServiceConnection = commonAppWorkspace.AuthenticationServiceConnection;
            else if (webServiceType == WebServiceType.SerializationService)
                webServiceConnection = commonAppWorkspace.SerializationServiceConnection;

            // The command's enum name becomes the last path segment after 'api/maintenance', so
            // the path, not a query parameter, chooses the command.
            string webServiceUrl = ConcatWSeparator.Concat(webServiceConnection, "/", "api/maintenance/");
            webServiceUrl = ConcatWSeparator.Concat(webServiceUrl, "/", maintenanceCommand.ToString());

            try
            {
                var authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                HttpClientHandler handler = CreateClientHandler(commonAppWorkspace);

                using (var client = new HttpClient(handler))
                {
                    // Only application and user are sent; the command travels in the path.
                    var builder = new UriBuilder(webServiceUrl) { Query = $"Application={commonAppWorkspace.ApplicationName}&User={commonAppWorkspace.User.GetUserName()}" };
                    SetRequestHeadersAndSecurityProtocol(client, commonAppWorkspace, authentication, true, netFramework);

                    var response = await client.GetAsync(builder.Uri, HttpCompletionOption.ResponseHeadersRead, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token).ConfigureAwait(false);
                    if (await CheckStatusCodeAsync(cmdDelReturn, commonAppWorkspace, builder, authentication, client, response) == 0)
                        return cmdDelReturn;

                    // check serialization type
                    if (serializationType == SerializationType.Xml)
                    {
                        // get response as Xml serialized string
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            // Only the transfer object's status is used and no payload is
                            // deserialized, so on Success Value holds the transfer object itself.
                            var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                            var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);

                            CheckQuavoriaStatusCode(cmdDelReturn, transferObject);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                CheckQuavoriaStatusCode(cmdDelReturn, new XmlTransferObject { Status = new KeyValuePair<ResponseStatus, string>(ResponseStatus.RequestCanceled, string.Empty) });
            }
            catch (Exception e)
            {
                var errorMessage = $"{CheckHttpCommunicationExceptionForAdditionalErrorMessages(e)}Client-side connection maintenance request to {webServiceType.ToString()} failed: {e.Message}{(e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? " " + e.InnerException.Message : string.Empty)}";
                cmdDelReturn.SetError(errorMessage, UiMessage.eType.Error);
            }

            return cmdDelReturn;
        }

        /// <summary>
        /// Sends wav download request.
        /// </summary>
        /// <param name="downloadSettings">The download settings.</param>
        /// <param name="commonAppWorkspace">The Common Application Workspace.</param>
        /// <param name="line">The line.</param>
        /// <param name="apiCommand">The API command.</param>
        /// <param name="wavUrl">The unique wav identifier (containing sub URL + file name).</param>
        /// <param name="netFramework">Indicates if the Quavoria Web API targets the .NET Framework.</param>
        /// <returns>The CmdDelReturn object containing the path of the downloaded file.</returns>
        public static async Task<CmdDelReturn> SendWavDownloadRequest(FileDownloadSettings downloadSettings, CommonAppWorkspace commonAppWorkspace, string line, WebApiCommand apiCommand, string wavUrl, bool netFramework = true, IProgress<float> progress = null)
        {
            var cmdDelReturn = new CmdDelReturn();
            string webServiceUrl = ConcatWSeparator.Concat(commonAppWorkspace.WebApiServiceConnection, "/", "api/wavdownload");

            try
            {
                var authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                HttpClientHandler handler = CreateClientHandler(commonAppWorkspace);

                // Only the last segment of wavUrl becomes the local file name; the full wavUrl,
                // including any sub path, is still sent to the service.
                var fileName = Path.GetFileName(wavUrl);

                using (var client = new HttpClient(handler))
                {
                    var builder = new UriBuilder(webServiceUrl) { Query = $"Application={commonAppWorkspace.ApplicationName}&User={commonAppWorkspace.User.GetUserName()}&Line={line}&Command={apiCommand.ToString()}&WavUrl={wavUrl}" };

                    SetRequestHeadersAndSecurityProtocol(client, commonAppWorkspace, authentication, true, netFramework);
                    var response = await client.GetAsync(builder.Uri, HttpCompletionOption.ResponseHeadersRead, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token).ConfigureAwait(false);

                    // The length is read from the headers before the body is streamed. It is null
                    // when the service sends no Content-Length, which turns progress reporting off
                    // below.
                    var contentLength = response.Content.Headers.ContentLength;
                    int returnCode = await CheckStatusCodeAsync(cmdDelReturn, commonAppWorkspace, builder, authentication, client, response);
                    if (returnCode == 0)
                        return cmdDelReturn;

                    // The body is opened for both codes because code 2 carries an
                    // XmlTransferObject instead of the file.
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        if (returnCode == 1)
                        {
                            // The target is the configured wav folder joined with the file name,
                            // and File.Create replaces any file with that name.
                            var filePath = ConcatWSeparator.Concat(downloadSettings.DownloadedWavLocation, "\\", fileName);
                            using (FileStream fileStream = File.Create(filePath))
                            {
                                // Without a progress sink or a known length no fraction can be
                                // computed, so a plain copy in 81920-byte chunks is used; passing
                                // the cancellation token lets a cancel stop the copy as well.
                                if (progress == null || !contentLength.HasValue)
                                {
                                    // No progress, just copy
                                    await stream.CopyToAsync(fileStream, 81920, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token);
                                }
                                else
                                {
                                    // Use progress to copy
                                    var progressWrapper = new Progress<long>(totalBytes => progress.Report((float)totalBytes / contentLength.Value));

                                    // The wrapper turns each byte count reported by this
                                    // CopyToAsync overload into a fraction of contentLength; for
                                    // example, 40960 of 163840 bytes reports 0.25.
                                    await stream.CopyToAsync(fileStream, 81920, progressWrapper, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token);
                                    // Once the copy has finished, 1 is reported explicitly,
                                    // whatever value the wrapper reported last.
                                    progress.Report(1f);
                                }
                            }

                            // Value is the local file path, and the success message is shown to
                            // the user from here.
                            cmdDelReturn.Value = filePath;
                            UiMessage.Display("Wav '" + fileName + "' successfully downloaded to " + downloadSettings.DownloadedWavLocation, UiMessage.eType.Info);
                        }
                        else if (returnCode == 2)
                        {
                            var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                            var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);
                            // For code 2 no file is written, and the transfer object's status
                            // supplies the error.
                            CheckQuavoriaStatusCode(cmdDelReturn, transferObject);
                        }
                    }          
                }
            }
            catch (TaskCanceledException)
            {
                CheckQuavoriaStatusCode(cmdDelReturn, new XmlTransferObject { Status = new KeyValuePair<ResponseStatus, string>(ResponseStatus.RequestCanceled, string.Empty) });
            }
            catch (Exception e)
            {
                var errorMessage = $"{CheckHttpCommunicationExceptionForAdditionalErrorMessages(e)}Client-side wav download request to Web API failed: {e.Message}{(e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? " " + e.InnerException.Message : string.Empty)}";
                cmdDelReturn.SetError(errorMessage, UiMessage.eType.Error);
            }

            return cmdDelReturn;
        }

        /// <summary>
        /// Sends archive download request.
        /// </summary>
        /// <param name="downloadSettings">The download settings.</param>
        /// <param name="commonAppWorkspace">The Common Application Workspace.</param>
        /// <param name="apiCommand">The API command.</param>
        /// <param name="pkIdent">The primary key identifier.</param>
        /// <param name="line">The line.</param>
        /// <param name="netFramework">Indicates if the Quavoria Web API targets the .NET Framework.</param>
        /// <returns>The CmdDelReturn object containing the path of the downloaded file.</returns>
        public static async Task<CmdDelReturn> SendArchiveDownloadRequest(FileDownloadSettings downloadSettings, CommonAppWorkspace commonAppWorkspace, WebApiCommand apiCommand, string pkIdent, string line, bool netFramework = true, IProgress<float> progress = null)
        {
            var cmdDelReturn = new CmdDelReturn();
            string webServiceUrl = ConcatWSeparator.Concat(commonAppWorkspace.WebApiServiceConnection, "/", "api/archivedownload");

            try
            {
                var authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                HttpClientHandler handler = CreateClientHandler(commonAppWorkspace);

                using (var client = new HttpClient(handler))
                {
                    // PkIdent selects the archive on the service side.
                    var builder = new UriBuilder(webServiceUrl) { Query = $"Application={commonAppWorkspace.ApplicationName}&User={commonAppWorkspace.User.GetUserName()}&Line={line}&Command={apiCommand.ToString()}&PkIdent={pkIdent}" };

                    SetRequestHeadersAndSecurityProtocol(client, commonAppWorkspace, authentication, true, netFramework);
                    var response = await client.GetAsync(builder.Uri, HttpCompletionOption.ResponseHeadersRead, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token).ConfigureAwait(false);

                    // As in the wav download, a missing Content-Length turns progress reporting
                    // off.
                    var contentLength = response.Content.Headers.ContentLength;
                    IEnumerable<string> headerValues = new List<string>();
                    int returnCode = await CheckStatusCodeAsync(cmdDelReturn, commonAppWorkspace, builder, authentication, client, response);
                    if (returnCode == 0)
                        return cmdDelReturn;

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        if (returnCode == 1)
                        {
                            // The archive name is read from the custom 'FileName' response header.
                            bool resultFileName = response.Headers.TryGetValues("FileName", out headerValues);
                            // This fallback name is used when the header is absent or has no
                            // value.
                            string fileName = "temp.rdt";

                            // Count() > 0 guards against a header that is present with no values,
                            // which would make First() throw.
                            if (resultFileName && headerValues.Count() > 0)
                            {
                                fileName = headerValues.First();
                                // The name supplied by the server goes through
                                // Util.ReplaceSpecialCharacters before it becomes part of a local
                                // path.
                                fileName = Util.ReplaceSpecialCharacters(fileName);
                            }
                            else
                            {
                                // A missing header records an error but does not stop the
                                // download: the body is still written under the fallback name, and
                                // Value is still set to that path below.
                                string errorMessage = "Response Headers do not contain a section 'FileName'.";
                                cmdDelReturn.SetError(errorMessage, UiMessage.eType.Error);
                            }

                            // The file goes into the configured archive folder, and File.Create
                            // replaces any existing file with the same name.
                            var filePath = ConcatWSeparator.Concat(downloadSettings.DownloadedArchiveLocation, "\\", fileName);

                            using (FileStream fileStream = File.Create(filePath))
                            {
                                // A plain copy is used when no progress sink or length is
                                // available, exactly as in SendWavDownloadRequest.
                                if (progress == null || !contentLength.HasValue)
                                {
                                    // No progress, just copy
                                    await stream.CopyToAsync(fileStream, 81920, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token);
                                }
                                else
                                {
                                    // Use progress to copy
                                    var progressWrapper = new Progress<long>(totalBytes => progress.Report((float)totalBytes / contentLength.Value));

                                    // Progress is reported as copied bytes divided by
                                    // contentLength, followed by a final 1 once the copy has
                                    // finished.
                                    await stream.CopyToAsync(fileStream, 81920, progressWrapper, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token);
                                    progress.Report(1f);
                                }
                            }

                            // Value is the local path of the written archive, even when the
                            // missing-header error above was recorded.
                            cmdDelReturn.Value = filePath;
                            UiMessage.Display("Archive '" + fileName + "' successfully downloaded to " + downloadSettings.DownloadedArchiveLocation, UiMessage.eType.Info);
                        }
                        else if (returnCode == 2)
                        {
                            var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                            var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);
                            // For code 2 no archive is written, and the status in the transfer
                            // object produces the error.
                            CheckQuavoriaStatusCode(cmdDelReturn, transferObject);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                CheckQuavoriaStatusCode(cmdDelReturn, new XmlTransferObject { Status = new KeyValuePair<ResponseStatus, string>(ResponseStatus.RequestCanceled, string.Empty) });
            }
            catch (Exception e)
            {
                var errorMessage = $"{CheckHttpCommunicationExceptionForAdditionalErrorMessages(e)}Client-side archive download request to Web API failed: {e.Message}{(e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? " " + e.InnerException.Message : string.Empty)}";
                cmdDelReturn.SetError(errorMessage, UiMessage.eType.Error);
            }

            return cmdDelReturn;
        }

        /// <summary>
        /// Sends a logo upload request to the Web API.
        /// </summary>
        /// <param name="commonAppWorkspace">The Common Application Workspace.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="filePath">The complete Logo path.</param>
        /// <param name="netFramework">Indicates if the Quavoria Web API targets the .NET Framework.</param>
        /// <returns>The CmdDelReturn object.</returns>
        public static async Task<CmdDelReturn> SendCustomerLogoUploadRequest(CommonAppWorkspace commonAppWorkspace, Type returnType, string filePath, bool netFramework = true)
        {
            var cmdDelReturn = new CmdDelReturn();
            string webServiceUrl = ConcatWSeparator.Concat(commonAppWorkspace.WebApiServiceConnection, "/", "api/uploadlogo");

            try
            {
                var authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                HttpClientHandler handler = CreateClientHandler(commonAppWorkspace);

                // The local file name goes into the Content-Disposition header, so it reaches the
                // service together with the bytes.
                var fileName = Path.GetFileName(filePath);

                // FileMode.Open throws when the file does not exist; that exception reaches the
                // general catch and becomes the error message.
                using (FileStream image = new FileStream(filePath, FileMode.Open))
                {
                    // restrict upload to 2MB
                    if (image.Length > 2097152)
                    {
                        // The test is strictly greater-than, so a file of exactly 2097152 bytes is
                        // still uploaded; the check runs before any request is sent.
                        cmdDelReturn.SetError(LangResource.WebApiCommunicator_FileTooBig, UiMessage.eType.Error);
                        return cmdDelReturn;
                    }

                    // Construct the StreamContent object.
                    var streamContent = new StreamContent(image);

                    // Set content header values according to content.
                    streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "file",
                        FileName = fileName,
                    };

                    // Set the media type header value. This is a must because otherwise the streamContent.ReadAsAsync<byte[]>() method would not work.
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    using (var client = new HttpClient(handler))
                    {
                        // The builder only supplies the URL for the not-found message in
                        // CheckStatusCodeAsync; the POST uses the plain URL string, and no query
                        // parameters are added.
                        var builder = new UriBuilder(webServiceUrl);

                        // isGet is false, so no Accept header is added; the bearer, JwtToken and
                        // Groups headers are set as for the GET requests.
                        SetRequestHeadersAndSecurityProtocol(client, commonAppWorkspace, authentication, false, netFramework);

                        // Construct the multipart content object.
                        using (var formData = new MultipartFormDataContent())
                        {
                            // Add the StreamContent object.
                            formData.Add(streamContent);

                            // Unlike the GET requests, this call passes no cancellation token and
                            // uses the default completion option, so the whole response is
                            // buffered before the call returns.
                            var response = await client.PostAsync(webServiceUrl, formData);                           
                            int returnCode = await CheckStatusCodeAsync(cmdDelReturn, commonAppWorkspace, builder, authentication, client, response);

                            // The body is parsed as an XmlTransferObject before the return code is
                            // examined, and the status inside it decides the error; for code 0 the
                            // status check has already recorded one.
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                var contentDeserializer = new DataContractSerializer(typeof(XmlTransferObject));
                                var transferObject = (XmlTransferObject)contentDeserializer.ReadObject(stream);

                                // On Success, Value first holds the transfer object and is then
                                // replaced by the payload deserialized as returnType.
                                CheckQuavoriaStatusCode(cmdDelReturn, transferObject);

                                // return deserialized object from Xml string
                                cmdDelReturn.Value = ObjectSerializerFunctions.Deserialize(returnType, transferObject.XDoc);
                            }

                            if (returnCode == 0)
                                return cmdDelReturn;
                        }
                    }
                }          
            }
            catch (TaskCanceledException)
            {
                CheckQuavoriaStatusCode(cmdDelReturn, new XmlTransferObject { Status = new KeyValuePair<ResponseStatus, string>(ResponseStatus.RequestCanceled, string.Empty) });
            }
            catch (Exception e)
            {
                var errorMessage = $"{CheckHttpCommunicationExceptionForAdditionalErrorMessages(e)}Client-side logo upload request to Web API failed: {e.Message}{(e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? " " + e.InnerException.Message : string.Empty)}";
                cmdDelReturn.SetError(errorMessage, UiMessage.eType.Error);
            }

            return cmdDelReturn;
        }

        /// <summary>
        /// Checks the status code for response status not OK.
        /// </summary>
        /// <param name="cmdDelReturn">The return object.</param>
        /// <param name="commonAppWorkspace">The Common Application Workspace.</param>
        /// <param name="builder">The uri builder (containig uri assembly).</param>
        /// <param name="authentication">The authentication.</param>
        /// <param name="client">The HttpClient.</param>
        /// <param name="response">The HttpClient's response.</param>
        /// <returns>Integer flag for validity.</returns>
        private static async Task<int> CheckStatusCodeAsync(CmdDelReturn cmdDelReturn, CommonAppWorkspace commonAppWorkspace, UriBuilder builder, AuthenticationResponse authentication, HttpClient client, HttpResponseMessage response)
        {
            // check response status with solution from http://stackoverflow.com/questions/27317588/http-post-with-web-api-client-refreshing-token
            int isValid = 0;
            // The method returns 0 when the request failed (with the error set), 1 when the
            // 'success' header is true and 2 when it is false. A 401 is handled first because the
            // answer to a request with a refreshed token can lead to any of these.
            if (response.StatusCode.Equals(System.Net.HttpStatusCode.Unauthorized))
            {
                // try to refresh token
                if (!await commonAppWorkspace.AuthenticationManager.RefreshAuthentication())
                    cmdDelReturn.SetError("You are not authorized for refreshing the token.", UiMessage.eType.Error);

                // retry
                authentication = await commonAppWorkspace.AuthenticationManager.GetAuthentication();

                // Replacing the headers on the shared client makes the retry carry the refreshed
                // token.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", authentication.JwtToken);
                // The old value is removed before the new one is added, because Add on this header
                // collection appends another value instead of replacing the one set by
                // SetRequestHeadersAndSecurityProtocol.
                client.DefaultRequestHeaders.Remove("JwtToken");
                client.DefaultRequestHeaders.Add("JwtToken", authentication.JwtToken);
                // The retry resends the original method and content, and its result is copied
                // into the caller's response so the checks below and the caller read it.
                var retryRequest = new HttpRequestMessage(response.RequestMessage.Method, response.RequestMessage.RequestUri) { Content = response.RequestMessage.Content };
                // The retry uses the same completion option and cancellation source as the first
                // request, so the caller can still stream the retried body.
                var retried = await client.SendAsync(retryRequest, HttpCompletionOption.ResponseHeadersRead, commonAppWorkspace.DbManager.CancellationService.RequestCTS().Token).ConfigureAwait(false);
                // The caller's response object is updated in place because every caller keeps
                // using the variable it passed in. The headers are cleared so that none from the
                // 401 answer remain, and the content headers come along with the replaced Content.
                response.StatusCode = retried.StatusCode;
                response.ReasonPhrase = retried.ReasonPhrase;
                response.Content = retried.Content;
                response.Headers.Clear();
                foreach (var header in retried.Headers)
                    response.Headers.TryAddWithoutValidation(header.Key, header.Value);

                // Only one retry is made, and a second 401 ends with this error and code 0. A
                // failed refresh also records an error but still leads to the retry, so the same
                // message can be set twice.
                if (response.StatusCode.Equals(System.Net.HttpStatusCode.Unauthorized))
                {
                    cmdDelReturn.SetError("You are not authorized for refreshing the token.", UiMessage.eType.Error);
                    return isValid;
                }
            }

            // This check runs after any retry, so it sees the retried status; the message quotes
            // the full request URI, including its query.
            if (response.StatusCode.Equals(System.Net.HttpStatusCode.NotFound))
            {
                cmdDelReturn.SetError($"The specified web service could not be found at the following URL: {builder.Uri?.ToString()}", UiMessage.eType.Error);
                return isValid;
            }
            else if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                // Any other non-OK status is recorded by its enum name; for example, a 500 answer
                // gives 'InternalServerError'.
                cmdDelReturn.SetError(response.StatusCode.ToString(), UiMessage.eType.Error);
                return isValid;
            }

            // check if received a Uri with a success headers value that is either True or False
            IEnumerable<string> headerValues = new List<string>();
            // On an OK response, the custom 'success' header is what separates a payload answer
            // from an error answer.
            bool result = response.Headers.TryGetValues("success", out headerValues);
            if (result && headerValues.Count() > 0)
            {
                // Convert.ToBoolean accepts 'True' or 'False' in any letter case. Any other value
                // throws FormatException, which reaches the general catch of the calling method.
                if (Convert.ToBoolean(headerValues.First()))
                {
                    isValid = 1;
                }
                else
                {
                    isValid = 2;
                }
            }
            else
            {
                // A missing or empty header leaves isValid at 0, so the caller stops just as it
                // does for an HTTP error.
                cmdDelReturn.SetError("The web service did not respond properly to the Http request (response headers do not contain a section 'success'.). Please check the web service' log file or the Event Viewer for a related message.", UiMessage.eType.Error);
            }

            return isValid;
        }

        /// <summary>
        /// Checks the Quavoria status code.
        /// </summary>
        /// <param name="cmdDelReturn">The return object.</param>
        /// <param name="xmlTransferObject">The XmlTransferObject object.</param>
        private static void CheckQuavoriaStatusCode(CmdDelReturn cmdDelReturn, XmlTransferObject xmlTransferObject)
        {
            // check client version
            if (xmlTransferObject.Communication.Equals(CommunicationValidation.Undefined) && xmlTransferObject.Major == 1)
                xmlTransferObject.Communication = CommunicationValidation.ServiceOutdated;

            // Before this switch, a transfer object that reports an Undefined Communication
            // together with major version 1 is treated as coming from an outdated service. Only
            // the two outdated cases set an error and put the transfer object into Value; any
            // other Communication value passes without effect.
            switch (xmlTransferObject.Communication)
            {
                case CommunicationValidation.ClientOutdated:
                    // The message appends the service version as Major.Minor and the client
                    // version taken from Versions.This.
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_ClientOutdated + $" (Service: {xmlTransferObject.Major.ToString()}.{xmlTransferObject.Minor.ToString()}, Client: {Versions.This.ToString()}).", UiMessage.eType.Error);
                    cmdDelReturn.Value = xmlTransferObject;
                    break;
                case CommunicationValidation.ServiceOutdated:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_ServiceOutdated + $" (Service: {xmlTransferObject.Major.ToString()}.{xmlTransferObject.Minor.ToString()}, Client: {Versions.This.ToString()}).", UiMessage.eType.Error);
                    cmdDelReturn.Value = xmlTransferObject;
                    break;
            }

            // check web service status
            string productMessage = $"{xmlTransferObject.Status.Value} (Status: {xmlTransferObject.Status.Key.ToString()})";

            // The status check runs even after a version error, so a second SetError call can
            // follow. productMessage combines the service text and the status name: the text 'no
            // rows' with Values_NoData gives 'no rows (Status: Values_NoData)', and the
            // synthesized cancel object gives ' (Status: RequestCanceled)'.
            switch (xmlTransferObject.Status.Key)
            {
                case ResponseStatus.Success:
                    // Success is the only status that sets no error; it puts the transfer object
                    // into Value, where callers may replace it with their payload.
                    cmdDelReturn.Value = xmlTransferObject;
                    break;
                case ResponseStatus.RequestCanceled:
                    // Cancel, no data, no lines and an invalid file signature are recorded with
                    // Info severity; a missing file is a Warning, and the remaining cases are
                    // Errors.
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_RequestCanceled, UiMessage.eType.Info, productMessage);
                    break;
                case ResponseStatus.PermissionModel_NotFound:
                    // Both permission messages append the user name that the service put into the
                    // transfer object.
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_NoPermissionFound + xmlTransferObject.User, UiMessage.eType.Error, productMessage);
                    break;
                case ResponseStatus.PermissionModel_Denied:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_PermissionDenied + xmlTransferObject.User, UiMessage.eType.Error, productMessage);
                    break;
                case ResponseStatus.Values_NoData:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_Values_NoData, UiMessage.eType.Info, productMessage);
                    break;
                case ResponseStatus.UserSpecificFactoryModel_NoLines:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_UserSpecificFactoryModel_NoLines, UiMessage.eType.Info, productMessage);
                    break;
                case ResponseStatus.File_NotFound:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_FileNotFound, UiMessage.eType.Warning, productMessage);
                    break;
                case ResponseStatus.File_PermissionDenied:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_NoFilePermission, UiMessage.eType.Error, productMessage);
                    break;
                case ResponseStatus.File_InvalidFileSignature:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_File_InvalidFileSignature, UiMessage.eType.Info, productMessage);
                    break;
                case ResponseStatus.File_WrongFileFormat:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_File_WrongFileFormat, UiMessage.eType.Error, productMessage);
                    break;
                // Both persistence statuses share one message.
                case ResponseStatus.NoPersistanceData:
                case ResponseStatus.User_NoPersistanceData:
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_NoPersistanceData, UiMessage.eType.Error, productMessage);
                    break;
                default:
                    // Any status without its own case gets the generic unknown-error text, and
                    // productMessage still carries the actual status name.
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_UnknownError, UiMessage.eType.Error, productMessage);
                    break;
            }
        }

        /// <summary>
        /// Creates the client handler.
        /// </summary>
        /// <param name="commonAppWorkspace">The common application workspace.</param>
        /// <returns>The newly crafted HttpClientHandler.</returns>
        private static HttpClientHandler CreateClientHandler(CommonAppWorkspace commonAppWorkspace)
        {
            // UseDefaultCredentials starts as true and stays true unless a domain-qualified user
            // name is found below. The cookie container belongs to the authentication manager and
            // is shared by every handler this class creates.
            var handler = new HttpClientHandler { UseDefaultCredentials = true, CookieContainer = commonAppWorkspace.AuthenticationManager.Cookies };
            if (commonAppWorkspace.User.UseDefaultCredentials)
            {
                handler.UseDefaultCredentials = true;
            }
            else
            {
                string username = commonAppWorkspace.User.GetUserName();
                if (username.Contains(@"\"))
                {
                    handler.UseDefaultCredentials = false;
                    handler.Credentials = new System.Net.NetworkCredential(username.Split(new char[] { '\\' })[1], commonAppWorkspace.User.Password, username.Split(new char[] { '\\' })[0]);
                }
            }

            return handler;
        }

        /// <summary>
        /// Sets the request headers and security protocol.
        /// </summary>
        /// <param name="client">The HttpClient.</param>
        /// <param name="commonAppWorkspace">The common application workspace.</param>
        /// <param name="authentication">The authentication.</param>
        /// <param name="isGet">Flag if is HttpGet method instead of Post.</param>
        /// <param name="netFramework">if Quavoria Web API targets the .NET Framework.</param>
        private static void SetRequestHeadersAndSecurityProtocol(HttpClient client, CommonAppWorkspace commonAppWorkspace, AuthenticationResponse authentication, bool isGet = true, bool netFramework = true)
        {
            // Each value is added to the client's default headers, and each public method calls
            // this once on its own new HttpClient; a second call on the same client would append
            // duplicate JwtToken and Groups values.
            if (isGet)
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));

            // Hardened JwT Token directly added to Request Headers for reminder
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", authentication.JwtToken);
            // The token is sent twice: as the bearer Authorization value and as a separate
            // 'JwtToken' header.
            client.DefaultRequestHeaders.Add("JwtToken", authentication.JwtToken);
            // Groups is a comma-joined list, so groups A and B give 'A,B'; with no groups the
            // header is still sent, with an empty value.
            client.DefaultRequestHeaders.Add("Groups", commonAppWorkspace.AuthenticationManager.User.GetUserGroups().Count > 0 ? string.Join(",", commonAppWorkspace.AuthenticationManager.User.GetUserGroups()) : string.Empty);

            // ServicePointManager.SecurityProtocol is process-wide, so setting Tls12 here affects
            // later connections throughout the process, not just this client.
            if (netFramework)
            {
                // Fix the: 'Authentication failed because the remote party has closed the transport stream' issue
                // this puts the Https web requests into .NET framework mode
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
        }

        /// <summary>
        /// Special additional error messages for types communication exceptions occuring features classy for .NET Core.
        /// </summary>
        /// <param name="e">The respective exception.</param>
        /// <returns>A additional error message.</returns>
        private static string CheckHttpCommunicationExceptionForAdditionalErrorMessages(Exception e)
        {
            // The exception is matched by its type name and by a case-sensitive search for
            // 'certificate' in its message; for any other exception the prefix is empty.
            if (e.GetType().Name.Equals("HttpRequestException") && e.Message.Contains("certificate"))
                return "No TSL/SSL certificate installed for the Quavoria Web API.\r\n";

            // The hint ends with a line break, so the caller's own text, which follows it, starts
            // on a new line; an empty prefix leaves the caller's message unchanged.
            return string.Empty;
        }
    }
}
