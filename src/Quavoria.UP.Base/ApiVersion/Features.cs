/*
 * Holds the minimum Web API versions for thematic models and generic features. It answers
 * availability questions by pairing those minimums with the Web API version recorded in Versions.
 * The shared FeatureCheck instance does the comparison. The answers reflect the server only after
 * Versions.AddWebServiceVersion has stored a Web API version.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.ApiVersion
{
    public static class Features
    {
        private static IFeatureCheck featureCheck = new FeatureCheck();

        private static readonly Dictionary<ThematicModelType, Dictionary<WebApiCommand, Version>> requiredVersion = new Dictionary<ThematicModelType, Dictionary<WebApiCommand, Version>>
        {
            {ThematicModelType.DatabaseMonitoring, new Dictionary<WebApiCommand, Version> {{ WebApiCommand.CommandUnknown, new Version(2,3)} } },
            {ThematicModelType.CurrentRejects, new Dictionary<WebApiCommand, Version> {{ WebApiCommand.CommandUnknown, new Version(2,3)} } },
            {ThematicModelType.LinesActivity, new Dictionary<WebApiCommand, Version> {{ WebApiCommand.CommandUnknown, new Version(2,2)} } },
            {ThematicModelType.SerialNumber, new Dictionary<WebApiCommand, Version> {{ WebApiCommand.CommandUnknown, new Version(2,2)} } }
        };

        private static readonly Dictionary<GenericFeature, Version> requiredVersionFeature = new Dictionary<GenericFeature, Version>
        {
            {GenericFeature.ParseSerialNumber, new Version(2,3)},
            {GenericFeature.CancelRequest, new Version(2,1)},
        };

        public static bool AvailableForCurrentWebApi(ThematicModelType tm, WebApiCommand cmd)
        {

            // If no Web API version has been registered yet, the && short-circuits and the model
            // is reported unavailable.
            return Versions.TryGetWebServiceVersion(WebServiceType.WebApi, out var currentWebApiVersion)
                   && featureCheck.AvailableForCurrentWebApi(tm, cmd, currentWebApiVersion, requiredVersion);

        }

        public static bool AvailableForCurrentWebApi(ThematicModelType tm)
        {
            // CommandUnknown matches the model-wide entries in requiredVersion, so this checks the
            // model's general minimum.
            return AvailableForCurrentWebApi(tm, WebApiCommand.CommandUnknown);
        }

        public static bool AvailableForCurrentWebApi(GenericFeature genericFeature)
        {

            // The opposite default applies here: without a registered Web API version, a generic
            // feature is reported available. Example: with 2.2 registered, CancelRequest (2.1) is
            // available and ParseSerialNumber (2.3) is not.
            return !Versions.TryGetWebServiceVersion(WebServiceType.WebApi, out var currentWebApiVersion)
                   || featureCheck.AvailableForCurrentWebApi(genericFeature, currentWebApiVersion, requiredVersionFeature);

        }

        public static Version GetVersionByFeature(GenericFeature genericFeature)
        {
            return featureCheck.GetVersionByFeature(genericFeature, requiredVersionFeature);
        }
    }
}
