/*
 * Request body carrying a single token string to be validated.
 */
namespace Quavoria.UP.Custodian.Models
{
    public class ValidationRequest
    {
        public string Token { get; set; }
    }
}
