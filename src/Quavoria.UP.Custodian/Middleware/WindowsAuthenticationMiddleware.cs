/*
 * Request middleware that, for requests the host has already authenticated, stores a
 * PermissionUser under the "User" key of Items. When a Groups header is sent, its groups are
 * parsed through AuthenticationUser and kept only if IsInRole confirms them for the current
 * principal. Without the header, the user carries only the identity name. Errors while building
 * the user are logged at information level, and the request still proceeds.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Quavoria.UP.Base.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace Quavoria.UP.Custodian.Middleware
{
    /// <summary>
    /// Attaches the authenticated Windows user, with those groups from the Groups header, if present, that the user holds, to the context.
    /// </summary>
    public class WindowsAuthenticationMiddleware
    {
        private readonly RequestDelegate _next;
        private ILogger<WindowsAuthenticationMiddleware> _logger;

        public WindowsAuthenticationMiddleware(RequestDelegate next, 
            ILogger<WindowsAuthenticationMiddleware> logger)
        {
            _next = next;
            _logger = logger;
        }

        public async Task Invoke(HttpContext context)
        {
            // Anonymous requests pass through with no user attached.
            if (context.User.Identity.IsAuthenticated)
            {
                await AttachUserToContext(context);
            }

            await _next(context);
        }

        private async Task AttachUserToContext(HttpContext context)
        {
            // Just for the async to work
            await Task.Run(() => { });

            try
            {
                if (context.Request.Headers.ContainsKey("Groups"))
                {
                    // Only the first header value is used, and AuthenticationUser receives it as
                    // the raw string together with the identity name.
                    var groups = context.Request.Headers["Groups"].First();
                    AuthenticationUser userAsIdentifier = new AuthenticationUser(context.User.Identity.Name, groups);
                    context.Items["User"] = new PermissionUser(userAsIdentifier.GetUserName(), userAsIdentifier.GetUserGroups().Where(g => context.User.IsInRole(g)).ToList());
                }
                else
                {
                    context.Items["User"] = new PermissionUser(context.User.Identity.Name);
                }
            }
            catch (Exception e)
            {
                _logger.LogInformation("Token Validation Failed: " + e.Message);
            }

        }
    }
}
