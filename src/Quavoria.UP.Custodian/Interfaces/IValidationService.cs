/*
 * Declares an asynchronous contract that turns a token string into a PermissionUser.
 */
using Quavoria.UP.Base.Models;
using System.Threading.Tasks;

namespace Quavoria.UP.Custodian.Interfaces
{
    public interface IValidationService
    {
        Task<PermissionUser> ValidateToken(string token);
    }
}
