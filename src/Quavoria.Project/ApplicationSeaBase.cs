using System;
using System.Collections.Generic;

namespace Quavoria.Project
{
    /// <summary>
    /// A named-object store. The LocalStringParams entry always holds a Dictionary&lt;string,
    /// StringParam&gt;, and the casts below rely on that.
    /// </summary>
    public class ApplicationSeaBase
    {
        /// <summary>
        /// Key to the Dictionary that retreive the string params
        /// </summary>
        public const string sLocalStringParams = "LocalStringParams";

        protected Dictionary<string, Object> m_appSea;
        /// <summary>
        /// A single shared instance created at type load.
        /// </summary>
        protected static ApplicationSeaBase m_theApplicationSea = new ApplicationSeaBase();

        /// <summary>
        /// The applications global sea (service exposer) 
        /// </summary>
        /// <returns>The application Sea</returns>
        public static ApplicationSeaBase TheBaseApplicationSea
        {
            get { return m_theApplicationSea; }
        }
        internal Object Get(string resource)
        {
            // Throws KeyNotFoundException for a resource that was never Set.
            return m_appSea[resource];
        }

        internal void Set(string resource, Object value)
        {
            if (!m_appSea.ContainsKey(resource))
            {
                m_appSea.Add(resource, value);
            }
            else
            {
                m_appSea[resource] = value;
            }
        }
        /// <summary>
        /// Constructor sets node list to the empty list of StorageNode
        /// </summary>
        public ApplicationSeaBase()
        {
            m_appSea = new Dictionary<string, object>();
            // Create the entry for local string parameters
            m_appSea[sLocalStringParams] = new Dictionary<string, StringParam>();
        }
        /// <summary>
        /// A string parameter getter
        /// </summary>
        /// <param name="key">The key</param>
        /// <param name="defaultEntry">The default value of the entry if the key is not already there</param>
        /// <returns>the param referenced by the key</returns>
        public string LocalStringParam(string key, string defaultEntry)
        {
            Dictionary<string, StringParam> local = (Dictionary<string, StringParam>)m_appSea[sLocalStringParams];
            if (local.ContainsKey(key))
            {
                return local[key].Text;
            }
            StringParam sp = new StringParam();
            sp.Text = defaultEntry;
            local.Add(key, sp);
            return defaultEntry;
        }
        /// <summary>
        /// Setter for string parameters
        /// </summary>
        /// <param name="key">The key to the parameter</param>
        /// <param name="entry">The value of the entry.</param>
        public void SetLocalStringParam(string key, string entry)
        {
            Dictionary<string, StringParam> local = (Dictionary<string, StringParam>)m_appSea[sLocalStringParams];
            if (local.ContainsKey(key))
            {
                // Updates the existing StringParam in place, so anyone holding that object sees
                // the new text.
                local[key].Text = entry;
            }
            else
            {
                local.Add(key, new StringParam(entry));
            }
        }

        /// <summary>
        /// Assesses the user string param
        /// </summary>
        public String User
        {
            get { return this.LocalStringParam("User", "Unknown"); }
            set { this.SetLocalStringParam("User", value); }
        }
        /// <summary>
        /// Assesses the project string param
        /// </summary>
        public String Project
        {
            get { return this.LocalStringParam("Project", "Unknown"); }
            set { this.SetLocalStringParam("Project", value); }
        }
    }
}
