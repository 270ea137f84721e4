/*
 * Kinds of user: domain, domain with groups, or local, numbered 0 to 2.
 */
namespace Quavoria.UP.Base.Models
{
    public enum UserType
    {
        DomainUser = 0,

        DomainUserWithGroups = 1,

        LocalUser = 2
    }
}
