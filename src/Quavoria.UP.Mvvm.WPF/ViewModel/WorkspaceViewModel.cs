using System;
using System.Windows.Input;

namespace Quavoria.UP.Mvvm.WPF.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        #region fields
        // 閉じるコマンドを実行する関数のハンドルを格納するField。
        private RelayCommand _closeCommand;
        // 元に戻すコマンドを実行する関数のハンドルを格納するField。
        private RelayCommand _popInCommand;
        // 切り離すコマンドを実行する関数のハンドルを格納するField。
        private RelayCommand _popOutCommand;

        // このドキュメントウィンドウがアクティブであるか否か
        private bool _isSelected;
        /// <summary>
        /// Like IsSelected, these flags are not saved by XML serialization and only notify the
        /// view.
        /// </summary>
        private bool isTabActive;
        private bool isClosing;
        #endregion

        #region properties

        // このドキュメントウィンドウがアクティブであるか否か
        [System.Xml.Serialization.XmlIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            { 
                // Every set raises IsSelected, even with an unchanged value.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        // このドックウィンドウがタブメニューに使用中であるか否か
        [System.Xml.Serialization.XmlIgnore]
        public bool IsTabActive
        {
            get { return isTabActive; }
            set 
            {
                isTabActive = value;
                OnPropertyChanged("IsTabActive");
            }
        }
        // このドックウィンドウが閉じ中であるか否か
        [System.Xml.Serialization.XmlIgnore]
        public bool IsClosing
        {
            get { return isClosing; }
            set
            {
                isClosing = value;
                OnPropertyChanged("IsClosing");
            }
        }

        #endregion // Properties

        #region Constructors

        protected WorkspaceViewModel()
        {
        }

        #endregion // Constructor

        #region CloseCommand

        /// <summary>
        /// Returns the command that, when invoked, attempts
        /// to remove this workspace from the user interface.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Each command is made once on first read, so bindings always get the same
                // instance.
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(param => this.OnRequestClose());

                return _closeCommand;
            }
        }

        /// <summary>
        /// Returns the command that, when invoked, requests
        /// that this workspace be docked back into the user interface.
        /// </summary>
        public ICommand PopInCommand
        {
            get
            {
                if (_popInCommand == null)
                    _popInCommand = new RelayCommand(param => this.OnRequestPopIn());

                return _popInCommand;
            }
        }

        /// <summary>
        /// Returns the command that, when invoked, requests
        /// that this workspace be detached from the user interface.
        /// </summary>
        public ICommand PopOutCommand
        {
            get
            {
                if (_popOutCommand == null)
                    _popOutCommand = new RelayCommand(param => this.OnRequestPopOut());

                return _popOutCommand;
            }
        }
        #endregion // CloseCommand

        #region RequestClose [event]

        /// <summary>
        /// Raised when this workspace should be removed from the UI.
        /// </summary>
        public event EventHandler RequestClose;

        /// <summary>
        /// With no subscriber the request is dropped silently; the workspace does not remove
        /// itself.
        /// </summary>
        public void OnRequestClose()
        {
            // The handler is copied before the null check so a handler removed meanwhile is not
            // called as null.
            EventHandler handler = this.RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion // RequestClose [event]

        #region RequestPopOut [event]

        /// <summary>
        /// Raised when this workspace should be detached from the UI.
        /// </summary>
        public event EventHandler RequestPopOut;

        /// <summary>
        /// The workspace only raises the request; the owning view decides how to detach it.
        /// </summary>
        public void OnRequestPopOut()
        {
            EventHandler handler = this.RequestPopOut;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion // RequestPopOut [event]

        #region RequestPopIn [event]

        /// <summary>
        /// Raised when this workspace should be docked back into the UI.
        /// </summary>
        public event EventHandler RequestPopIn;

        public void OnRequestPopIn()
        {
            EventHandler handler = this.RequestPopIn;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion // RequestPopIn [event]

        public virtual void UpdateLanguage()
        {

        }

        /// <summary>
        /// Both closing hooks are empty here; subclasses override the one their host calls.
        /// </summary>
        public virtual void OnClosing()
        {
            
        }

        /// <summary>
        /// A subclass sets cancel to true to keep the workspace open.
        /// </summary>
        public virtual void OnClosing(ref bool cancel)
        {
        }
    }
}
