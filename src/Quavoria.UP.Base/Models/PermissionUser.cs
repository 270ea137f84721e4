using System.Collections.Generic;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Kullanıcı modeli
    /// </summary>
    public class PermissionUser
    {
        /// <summary>
        /// Kullanıcı Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Kullanıcı Adı
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Kullanıcının dahil olabileceği gruplar
        /// </summary>
        public List<string> DomainGroups { get; set; }

        /// <summary>
        /// Parameterless constructor, so callers can build the object empty and fill it through the
        /// setters; DomainGroups starts as an empty list, never null.
        /// </summary>
        public PermissionUser()
        {
            DomainGroups = new List<string>();
        }

        /// <summary>
        /// Parametreli constructor
        /// </summary>
        /// <param name="name">Domain User Name</param>
        public PermissionUser(string name)
        {
            this.Name = name;
            // DomainGroups starts empty rather than null, so callers can add groups without a null
            // check.
            DomainGroups = new List<string>();
        }

        /// <summary>
        /// Parametreli constructor
        /// </summary>
        /// <param name="name">Domain User Name</param>
        /// <param name="groups">Domain Groups</param>
        public PermissionUser(string name, List<string> groups)
        {
            this.Name = name;
            // Stores the caller's list reference as is; a null argument leaves DomainGroups null.
            DomainGroups = groups;
        }
    }
}
