/*
 * Adds an optional hyperlink to a dialog view model over a MessageBoxModel. The hyperlink command
 * opens the link through Windows Explorer and then sets IsOk.
 */
using System.Diagnostics;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Windows.Input;

using Quavoria.Project;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class MessageBoxViewModel : DialogViewModel
    {

        #region Protected Properties

        protected MessageBoxModel MsgBoxModel
        {
            get { return (MessageBoxModel)DialogModel; }
        }

        #endregion Protected Properties

        #region Private Fields
        private RelayCommand _hyperlinkCommand; 
        #endregion Private Fields

        #region Public Constructors

        public MessageBoxViewModel(MessageBoxModel messageBoxModel) : base(messageBoxModel)
        {
        }

        #endregion Public Constructors

        #region Public Properties

        public string Hyperlink
        {
            get { return MsgBoxModel.Hyperlink; }
            set
            {
                if (value == MsgBoxModel.Hyperlink) { return; }
                MsgBoxModel.Hyperlink = value;
                OnPropertyChanged(nameof(Hyperlink), false);
            }
        }

        public ICommand HyperlinkCommand
        {
            get
            {
                return _hyperlinkCommand ??
                    (_hyperlinkCommand = new RelayCommand(param => this.HyperlinkClicked()));
            }
        }

        private void HyperlinkClicked()
        {
            // A null link makes the command do nothing, and IsOk stays unchanged.
            if (this.Hyperlink != null)
            {
                Process p = new Process();
                p.StartInfo.FileName = @"C:\Windows\explorer.exe";
                // Embedded double quotes are removed and the whole link is wrapped in one pair, so
                // it reaches Explorer as a single argument: a"b becomes "ab".
                p.StartInfo.Arguments = "\"" + Hyperlink.Replace("\"", string.Empty) + "\"";
                p.Start();
                // IsOk is set only after the process has been started.
                IsOk = true;

            }
           
        }
        #endregion Public Properties        
    }
}
