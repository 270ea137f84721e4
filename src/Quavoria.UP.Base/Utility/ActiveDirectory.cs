using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Utility
{
    public class ActiveDirectory
    {
        public static List<string> GetDomainGroups(string domain, string user)
        {
            List<string> names = new List<string>();
            // establish domain context
            PrincipalContext yourDomain = new PrincipalContext(ContextType.Domain);

            // find your user
            string nameOfUser = domain + "\\" + user;
            // If no principal matches, this returns null and the GetGroups call below throws.
            UserPrincipal oUserPrincipal = UserPrincipal.FindByIdentity(yourDomain, nameOfUser);

            // grab its groups
            PrincipalSearchResult<Principal> groups = oUserPrincipal.GetGroups();

            // iterate over all groups
            foreach (Principal p in groups.OfType<GroupPrincipal>())
            {
                // make sure to add only group principals
                names.Add(p.Name);
            }
            return names;
        }
    }
}
