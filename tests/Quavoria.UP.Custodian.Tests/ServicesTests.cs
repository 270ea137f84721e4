/*
 * Tests QuavoriaValidationService and PersistObjectXmlToCustodian against a small in-process web
 * server. The server counts every request and answers 401 unless the bearer token is fresh. The
 * stub authentication manager starts with a stale token and switches to fresh when a refresh is
 * requested, so each service first gets a 401, refreshes and retries. The call counter then shows
 * which validations the service answered from its own cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quavoria.Project;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.UP.Custodian.Models;
using Quavoria.UP.Custodian.Services;
using Xunit;

namespace Quavoria.UP.Custodian.Tests
{
    /// <summary>
    /// Drives the services against a small local custodian that only accepts the token "fresh".
    /// </summary>
    public class ServicesTests : IAsyncLifetime
    {
        private WebApplication _app;
        private string _url;
        /// <summary>
        /// Counts every request the server sees, including those refused with 401; xUnit builds a
        /// new instance per test, so it starts at zero each time.
        /// </summary>
        private int _calls;

        private class TestAuthenticationManager : IAuthenticationManager
        {
            /// <summary>
            /// Public fields let a test choose the starting token and whether a refresh succeeds.
            /// </summary>
            public string Token = "stale";
            public bool Refreshes = true;
            public IUser User { get; set; } = new AuthenticationUser("alice", "Viewers");
            public CookieContainer Cookies { get; } = new CookieContainer();
            public Task<AuthenticationResponse> GetAuthentication(AuthenticateRequest request = null) => Task.FromResult(new AuthenticationResponse() { JwtToken = Token });
            public Task<bool> RefreshAuthentication() { if (Refreshes) Token = "fresh"; return Task.FromResult(Refreshes); }
        }

        public async Task InitializeAsync()
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            _app = builder.Build();
            // Port 0 lets the system pick a free port; the real address is read from Urls only
            // after StartAsync.
            _app.Urls.Add("http://127.0.0.1:0");
            _app.Use(async (c, next) =>
            {
                _calls++;
                if (c.Request.Headers["Authorization"] != "Bearer fresh") c.Response.StatusCode = 401; else await next(c);
            });
            // Reports any token other than bad as valid and always returns the same user, so only
            // validity and call counts differ between cases.
            _app.MapPost("/api/authentication/validate", (ValidationRequest r) => new ValidationResponse()
                { Valid = r.Token != "bad", User = new PermissionUser("bob", new List<string> { "Admins" }) });
            // Echoes the requested instance as an empty XML element and succeeds for only one
            // user, so Load's return value follows IsSuccess.
            _app.MapPost("/api/storage/load", (SerObject o) => new SerObject() { XDoc = "<" + o.Instance + "/>", IsSuccess = o.User == "alice" });
            await _app.StartAsync();
            _url = _app.Urls.First();
        }

        public async Task DisposeAsync() => await _app.DisposeAsync();

        [Fact]
        public async Task ValidationService_RefreshesOn401ThenReturnsAndKeepsTheValidUser()
        {
            var service = new QuavoriaValidationService(Options.Create(new AuthenticationApplicationData() { Connection = _url }), new TestAuthenticationManager());

            string good = Token(DateTime.UtcNow.AddMinutes(5));
            // The first validation costs two requests (the 401, then the retry after the refresh);
            // repeating the same unexpired token costs none, which gives 2.
            Assert.Equal("bob", (await service.ValidateToken(good)).Name);
            Assert.Equal("bob", (await service.ValidateToken(good)).Name);
            Assert.Equal(2, _calls);

            // An expired token is asked about again, whatever the answer was while it was valid.
            string expired = Token(DateTime.UtcNow.AddMinutes(-1));
            await service.ValidateToken(expired);
            await service.ValidateToken(expired);
            Assert.Equal(4, _calls);
        }

        private static string Token(DateTime expires)
        {
            var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
            // An unsigned token that carries only its validity window, with notBefore set ten
            // minutes before the expiry.
            return handler.WriteToken(new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(notBefore: expires.AddMinutes(-10), expires: expires));
        }

        [Fact]
        public async Task ValidationService_ThrowsForARefusedRefreshAndForAnInvalidToken()
        {
            var options = Options.Create(new AuthenticationApplicationData() { Connection = _url });

            // When the refresh is refused, the 401 stands and surfaces as
            // ValidationServiceNotAuthrized; with a fresh token the server answers, and an invalid
            // verdict becomes a plain Exception, which ThrowsAsync matches only by exact type.
            await Assert.ThrowsAsync<ValidationServiceNotAuthrized>(() => new QuavoriaValidationService(options, new TestAuthenticationManager() { Refreshes = false }).ValidateToken("good"));
            var e = await Assert.ThrowsAsync<Exception>(() => new QuavoriaValidationService(options, new TestAuthenticationManager() { Token = "fresh" }).ValidateToken("bad"));
            Assert.Equal("Token not valid", e.Message);
        }

        [Fact]
        public void PersistObjectXmlToCustodian_LoadsTheXDocAfterRefreshingOn401()
        {
            var store = new PersistObjectXmlToCustodian(_url, new TestAuthenticationManager());
            string xdoc = null;

            Assert.True(store.Load("app", "alice", "ThematicModel", "WebApiRequest", ref xdoc));
            Assert.Equal("<WebApiRequest/>", xdoc);
            // Uses the same store and the already refreshed manager; the server reports failure
            // for this user, so Load returns false.
            Assert.False(store.Load("app", "eve", "ThematicModel", "WebApiRequest", ref xdoc));
        }
    }
}
