/*
 * Stores and loads serialized XML documents on a server through its storage store and load
 * endpoints, blocking on each asynchronous call. Both methods follow the same path: fetch a token
 * from the authentication manager and build an HttpClient that shares the manager's cookies. The
 * client sends the token as a Bearer header and a JwtToken header, along with the user's groups,
 * then posts a SerObject. An Unauthorized reply triggers one refresh, a fresh GetAuthentication
 * and one retry. The result is the IsSuccess flag of the SerObject deserialized from the response,
 * and Load also copies its XDoc back to the caller.
 */
using Quavoria.Project;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Security;

namespace Quavoria.UP.Custodian.Services
{
    public class PersistObjectXmlToCustodian : IPersistObjectXml
    {
        public string InstanceName { get; set; }
        /// <summary>
        /// Optional password; together with a user written as domain\name, it replaces the default
        /// credentials on the HTTP handler.
        /// </summary>
        private readonly SecureString Password;
        private IAuthenticationManager _authenticationManager;
        public string ConnectionString { get; }

        public PersistObjectXmlToCustodian(string connectionString, IAuthenticationManager authenticationManager, SecureString password = null)
        {
            InstanceName = "XmlToCustodian";
            ConnectionString = connectionString;
            _authenticationManager = authenticationManager;
            Password = password;
        }

        public bool Store(string application, string user, string storageClass, string instance, string xdoc)
        {
            SerObject serObject = new SerObject()
            {
                Application = application,
                User = user,
                StorageClass = storageClass,
                Instance = instance,
                XDoc = xdoc
            };
            string webApi = ConcatWSeparator.Concat(ConnectionString, "/", "api/storage/store");

            // Called without a request, so the manager's cached token is reused once one exists;
            // an authentication failure throws here, before the try block.
            var authenticationResponse = _authenticationManager.GetAuthentication().Result;

            // Default credentials send the process identity if the server challenges for Windows
            // authentication, and the shared Cookies carry the manager's session.
            HttpClientHandler handler = new HttpClientHandler()
            {
                UseDefaultCredentials = true,
                CookieContainer = _authenticationManager.Cookies
            };

            if (Password != null)
                if (user.Contains(@"\"))
                {
                    handler.UseDefaultCredentials = false;
                    handler.Credentials = new NetworkCredential(user.Split('\\')[1], Password, user.Split('\\')[0]);
                }

            using (HttpClient client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResponse.JwtToken);

                client.DefaultRequestHeaders.Add("JwtToken", authenticationResponse.JwtToken);
                // Groups are comma-joined, so groups A and B are sent as "A,B", and an empty
                // string is sent when there are none. The manager's User must be set here, because
                // it is dereferenced directly.
                client.DefaultRequestHeaders.Add("Groups", _authenticationManager.User.GetUserGroups().Count > 0 ? string.Join(",", _authenticationManager.User.GetUserGroups()) : "");
                try
                {
                    var response = client.PostAsJsonAsync(webApi, serObject).Result;
                    // Not Authenticated
                    if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        // A refresh replaces the manager's cached token, so the GetAuthentication
                        // call below returns the new one without logging in again. A failed
                        // refresh throws, and the catch below turns that into a false result.
                        if (!_authenticationManager.RefreshAuthentication().Result)
                        {
                            throw new Exception("Not Authorized");
                        }
                        else
                        {
                            authenticationResponse = _authenticationManager.GetAuthentication().Result;
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResponse.JwtToken);
                            // Remove comes before Add because Add appends another value to an
                            // existing header instead of replacing it.
                            client.DefaultRequestHeaders.Remove("JwtToken");
                            client.DefaultRequestHeaders.Add("JwtToken", authenticationResponse.JwtToken);
                        }
                        // The post is retried once only; a second Unauthorized falls through to
                        // the status check below.
                        response = client.PostAsJsonAsync(webApi, serObject).Result;
                    }

                    if (!response.IsSuccessStatusCode)
                    {

                        // A non-success status is logged as a warning with the status code and
                        // reason phrase.
                        UiMessage.Log(string.Concat(LangResource.PersistObjectXmlToCustodian_FailedConnectionStatuscode,
                            response.StatusCode.ToString(), ": ", response.ReasonPhrase), UiMessage.eType.Warning);
                        return false;
                    }

                    string responseString = response.Content.ReadAsStringAsync().Result;

                    serObject = JsonConvert.DeserializeObject<SerObject>(responseString);
                    // An empty or "null" body deserializes to null and is treated as a failure.
                    if (serObject == null)
                        serObject = new SerObject() { IsSuccess = false };


                }
                catch (Exception e)
                {
                    // Any exception from posting, refreshing or parsing is logged as an error and
                    // reported as false instead of propagating.
                    UiMessage.Log("PersistObjectXmlToCustodian: The PostAsJsonAsync failed due to the following error: " + e.Message, UiMessage.eType.Error);
                    return false;
                }
            }
            return serObject.IsSuccess;
        }

        /// <summary>
        /// Follows the same flow as Store, but posts to the load endpoint with the caller's xdoc
        /// and, on success, overwrites xdoc with the returned document. Unlike Store, it has no try
        /// block, so network errors and a failed refresh reach the caller as exceptions.
        /// </summary>
        public bool Load(string application, string user, string storageClass, string instance, ref string xdoc)
        {

            SerObject serObject = new SerObject()
            {
                Application = application,
                User = user,
                StorageClass = storageClass,
                Instance = instance,
                XDoc = xdoc
            };
            string webApi = ConcatWSeparator.Concat(ConnectionString, "/", "api/storage/load");

            var authenticationResponse = _authenticationManager.GetAuthentication().Result;

            HttpClientHandler handler = new HttpClientHandler()
            {
                UseDefaultCredentials = true,
                CookieContainer = _authenticationManager.Cookies
            };

            if (Password != null)
                if (user.Contains(@"\"))
                {
                    handler.UseDefaultCredentials = false;
                    handler.Credentials = new NetworkCredential(user.Split('\\')[1], Password, user.Split('\\')[0]);
                }

            using (HttpClient client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResponse.JwtToken);

                client.DefaultRequestHeaders.Add("JwtToken", authenticationResponse.JwtToken);
                client.DefaultRequestHeaders.Add("Groups", _authenticationManager.User.GetUserGroups().Count > 0 ? string.Join(",", _authenticationManager.User.GetUserGroups()) : "");

                var response = client.PostAsJsonAsync(webApi, serObject).Result;
                // Not Authenticated
                if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (!_authenticationManager.RefreshAuthentication().Result)
                    {
                        throw new Exception("Not Authorized");
                    }
                    else
                    {
                        authenticationResponse = _authenticationManager.GetAuthentication().Result;
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResponse.JwtToken);
                        client.DefaultRequestHeaders.Remove("JwtToken");
                        client.DefaultRequestHeaders.Add("JwtToken", authenticationResponse.JwtToken);
                        // The retry sits inside the else, so it runs only after a successful
                        // refresh.
                        response = client.PostAsJsonAsync(webApi, serObject).Result;
                    }
                }
                if (!response.IsSuccessStatusCode)
                {

                    UiMessage.Log(string.Concat(LangResource.PersistObjectXmlToCustodian_FailedConnectionStatuscode,
                        response.StatusCode.ToString(), ": ", response.ReasonPhrase), UiMessage.eType.Warning);
                    return false;
                }

                string responseString = response.Content.ReadAsStringAsync().Result;

                serObject = JsonConvert.DeserializeObject<SerObject>(responseString);
                // A null result leaves xdoc unchanged and yields false.
                if (serObject == null)
                {
                    serObject = new SerObject() { IsSuccess = false };
                }
                else
                {
                    // xdoc is replaced whenever the body deserializes, even if IsSuccess is false.
                    xdoc = serObject.XDoc;
                }

            }
            return serObject.IsSuccess;
        }

    }
}
