/*
 * Decides whether a feature is usable against a connected Web API version by looking up a minimum
 * version in a caller-supplied compatibility table and comparing it with the connected version. A
 * feature with no entry in the table counts as available. GetVersionByFeature returns the stored
 * minimum itself.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.ApiVersion
{
    public class FeatureCheck : IFeatureCheck
    {
        public bool AvailableForCurrentWebApi(ThematicModelType tm, WebApiCommand cmd, Version connected_web_api_version, Dictionary<ThematicModelType, Dictionary<WebApiCommand, Version>> comp_matrix)
        {
            if (comp_matrix.TryGetValue(tm, out var specificCommands))
            {
                // The CommandUnknown entry is a minimum for the whole model and is tried first.
                // When it is present, the short-circuit means no command-specific entry is read.
                // Example: CurrentRejects maps CommandUnknown to 2.3, so every command is refused
                // against 2.2.
                if (specificCommands.TryGetValue(WebApiCommand.CommandUnknown, out var commonRequiredVersion)
                    || specificCommands.TryGetValue(cmd, out commonRequiredVersion)
                )
                {
                    if (commonRequiredVersion > connected_web_api_version)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool AvailableForCurrentWebApi(GenericFeature genericFeature, Version connected_web_api_version, Dictionary<GenericFeature, Version> comp_matrix)
        {

            if (comp_matrix.TryGetValue(genericFeature, out var commonRequiredVersion))
            {
                if (commonRequiredVersion > connected_web_api_version)
                {
                    return false;
                }
            }
            return true;
        }

        public Version GetVersionByFeature(GenericFeature genericFeature, Dictionary<GenericFeature, Version> comp_matrix)
        {
            comp_matrix.TryGetValue(genericFeature, out Version requiredVersion);
            // Gives null when the feature has no entry, because TryGetValue leaves the out value
            // at its default.
            return requiredVersion;
        }
    }
}
