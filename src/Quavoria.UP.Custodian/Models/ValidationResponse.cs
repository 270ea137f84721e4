/*
 * Validation result: whether the token was valid and which user it maps to.
 */
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Custodian.Models
{
    public class ValidationResponse
    {
        public PermissionUser User { get; set; }
        public bool Valid { get; set; }
    }
}
