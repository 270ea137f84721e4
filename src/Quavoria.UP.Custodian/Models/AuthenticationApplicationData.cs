/*
 * Options holding the server base address and the default authentication credential.
 */
namespace Quavoria.UP.Custodian.Models
{
    public class AuthenticationApplicationData
    {
        public string Connection { get; set; }
        public string Authentication { get; set; }
    }
}
