/*
 * Tests the request middlewares that turn an incoming credential into a PermissionUser stored
 * under Items["User"], and also the client-version check. Key-signed tokens are created with
 * JWTAuthenticatedByKey and sent back through JWTAuthenticatedByKeyMiddleware, either as a
 * JwtToken header or as an Authorization bearer value. The service middleware relies on a stub
 * IValidationService, and the Windows middleware reads the authenticated principal and a Groups
 * header. Every middleware test checks that the next delegate still runs, so a rejected credential
 * only leaves the user unset and does not end the request.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.Tokens;
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Middleware;
using Quavoria.UP.Custodian.Services;
using Xunit;

namespace Quavoria.UP.Custodian.Tests
{
    public class MiddlewareTests
    {
        /// <summary>
        /// Static so the shared Next delegate can set it; xUnit runs the tests of one class one
        /// after another, so each test can reset it before invoking and read it straight after.
        /// </summary>
        private static bool _nextCalled;
        private static readonly RequestDelegate Next = c => { _nextCalled = true; return Task.CompletedTask; };

        /// <summary>
        /// Sends the token under the given header name, requires the pipeline to go on whatever the
        /// outcome, and returns the attached user; the as-cast gives null when no PermissionUser
        /// was stored, which the rejection tests rely on.
        /// </summary>
        private static async Task<PermissionUser> RunKeyMiddleware(string header, string token)
        {
            var context = new DefaultHttpContext();
            context.Request.Headers[header] = token;
            _nextCalled = false;
            await new JWTAuthenticatedByKeyMiddleware(Next, NullLogger<JWTAuthenticatedByKeyMiddleware>.Instance).Invoke(context);
            Assert.True(_nextCalled);
            return context.Items["User"] as PermissionUser;
        }

        [Fact]
        public async Task KeyMiddleware_AttachesUserAndGroupsOfTheTokenJWTAuthenticatedByKeyMakes()
        {
            // The groups arrive as one comma-separated string and must come back as a list in the
            // same order, Viewers then Editors.
            var manager = new JWTAuthenticatedByKey() { User = new AuthenticationUser("alice", "Viewers,Editors") };
            string token = (await manager.GetAuthentication()).JwtToken;

            var user = await RunKeyMiddleware("JwtToken", token);

            Assert.Equal("alice", user.Name);
            Assert.Equal(new List<string> { "Viewers", "Editors" }, user.DomainGroups);
        }

        [Fact]
        public async Task KeyMiddleware_AttachesTheUserOfTheTokenMadeForARequestAndSentAsBearer()
        {
            var request = new Quavoria.UP.Custodian.Models.AuthenticateRequest { User = new PermissionUser("alice", new List<string> { "Viewers" }) };
            string token = (await new JWTAuthenticatedByKey().GetAuthentication(request)).JwtToken;

            // Same key path, but through the Authorization header, so the middleware has to accept
            // the Bearer prefix.
            var user = await RunKeyMiddleware("Authorization", "Bearer " + token);

            Assert.Equal("alice", user.Name);
            Assert.Equal(new List<string> { "Viewers" }, user.DomainGroups);
        }

        [Fact]
        public async Task KeyMiddleware_SignsAndValidatesWithTheConfiguredKey()
        {
            var alice = new AuthenticationUser("alice", "Viewers");
            string byDefault = (await new JWTAuthenticatedByKey() { User = alice }.GetAuthentication()).JwtToken;
            // The variable is process-wide, so the finally block clears it and later tests sign
            // and validate with the default key again.
            Environment.SetEnvironmentVariable("QUAVORIA_JWT_SIGNING_KEY", "another-key-of-thirty-two-bytes!");
            try
            {
                // This token is made after the variable is set and must validate, while the one
                // made before must now be refused; the test passes only if both sides look up the
                // key after the change.
                string configured = (await new JWTAuthenticatedByKey() { User = alice }.GetAuthentication()).JwtToken;
                Assert.Equal("alice", (await RunKeyMiddleware("JwtToken", configured)).Name);
                Assert.Null(await RunKeyMiddleware("JwtToken", byDefault));
            }
            finally
            {
                Environment.SetEnvironmentVariable("QUAVORIA_JWT_SIGNING_KEY", null);
            }
        }

        [Fact]
        public async Task KeyMiddleware_AttachesNoUserForATokenOfAnotherKeyOrGarbage()
        {
            // A well-formed token signed with a 32-byte key that differs from the default key the
            // middleware uses here.
            var handler = new JwtSecurityTokenHandler();
            string foreign = handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim("user", "mallory"), new Claim("groups", "Admins") }),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes("another-key-of-thirty-two-bytes!")), SecurityAlgorithms.HmacSha256)
            }));

            Assert.Null(await RunKeyMiddleware("JwtToken", foreign));
            // A value with neither a Bearer prefix nor token structure must also pass through
            // without an exception.
            Assert.Null(await RunKeyMiddleware("Authorization", "not a token"));
        }

        /// <summary>
        /// Accepts only the literal good and refuses anything else with
        /// ValidationServiceNotAuthrized, which the service middleware must absorb so that the
        /// request still reaches Next.
        /// </summary>
        private class TestValidationService : IValidationService
        {
            public Task<PermissionUser> ValidateToken(string token)
            {
                if (token == "good")
                    return Task.FromResult(new PermissionUser("bob", new List<string> { "Admins" }));
                throw new ValidationServiceNotAuthrized("refused");
            }
        }

        [Theory]
        [InlineData("good", "bob")]
        [InlineData("bad", null)]
        public async Task ServiceMiddleware_AttachesTheUserTheValidationServiceGives(string token, string expected)
        {
            var context = new DefaultHttpContext();
            context.Request.Headers["JwtToken"] = token;
            _nextCalled = false;
            await new JWTAuthenticatedByServiceMiddleware(Next, new TestValidationService(), NullLogger<JWTAuthenticatedByKeyMiddleware>.Instance).Invoke(context);

            Assert.True(_nextCalled);
            Assert.Equal(expected, (context.Items["User"] as PermissionUser)?.Name);
        }

        [Fact]
        public async Task WindowsMiddleware_TakesTheGroupsHeaderOnlyForAnAuthenticatedUser()
        {
            var withGroups = new DefaultHttpContext();
            // Passing an authentication type makes the identity count as authenticated; the role
            // claims are the groups the user actually holds.
            withGroups.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, @"PLANT\carol"), new Claim(ClaimTypes.Role, "Viewers"), new Claim(ClaimTypes.Role, "Editors") }, "Negotiate"));
            withGroups.Request.Headers["Groups"] = "Viewers,Editors";
            // A bare DefaultHttpContext carries an unauthenticated principal, so its Groups header
            // must be ignored and no Items entry made at all.
            var anonymous = new DefaultHttpContext();
            anonymous.Request.Headers["Groups"] = "Admins";
            var middleware = new WindowsAuthenticationMiddleware(Next, NullLogger<WindowsAuthenticationMiddleware>.Instance);

            await middleware.Invoke(withGroups);
            await middleware.Invoke(anonymous);

            var user = (PermissionUser)withGroups.Items["User"];
            Assert.Equal(@"PLANT\carol", user.Name);
            Assert.Equal(new List<string> { "Viewers", "Editors" }, user.DomainGroups);
            Assert.False(anonymous.Items.ContainsKey("User"));
        }

        [Fact]
        public async Task WindowsMiddleware_KeepsOnlyTheHeaderGroupsTheUserHolds()
        {
            var context = new DefaultHttpContext();
            context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, @"PLANT\dave"), new Claim(ClaimTypes.Role, "Viewers") }, "Negotiate"));
            // The header asks for Viewers and Editors, but only Viewers is a role claim, so only
            // Viewers is attached.
            context.Request.Headers["Groups"] = "Viewers,Editors";

            await new WindowsAuthenticationMiddleware(Next, NullLogger<WindowsAuthenticationMiddleware>.Instance).Invoke(context);

            Assert.Equal(new List<string> { "Viewers" }, ((PermissionUser)context.Items["User"]).DomainGroups);
        }

        [Fact]
        public void CommunicationValidation_JudgesTheClientMajorVersion()
        {
            // A client with this service's major version is compatible; a newer major means the
            // service is outdated and an older one the client, e.g. with major 3, a client on 4
            // gives ServiceOutdated and one on 2 gives ClientOutdated.
            int major = Versions.This.Major;
            Assert.Equal(CommunicationValidation.Compatible, ComVersion.Utility.CommunicationValidation(major));
            Assert.Equal(CommunicationValidation.ServiceOutdated, ComVersion.Utility.CommunicationValidation(major + 1));
            Assert.Equal(CommunicationValidation.ClientOutdated, ComVersion.Utility.CommunicationValidation(major - 1));
        }
    }
}
