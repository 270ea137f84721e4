/*
 * Body posted to the authenticate endpoint: a required credential and client identifier, plus the
 * user being authenticated.
 */
using Quavoria.UP.Base.Models;
using System.ComponentModel.DataAnnotations;

namespace Quavoria.UP.Custodian.Models
{
    public class AuthenticateRequest
    {
        [Required]
        public string Authentication { get; set; }

        [Required]
        public string ClientIdentifier { get; set; }

        public PermissionUser User { get; set; }
    }
}
