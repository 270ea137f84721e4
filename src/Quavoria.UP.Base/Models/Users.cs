/*
 * Represents a user by name and group list, with variants that prefix the name with a domain or
 * with the machine name. Identity comparison uses the name only. DomainUserWithGroups loads its
 * groups from the domain on a background task started in its constructor, and its GetUserGroups
 * blocks until that task has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System.Threading.Tasks;
using System.DirectoryServices.AccountManagement;

namespace Quavoria.UP.Base.Models
{
    public class User : IUser
    {
        protected string Name;
        protected List<string> Groups;

        public bool UseDefaultCredentials { get; set; } = true;

        public SecureString Password { get; } = new SecureString();

        public User(string name, List<string> groups)
        {
            Name = name;
            Groups = groups;
        }

        public User(string name)
        {
            Name = name;
            Groups = new List<string>();
        }

        public string GetUserName()
        {
            return Name;
        }

        public virtual List<string> GetUserGroups()
        {
            return Groups;
        }

        /// <summary>
        /// Hash and equality both use only the name, compared ordinally and case-sensitively, so
        /// users with the same name but different groups are equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IUser);
        }

        public bool Equals(IUser user)
        {
            return user != null && Name.Equals(user.GetUserName());
        }
    }

    public class AuthenticationUser : User
    {
        public AuthenticationUser(string name) : base(name)
        {
        }

        /// <summary>
        /// Splits the comma-separated list without trimming, so "a, b" gives "a" and " b".
        /// </summary>
        public AuthenticationUser(string name, string groups) : base(name, groups.Split(',').ToList())
        {
        }
    }

    public class DomainUser : User
    {
        /// <summary>
        /// The stored name is the domain, a backslash, then the name.
        /// </summary>
        public DomainUser(string name, string domain) : base(domain + "\\" + name)
        {
        }
    }

    public class DomainUserWithGroups : User
    {
        Task RetreiveDomainGroupsTask;

        /// <summary>
        /// Starts the group lookup at once; until it completes, Groups is the empty list set by the
        /// base constructor.
        /// </summary>
        public DomainUserWithGroups(string name, string domain) : base(domain + "\\" + name)
        {
            RetreiveDomainGroupsTask = Task.Run(() => { RetreiveDomainGroups(name, domain); });
        }

        /// <summary>
        /// Waits for the lookup first, so callers never see the empty placeholder list. An
        /// exception from the lookup surfaces here as an AggregateException thrown by Wait.
        /// </summary>
        public override List<string> GetUserGroups()
        {
            if(RetreiveDomainGroupsTask != null)
            {
                RetreiveDomainGroupsTask.Wait();
            }
            return Groups;
        }

        private void RetreiveDomainGroups(string name, string domain)
        {
            List<string> groups = ActiveDirectory.GetDomainGroups(domain, name);
            Groups = groups;
        }
    }

    public class LocalUser : User
    {
        /// <summary>
        /// The stored name is the local machine name, a backslash, then the name.
        /// </summary>
        public LocalUser(string name) : base(Environment.MachineName + "\\" + name)
        {
        }
    }
}
