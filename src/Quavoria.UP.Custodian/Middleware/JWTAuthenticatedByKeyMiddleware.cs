/*
 * Pulls a bearer token from each request, checks its signature against the shared
 * JWTAuthenticatedByKey.SigningKey, and on success stores a PermissionUser built from the token's
 * user and groups claims in HttpContext.Items under "User". Invoke picks the token and
 * AttachUserToContext validates it and fills the item. The request continues down the pipeline
 * whether or not a token was found or accepted.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Custodian.Middleware
{
    /// <summary>
    /// Checks the validity of the JWToken against the central JWToken key and attaches user to context.
    /// </summary>
    /// <seealso cref="Quavoria.UP.Custodian.Services.JWTAuthenticatedByKey"/>
    public class JWTAuthenticatedByKeyMiddleware
    {
        private readonly RequestDelegate _next;
        private ILogger<JWTAuthenticatedByKeyMiddleware> _logger;

        public JWTAuthenticatedByKeyMiddleware(RequestDelegate next, ILogger<JWTAuthenticatedByKeyMiddleware> logger)
        {
            _next = next;
            _logger = logger;
        }

        public async Task Invoke(HttpContext context)
        {
            // Takes the last space-separated part of the first Authorization value, so "Bearer
            // abc" gives "abc"; a missing header yields null and skips validation.
            var token = context.Request.Headers["Authorization"].FirstOrDefault()?.Split(' ').Last();
            // When a JwtToken header is present, its value replaces whatever the Authorization
            // header gave.
            if (context.Request.Headers.ContainsKey("JwtToken"))
            {
                // To overcome IIS overwrite of Authorization header
                // <aspNetCore><environmentVariables><environmentVariable name="ASPNETCORE_HOSTINGMODEL" value="outofprocess" /></environmentVariables></aspNetCore>
                token = context.Request.Headers["JwtToken"].FirstOrDefault();
            }

            if (token != null)
            {
                await AttachUserToContext(context, token);
            }

            await _next(context);

        }

        /// <summary>
        /// Only the signature is checked; issuer and audience are ignored. Any failure, such as a
        /// bad signature or a missing claim, is logged at information level and swallowed, so the
        /// "User" item is simply left unset.
        /// </summary>
        private async Task AttachUserToContext(HttpContext context, string token)
        {
            // Just for the async to work
            await Task.Run(() => { });
            try
            {
                var tokenHandler = new JwtSecurityTokenHandler();
                var key = new SymmetricSecurityKey(Services.JWTAuthenticatedByKey.SigningKey);
                tokenHandler.ValidateToken(token, new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = key,
                    ValidateIssuer = false,
                    ValidateAudience = false
                }, out var validatedToken);

                var jwtToken = (JwtSecurityToken)validatedToken;
                // First throws when a claim is absent, and the catch below handles it. The groups
                // claim is the comma-joined string that JWTAuthenticatedByKey writes.
                var user = jwtToken.Claims.First(x => x.Type == "user").Value;
                var groups = jwtToken.Claims.First(x => x.Type == "groups").Value;

                AuthenticationUser userAsIdentifier = new AuthenticationUser(user, groups);
                context.Items["User"] = new PermissionUser(userAsIdentifier.GetUserName(), userAsIdentifier.GetUserGroups());

            }
            catch (Exception e)
            {
                _logger.LogInformation("Token Validation Failed: " + e.Message);
            }

        }
    }


}
