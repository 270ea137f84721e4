/*
 * Keeps this library's own version, 2.3, built from the two constants. It also keeps a
 * process-wide table of versions reported by connected web services. Features reads the Web API
 * entry through TryGetWebServiceVersion, which fails until AddWebServiceVersion has stored one.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Models;

// ReSharper disable RedundantNameQualifier

namespace Quavoria.UP.Base.ApiVersion
{
    public static class Versions
    {
        private const int _major = 2;
        private const int _minor = 3;
        // ReSharper enable RedundantNameQualifier

        public static Version This { get; } = new Version(_major, _minor);

        private static Dictionary<WebServiceType, Version> _WebServiceVersions = new Dictionary<WebServiceType, Version>();

        
        public static bool TryGetWebServiceVersion(WebServiceType webServiceType, out Version webServiceVersion)
        {
            return _WebServiceVersions.TryGetValue(webServiceType, out webServiceVersion);
        }

        /// <summary>
        /// Overwrites an existing entry instead of throwing the way Dictionary.Add would, so the
        /// latest reported version for a service type wins.
        /// </summary>
        public static void AddWebServiceVersion(WebServiceType webServiceType, Version webServiceVersion)
        {
            if (_WebServiceVersions.ContainsKey(webServiceType))
            {
                _WebServiceVersions[webServiceType] = webServiceVersion;
            }

            else
            {
                _WebServiceVersions.Add(webServiceType, webServiceVersion);
            }
        }
    }
}
