/*
 * Presents a dialog's text and type and records whether the user pressed OK or Cancel. Message,
 * Label and the type properties read and write DialogModel directly, with change notification. The
 * two commands only set the IsOk or IsCancel flags, so the caller learns the outcome by watching
 * those properties. The Cancel button is visible only when MessageBoxType is OkCancel.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class DialogViewModel : ViewModelBase
    {
        // Members/Variables
        private RelayCommand _okCommand;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// Outcome flags owned by this view model rather than DialogModel; both start false,
        /// meaning the dialog has not been answered yet.
        /// </summary>
        private bool isOk;

        private bool isCancel;

        /// <summary>
        /// Shared with derived classes such as CommandBoxViewModel, which cast it to their own
        /// model type.
        /// </summary>
        public readonly DialogModel DialogModel;

        // Constructor
        public DialogViewModel(DialogModel dialogModel)
        {
            DialogModel = dialogModel;
        }

        #region Properties ----------------------------------

        public string Message
        {
            get => DialogModel.Message;

            set
            {
                if (value == DialogModel.Message) return;

                DialogModel.Message = value;

                OnPropertyChanged();
            }
        }

        public string Label
        {
            get => DialogModel.Label;

            set
            {
                if (value == DialogModel.Label) return;

                DialogModel.Label = value;

                OnPropertyChanged();
            }
        }

        public UiMessage.eType MessageType
        {
            get => DialogModel.MessageType;

            set
            {
                if (value == DialogModel.MessageType) return;

                DialogModel.MessageType = value;

                OnPropertyChanged();
            }
        }

        public MessageBoxType MessageBoxType
        {
            get => DialogModel.MessageBoxType;

            set
            {
                if (value == DialogModel.MessageBoxType) return;

                DialogModel.MessageBoxType = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only by OkCommand in the shown code, and nothing resets it, so it stays true once
        /// set; a second OK press raises no further notification.
        /// </summary>
        public bool IsOk
        {
            get => isOk;

            set
            {
                if (value == isOk) return;

                isOk = value;

                OnPropertyChanged();
            }
        }

        public bool IsCancel
        {
            get => isCancel;

            set
            {
                if (value == isCancel) return;

                isCancel = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Constant: the OK button is shown for every MessageBoxType.
        /// </summary>
        public bool IsOkVisible => true;

        /// <summary>
        /// Computed on each read, for example false for any type other than OkCancel; the
        /// MessageBoxType setter raises a notification only for MessageBoxType itself.
        /// </summary>
        public bool IsCancelVisible => MessageBoxType == MessageBoxType.OkCancel;

        #endregion

        #region Commands ----------------------------------

        /// <summary>
        /// Lazily created and cached; executing it only flips IsOk to true, and the change
        /// notification is the signal that the dialog was answered.
        /// </summary>
        public ICommand OkCommand =>
            _okCommand ?? (_okCommand = new RelayCommand(param =>
                                                             {
                                                                 IsOk = true;
                                                             }));

        /// <summary>
        /// Mirrors OkCommand for IsCancel; because the two flags are independent, both can become
        /// true if both commands run.
        /// </summary>
        public ICommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new RelayCommand(param =>
                                                                     {
                                                                         IsCancel = true;
                                                                     }));

        #endregion
    }
}
