/*
 * Client that logs in at the server's authenticate endpoint and refreshes through its
 * refresh-token endpoint, both reached by appending fixed paths to the configured base address. A
 * single CookieContainer per instance is handed to every HttpClient built here. As a result,
 * cookies set by the authenticate call are sent with the refresh call and with any other client
 * that uses Cookies. The last token response is cached. GetAuthentication without a request
 * returns that cached response, and RefreshAuthentication replaces it, so a later
 * GetAuthentication yields the refreshed token.
 */
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Models;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;


namespace Quavoria.UP.Custodian.Services
{
    /// <summary>
    /// Authentication to custodian api service
    /// </summary>
    public class JWTAuthenticatedByService: IAuthenticationManager
    {
        private string _ConnectionString;
        /// <summary>
        /// Cached token response, null until the first successful authenticate or refresh call.
        /// </summary>
        AuthenticationResponse _authenticationResponse;

        public CookieContainer Cookies { get; }

        private string _webApiConnectionStringForAuhtentication()
        {
            // This is plain concatenation, so a trailing slash in Connection produces a doubled
            // separator.
            return _ConnectionString + "/api/authentication/authenticate";
        }

        private string _webApiConnectionStringForRefresh()
        {
            return _ConnectionString + "/api/authentication/refresh-token";
        }

        public AuthenticateRequest AuthenticateRequest { get; set; }
        public Base.Interfaces.IUser User { get; set; }

        /// <summary>
        /// Default constructor. If no <see cref="AuthenticateRequest"/> if passed to it, then uses its own info.
        /// </summary>
        /// <param name="authAppData"></param>
        /// <param name="authenticationRequest"></param>
        public JWTAuthenticatedByService(IOptions<AuthenticationApplicationData> authAppData, AuthenticateRequest authenticationRequest=null)
        {
            _ConnectionString = authAppData.Value.Connection;
            if (authenticationRequest != null)
            {
                AuthenticateRequest = authenticationRequest;
            }
            else
            {
                // Default identity used when no request is injected: the credential comes from
                // options, and both the client identifier and the user name are "WebApi".
                AuthenticateRequest = new AuthenticateRequest() { Authentication = authAppData.Value.Authentication, ClientIdentifier = "WebApi", User = new Base.Models.PermissionUser("WebApi") };
            }
            Cookies = new CookieContainer();
        }

        public async Task<AuthenticationResponse> GetAuthentication(AuthenticateRequest request = null)
        {
            if (request == null)
            {
                // The current User's name and groups overwrite the stored request's user even when
                // the cached response is returned right after.
                if (User != null)
                {
                    AuthenticateRequest.User = new Base.Models.PermissionUser()
                    {
                        Name = User.GetUserName(),
                        DomainGroups = User.GetUserGroups()
                    };
                }
                request = AuthenticateRequest;
                // Once a response is cached, parameterless calls skip the network; only an
                // explicit request or a refresh gets a new token.
                if (_authenticationResponse != null)
                {
                    return _authenticationResponse;
                }
            }
            else
            {
                // An explicit request becomes the default for later parameterless calls.
                AuthenticateRequest = request;
            }
            HttpClientHandler handler = new HttpClientHandler()
            {
                CookieContainer=Cookies
            };
            
            using (HttpClient client = new HttpClient(handler))
            {
                var response = await client.PostAsJsonAsync(_webApiConnectionStringForAuhtentication(), request);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Authentication failed");
                }
                var responseString = await response.Content.ReadAsStringAsync();
                _authenticationResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(responseString);

                return _authenticationResponse;
            }
        }
        public async Task<bool> RefreshAuthentication()
        {

            HttpClientHandler handler = new HttpClientHandler()
            {
                CookieContainer = Cookies
            };
            using (HttpClient client = new HttpClient(handler))
            {
                // No body is sent, so the only session data in the request is what the shared
                // Cookies container holds from earlier responses.
                var response = await client.PostAsync(_webApiConnectionStringForRefresh(),null);
                if (!response.IsSuccessStatusCode)
                {
                    // Failure is reported as false, unlike GetAuthentication, which throws.
                    return false;
                }
                var responseString = await response.Content.ReadAsStringAsync();
                _authenticationResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(responseString);

                return true;
            }
        }

    }
}
