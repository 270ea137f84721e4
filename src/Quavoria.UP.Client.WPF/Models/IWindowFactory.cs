/*
 * Lets user controls open standard popup windows without creating them directly. Each method takes
 * its arguments as a string-keyed sorted list, and some take a collection to show.
 */
using System.Collections.Generic;
using Quavoria.UP.Client.WPF.DataViewModels.General;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Interface used within the user controls to let them create standard popup windows.
    /// </summary>
    public interface IWindowFactory
    {
        /// <summary>
        /// The outcome flags are read-write on the factory. Among the methods, only
        /// CreateNewFeaturesWindow returns a result directly.
        /// </summary>
        bool IsOk { get; set; }
        bool IsCancel { get; set; }


        void CreateNewWindow(System.Collections.Generic.SortedList<string, object> arguments);

        void CreateCommandWindow(System.Collections.Generic.SortedList<string, object> arguments, CommandActionCollection commandCollection);

        bool CreateNewFeaturesWindow(System.Collections.Generic.SortedList<string, object> arguments, FeaturesCollection featuresCollection);

        void CreateFavoritesWindow(System.Collections.Generic.SortedList<string, object> arguments, System.Collections.Generic.List<FavoritesThematicViewModel> favorites);
    }
}
