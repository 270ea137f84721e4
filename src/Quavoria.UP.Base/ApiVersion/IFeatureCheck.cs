/*
 * Contract for comparing a connected Web API version with version tables, plus the list of generic
 * features that can be checked.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.ApiVersion
{
    public interface IFeatureCheck
    {
        bool AvailableForCurrentWebApi(ThematicModelType tm, WebApiCommand cmd, Version connected_web_api_version, Dictionary<ThematicModelType, Dictionary<WebApiCommand, Version>> comp_matrix);
        bool AvailableForCurrentWebApi(GenericFeature genericFeature, Version connected_web_api_version, Dictionary<GenericFeature, Version> comp_matrix);
        Version GetVersionByFeature(GenericFeature genericFeature, Dictionary<GenericFeature, Version> comp_matrix);
    }

    public enum GenericFeature
    {
        CancelRequest,
        /// <summary>
        /// Test has no entry in the Features table, so it always counts as available there and its
        /// version lookup gives null.
        /// </summary>
        Test,
        ParseSerialNumber
    }
}
