/*
 * Asks a remote endpoint whether a caller's token is valid and returns the user it reports.
 * ValidateToken first checks a stored pair of the last valid request and response, and reuses it
 * when the same token comes back before its expiry. Otherwise it gets a service token from the
 * injected authentication manager and posts the caller's token with it as bearer. On a 401 it
 * calls RefreshAuthentication, fetches a token again and retries once. A second 401 throws
 * ValidationServiceNotAuthrized, an invalid answer throws, and a valid answer replaces the stored
 * pair.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Models;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Quavoria.UP.Custodian.Services
{
    public class QuavoriaValidationService : IValidationService
    {
        private string _ConnectionString;

        private IAuthenticationManager _authenticationManager;

        private ValidationResponse _lastSuccesfulResponse;
        private ValidationRequest _lastSuccesfulRequest;



        /// <summary>
        /// The web api connection string for login.
        /// </summary>
        /// <returns>A string</returns>
        private string _webApiConnectionStringForValidation()
        {
            // Appends the fixed path to Connection as is, so a trailing slash in Connection gives
            // a doubled slash.
            return _ConnectionString + "/api/authentication/validate";
        }


        public QuavoriaValidationService(IOptions<AuthenticationApplicationData> authAppData, IAuthenticationManager authenticationManager)
        {
            _ConnectionString = authAppData.Value.Connection;
            _authenticationManager = authenticationManager;
            // These starting values make the first cache check fail, since the stored Token is
            // null and Valid is false.
            _lastSuccesfulResponse = new ValidationResponse() {Valid = false};
            _lastSuccesfulRequest = new ValidationRequest();
        }




        public async Task<Base.Models.PermissionUser> ValidateToken(string token)
        {
            // We buffer a valid response so if the token happens to be the same then we return the same valid answer
            // until the token expires; this should reduce the amount of computation roundtrips
            if (_lastSuccesfulRequest.Token != null && _lastSuccesfulRequest.Token.Equals(token) && _lastSuccesfulResponse.Valid
                && new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(token).ValidTo > DateTime.UtcNow)
            {
                // Reached only on a cache hit. The JwtSecurityToken constructor above only parses
                // the token and does not check its signature. ValidTo is UTC, and a token without
                // an exp claim gives DateTime.MinValue, so such a token is never served from the
                // cache.
                return _lastSuccesfulResponse.User;
            }

            AuthenticationResponse authenticationResponse = await _authenticationManager.GetAuthentication();
            // Shares the manager's cookie container, so cookies set by the endpoint are kept for
            // later calls.
            HttpClientHandler handler = new HttpClientHandler()
            {
                CookieContainer = _authenticationManager.Cookies
            };
            using (HttpClient client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authenticationResponse.JwtToken);

                ValidationRequest request = new ValidationRequest() { Token=token};


                HttpResponseMessage response = await client.PostAsJsonAsync(_webApiConnectionStringForValidation(), request);
                // Not Authenticated
                if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    if (! await _authenticationManager.RefreshAuthentication())
                    {
                        throw new ValidationServiceNotAuthrized("Validation Service Not Authorized");
                    }
                    else
                    {
                        authenticationResponse = await _authenticationManager.GetAuthentication();
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authenticationResponse.JwtToken);
                    }
                    response = await client.PostAsJsonAsync(_webApiConnectionStringForValidation(), request);
                }

                // Not Authenticated
                if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                {
                    throw new ValidationServiceNotAuthrized("Validation Service Not Authorized");
                }

                var responseString = await response.Content.ReadAsStringAsync();
                var validationResponse = JsonConvert.DeserializeObject<ValidationResponse>(responseString);

                if (validationResponse.Valid)
                {
                    // Only valid answers update the cache; an invalid one leaves the previous pair
                    // in place.
                    _lastSuccesfulResponse = validationResponse;
                    _lastSuccesfulRequest = request;
                    return validationResponse.User;
                }

                // Problem
                throw new Exception("Token not valid");

            }
        }
    }
}
