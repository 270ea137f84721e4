/*
 * Builds a new list from translatable items, replacing each item's TranslateProperty with the
 * matching string from the report language resources when one exists.
 */
namespace Quavoria.UP.Reporting.Tools;

using System.Collections.Generic;
using System.Resources;
using Base.Interfaces;
using LangResource;

public static class Translater<T> where T : ITranslateProperty {
    public static List<T> TranslateTheList(List<T> srcList)
    {
        var retVal = new List<T>();
        var manager = RepLangResource.ResourceManager;
        foreach (var doc in srcList)
        {
            var newDoc = (T)doc.DeepClone();
            // The current value serves as the resource key; a missing key yields null, so that
            // item keeps its text.
            var resourceVal = manager.GetString(doc.TranslateProperty);
            if (!string.IsNullOrEmpty(resourceVal))
            {
                newDoc.TranslateProperty = resourceVal;
            }
            retVal.Add(newDoc);
        }
        return retVal;
    }
}
