/*
 * Refresh token record with issue, expiry and revocation data, and each instance gets a new Guid
 * Id on construction. It is active only while it is not revoked and the current UTC time is before
 * Expires.
 */
using System;

namespace Quavoria.UP.Custodian.Models
{
    public class RefreshToken
    {

        public RefreshToken()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }
        public string ClientIdentifier { get; set; }
        public string Token { get; set; }
        public DateTime Expires { get; set; }
        public bool IsExpired => DateTime.UtcNow >= Expires;
        public DateTime Created { get; set; }
        public string CreatedByIpAddress { get; set; }
        public DateTime? Revoked { get; set; }
        public string RevokedByIpAddress { get; set; }
        public string ReplacedByToken { get; set; }
        public bool IsActive => Revoked == null && !IsExpired;
    }
}
