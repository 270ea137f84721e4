// Stand-in for the WPFLocalizeExtension package (not served here), written from its callers: it has
// only what they use, LocalizeDictionary.Instance.Culture (Quavoria.UP.Client.App MainWindowViewModel.SetCulture).
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// Holds the culture the user interface is shown in. Setting it switches the UI thread's
    /// CurrentUICulture, so the resource classes answer in that language, and tells listeners.
    /// </summary>
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        #region Fields

        private static readonly LocalizeDictionary instance = new LocalizeDictionary();
        private CultureInfo culture;

        #endregion // Fields

        #region Construction

        private LocalizeDictionary()
        {
            this.culture = Thread.CurrentThread.CurrentUICulture;
        }

        #endregion // Construction

        #region Properties

        /// <summary>
        /// The one dictionary of the application.
        /// </summary>
        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Set from the UI thread, whose CurrentUICulture it becomes; e.g. "de" makes the resx
        /// classes read their German resources from then on.
        /// </summary>
        public CultureInfo Culture
        {
            get { return this.culture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                this.culture = value;
                this.OnPropertyChanged("Culture");
            }
        }

        #endregion // Properties

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // Property Changed
    }
}
