/*
 * Issues HMAC-SHA256 signed JWTs that carry a name claim, a "user" claim and a comma-joined
 * "groups" claim, signed with SigningKey, which the middleware also uses to validate them.
 * GetAuthentication without a request returns the last issued response if there is one, else
 * builds one from the User property, else returns an empty response. With a request it always
 * builds a fresh token from request.User. Each issued response overwrites the cached field, which
 * later parameterless calls return, and SigningKey rereads the environment variable on each
 * access.
 */
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Models;
using System.Net;
using System.Threading.Tasks;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using System;
using Microsoft.IdentityModel.Tokens;
using Quavoria.UP.Base.WebApi;

namespace Quavoria.UP.Custodian.Services
{
    /// <summary>
    /// Authentication to custodian api service
    /// </summary>
    public class JWTAuthenticatedByKey : IAuthenticationManager
    {
        /// <summary>
        /// Holds the last issued token. Once it is set, parameterless calls return it even if User
        /// changes afterwards.
        /// </summary>
        AuthenticationResponse _authenticationResponse;

        /// <summary>
        /// An empty container created once. QuavoriaValidationService hands it to its
        /// HttpClientHandler, so cookies persist across its calls.
        /// </summary>
        public CookieContainer Cookies { get; }

        public Base.Interfaces.IUser User { get; set; }

        /// <summary>
        /// The key that signs the tokens and that <see cref="Middleware.JWTAuthenticatedByKeyMiddleware"/>
        /// validates them with: the environment setting QUAVORIA_JWT_SIGNING_KEY, else the default.
        /// </summary>
        public static byte[] SigningKey => System.Text.Encoding.ASCII.GetBytes(Environment.GetEnvironmentVariable("QUAVORIA_JWT_SIGNING_KEY") ?? "REPLACE_WITH_SIGNING_KEY_OF_32_BYTES");

        /// <summary>
        /// Default constructor. If no <see cref="AuthenticateRequest"/> if passed to it, then uses its own info.
        /// </summary>
        /// <param name="authenticationRequest"></param>
        public JWTAuthenticatedByKey(AuthenticateRequest authenticationRequest = null)
        {
            Cookies = new CookieContainer();
        }

        public async Task<AuthenticationResponse> GetAuthentication(AuthenticateRequest request = null)
        {
            // Just for the async to work
            await Task.Run(() => { });

            if (request == null)
            {
                if (_authenticationResponse != null)
                {
                    return _authenticationResponse;
                }
                if (User != null)
                {
                    var tokenHandler = new JwtSecurityTokenHandler();
                    var key = SigningKey;
                    // The groups claim joins User.GetUserGroups() with commas, so ["a","b"]
                    // becomes "a,b" and an empty list becomes an empty string. The middleware
                    // reads this claim back.
                    var tokenDescriptor = new SecurityTokenDescriptor
                    {
                        Subject = new ClaimsIdentity(new Claim[]
                        {
                            new Claim(ClaimTypes.Name, User.GetUserName()),
                            new Claim("user", User.GetUserName()),
                            new Claim("groups", User.GetUserGroups().Count > 0 ? string.Join(",",User.GetUserGroups()): "")
                        }),

                        SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256)

                    };
                    var toHttpToken = tokenHandler.CreateToken(tokenDescriptor);
                    // Serialises the token into the compact header.payload.signature string that
                    // callers send as a bearer value.
                    var jwtToken = tokenHandler.WriteToken(toHttpToken);

                    _authenticationResponse = new AuthenticationResponse()
                    {
                        JwtToken = jwtToken
                    };
                    return _authenticationResponse;
                }
                // With neither a cached token nor a User, this empty response is not cached, so a
                // later call made after User is set still builds a token.
                return new AuthenticationResponse();
            }

            // A supplied request bypasses the cache and then replaces it, using request.User.Name
            // and DomainGroups in the same claim layout.
            var requestTokenHandler = new JwtSecurityTokenHandler();

            var requestTokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new Claim[]
                {
                    new Claim(ClaimTypes.Name, request.User.Name),
                    new Claim("user", request.User.Name),
                    new Claim("groups", request.User.DomainGroups.Count > 0 ? string.Join(",",request.User.DomainGroups): "")
                }),

                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(SigningKey), SecurityAlgorithms.HmacSha256)

            };
            var requestToHttpToken = requestTokenHandler.CreateToken(requestTokenDescriptor);
            var requestJwtToken = requestTokenHandler.WriteToken(requestToHttpToken);

            _authenticationResponse = new AuthenticationResponse()
            {
                JwtToken = requestJwtToken
            };

            return _authenticationResponse;

        }
        public async Task<bool> RefreshAuthentication()
        {
            await Task.Run(() => { });

            return true;
        }

    }
}
