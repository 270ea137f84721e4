/*
 * Dialog view model for the favorites box, holding its list of thematic favorites.
 * FavoritesBoxModel casts the base DialogModel and hides any inherited member of that name.
 */
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.GeneralViewModels
{
    public class FavoritesBoxViewModel : DialogViewModel
    {
        
        protected new FavoritesBoxModel FavoritesBoxModel => (FavoritesBoxModel)DialogModel;


        public FavoritesBoxViewModel(FavoritesBoxModel favoritesBoxModel, List<FavoritesThematicViewModel> favorites)
            : base(favoritesBoxModel)
        {
            if (favorites != null)
            {
                Favorites = favorites;
            }
        }

        /// <summary>
        /// Stays null when the constructor receives null.
        /// </summary>
        public List<FavoritesThematicViewModel> Favorites  { get;  }

    }
}
