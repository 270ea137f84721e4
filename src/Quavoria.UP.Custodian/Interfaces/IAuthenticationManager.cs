/*
 * Contract for a client-side authenticator that holds the current user and a cookie container,
 * obtains a token response and refreshes it.
 */
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Custodian.Models;
using System.Net;
using System.Threading.Tasks;

namespace Quavoria.UP.Custodian.Interfaces
{
    public interface IAuthenticationManager
    {
        IUser User { get; set; }
        CookieContainer Cookies { get; }
        Task<AuthenticationResponse> GetAuthentication(AuthenticateRequest request=null);
        Task<bool> RefreshAuthentication();

    }
}
