/*
 * Wraps a FeaturesBoxModel dialog model and exposes a features collection and a NoShow flag for
 * binding.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.DataViewModels.General;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class FeaturesBoxViewModel : DialogViewModel
    {
        #region Protected Properties

        protected FeaturesBoxModel FeaturesBoxModel
        {
            get { return (FeaturesBoxModel)DialogModel; }
        }

        #endregion Protected Properties

        #region Private Fields

        /// <summary>
        /// Starts as true. The setter has no equality guard, so every assignment raises a change
        /// notification.
        /// </summary>
        private bool noShow = true;

        #endregion Private Fields

        #region Public Constructors

        public FeaturesBoxViewModel(FeaturesBoxModel featuresBoxModel, FeaturesCollection featuresCollection) : base(featuresBoxModel)
        {
            // A null collection is not stored, so FeaturesCollection then stays null.
            if (featuresCollection != null)
            {
                this.FeaturesCollection = featuresCollection;
            }

        }

        #endregion Public Constructors

        #region Public Properties

        public FeaturesCollection FeaturesCollection { get; }

        public bool NoShow
        {
            get { return noShow; }
            set
            {
                noShow = value;
                OnPropertyChanged(nameof(NoShow), false);
            }
        }

        #endregion Public Properties
    }
}
