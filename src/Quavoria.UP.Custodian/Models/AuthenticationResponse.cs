/*
 * Token response read from the authenticate and refresh-token endpoints; its JwtToken is sent on
 * later requests.
 */
namespace Quavoria.UP.Custodian.Models
{
    public class AuthenticationResponse
    {
        public string ClientIdentifier { get; set; }
        public string IpAddress { get; set; }
        public string JwtToken { get; set; }
        public string RefreshToken { get; set; }

    }
}
