/*
 * Binds a LocalizedEnumWrapper to the UI, passing its sort id, enum name, base name and resource
 * key straight through. It also keeps a localized display Name looked up from the resource key.
 * Name is a cached copy, so it changes only at construction or when UpdateLanguage runs.
 */
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class LocalizedEnumWrapperViewModel : ViewModelBase
    {
        #region Private Fields

        private readonly LocalizedEnumWrapper _localizedEnumWrapper;

        private string name;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Leaves the wrapper unset; the wrapper-backed properties and UpdateLanguage need the
        /// other constructor.
        /// </summary>
        public LocalizedEnumWrapperViewModel(){}

        public LocalizedEnumWrapperViewModel(LocalizedEnumWrapper localizedEnumWrapper)
        {
            _localizedEnumWrapper = localizedEnumWrapper;

            this.Name = Utility.GetLocalizedString(this.ResourceKeyName);
        }

        #endregion Public Constructors

        #region Pbulic Properties

        public int SortId
        {
            get { return _localizedEnumWrapper.SortId; }
            set
            {
                _localizedEnumWrapper.SortId = value;
                OnPropertyChanged(nameof(SortId), false);
            }
        }

        public string EnumName
        {
            get
            {
                return _localizedEnumWrapper.EnumName;
            }
            set
            {
                _localizedEnumWrapper.EnumName = value;
                OnPropertyChanged(nameof(EnumName), false);
            }
        }

        public string EnumBaseName
        {
            get
            {
                return _localizedEnumWrapper.EnumBaseName;
            }
            set
            {
                _localizedEnumWrapper.EnumBaseName = value;
                OnPropertyChanged(nameof(EnumBaseName), false);
            }
        }

        public string ResourceKeyName
        {
            get { return _localizedEnumWrapper.ResourceKeyName; }
            set
            {
                // Changing the key does not refresh Name; call UpdateLanguage afterwards to look
                // up the new text.
                _localizedEnumWrapper.ResourceKeyName = value;
                OnPropertyChanged(nameof(ResourceKeyName), false);
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name), false);
            }
        }

        #endregion Pbulic Properties

        #region Public Methods

        /// <summary>
        /// Lets outside code raise a notification for any property name, for example after changing
        /// the wrapper directly.
        /// </summary>
        public void TriggerChangeNotification(string property)
        {
            OnPropertyChanged(property, false);
        }
        
        public void UpdateLanguage()
        {
            Name = Utility.GetLocalizedString(ResourceKeyName);
        }

        #endregion Public Methods
    }
}
