/*
 * Request middleware that reads a token from the JwtToken header and has the injected validation
 * service turn it into a PermissionUser. It stores that user under the "User" key of the request's
 * Items, where later handlers read it. Validation runs only when the header is present, and any
 * failure leaves Items without a user. The request always continues to the next middleware.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Custodian.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace Quavoria.UP.Custodian.Middleware
{
    /// <summary>
    /// Checks the validity of the Token against the central authentication server and attaches user to context.
    /// </summary>
    /// <seealso cref="Quavoria.UP.Custodian.Services.QuavoriaValidationService"/>
    public class JWTAuthenticatedByServiceMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IValidationService _validationService;
        private ILogger<JWTAuthenticatedByKeyMiddleware> _logger;

        public JWTAuthenticatedByServiceMiddleware(RequestDelegate next, IValidationService validationService,
            ILogger<JWTAuthenticatedByKeyMiddleware> logger)
        {
            _next = next;
            _validationService = validationService;
            _logger = logger;
        }

        public async Task Invoke(HttpContext context)
        {
            // FirstOrDefault gives null when the header is absent, so requests without it skip
            // validation entirely.
            var token = context.Request.Headers["JwtToken"].FirstOrDefault();

            if (token != null)
            {
                await AttachUserToContext(context, token);
            }

            await _next(context);
        }

        private async Task AttachUserToContext(HttpContext context, string token)
        {
            try
            {
                PermissionUser user = await _validationService.ValidateToken(token);
                // The key stays unset when validation throws, so downstream code must handle a
                // missing user.
                context.Items["User"] = user;
            }
            catch (ValidationServiceNotAuthrized e)
            {
                _logger.LogError("Validation Service not Authorized: " + e.Message);
            }
            catch (Exception)
            {
            }

        }
    }
}
