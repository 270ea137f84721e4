/*
 * Builds and shows modal message-style dialogs. Each Create method reads optional entries from a
 * SortedList of arguments, using defaults for missing keys, and wraps them in the matching model
 * and view model. It then binds that view model as the view's DataContext and blocks in
 * ShowDialog. The last view model is kept, so after a Create call returns, IsOk and IsCancel
 * reflect what the user chose in the most recent dialog.
 */
using System.Collections.Generic;
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.View;
using Quavoria.UP.Client.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Implementation of IWindowFactory Interface 
    /// </summary>
    public class MessageWindowFactory : IWindowFactory
    {
        /// <summary>
        /// Null until the first Create call, so reading IsOk or IsCancel before then throws
        /// NullReferenceException.
        /// </summary>
        private DialogViewModel dialogViewModel;
        
        public bool IsOk
        {
            get => dialogViewModel.IsOk;
            set => dialogViewModel.IsOk = value;
        }

        public bool IsCancel
        {
            get => dialogViewModel.IsCancel;
            set => dialogViewModel.IsCancel = value;
        }

        public void CreateNewWindow(SortedList<string, object> arguments)
        {
            // Missing keys fall back to empty text, UiReject and an OK button. A key that is
            // present with a null value throws when ToString is called.
            string msg = arguments.ContainsKey("Msg") ? arguments["Msg"].ToString() : "";
            string label = arguments.ContainsKey("Label") ? arguments["Label"].ToString() : "";
            // A MsgType entry must hold a UiMessage.eType, and likewise MsgBoxType a
            // MessageBoxType; otherwise the unboxing cast throws InvalidCastException.
            UiMessage.eType msgType = arguments.ContainsKey("MsgType") ? (UiMessage.eType)arguments["MsgType"] : UiMessage.eType.UiReject;
            MessageBoxType msgBoxType = arguments.ContainsKey("MsgBoxType") ? (MessageBoxType)arguments["MsgBoxType"] : MessageBoxType.Ok;
            // Only this dialog takes a Link, which stays null when absent.
            string link = arguments.ContainsKey("Link") ? arguments["Link"].ToString() : null;
            dialogViewModel = new MessageBoxViewModel(
                                new MessageBoxModel(msg, label, msgType, msgBoxType, link));

            var view = new MessageBoxView();
            //Set the View's DataContext
            view.DataContext = dialogViewModel;
            //Show the window
            view.ShowDialog();
        }

        /// <summary>
        /// Same argument handling as CreateNewWindow without Link; the command actions are handed
        /// to CommandBoxViewModel.
        /// </summary>
        public void CreateCommandWindow(SortedList<string, object> arguments, CommandActionCollection commandCollection)
        {
            string msg = arguments.ContainsKey("Msg") ? arguments["Msg"].ToString() : "";
            string label = arguments.ContainsKey("Label") ? arguments["Label"].ToString() : "";
            UiMessage.eType msgType = arguments.ContainsKey("MsgType") ? (UiMessage.eType)arguments["MsgType"] : UiMessage.eType.UiReject;
            MessageBoxType msgBoxType = arguments.ContainsKey("MsgBoxType") ? (MessageBoxType)arguments["MsgBoxType"] : MessageBoxType.Ok;
            
            dialogViewModel = new CommandBoxViewModel(new CommandBoxModel(msg, label, msgType, msgBoxType), commandCollection);

            var view = new CommandBoxView();
            //Set the View's DataContext
            view.DataContext = dialogViewModel;
            //Show the window
            view.ShowDialog();
        }

        public bool CreateNewFeaturesWindow(SortedList<string, object> arguments, FeaturesCollection featuresCollection)
        {
            string msg = arguments.ContainsKey("Msg") ? arguments["Msg"].ToString() : "";
            string label = arguments.ContainsKey("Label") ? arguments["Label"].ToString() : "";
            UiMessage.eType msgType = arguments.ContainsKey("MsgType") ? (UiMessage.eType)arguments["MsgType"] : UiMessage.eType.UiReject;
            MessageBoxType msgBoxType = arguments.ContainsKey("MsgBoxType") ? (MessageBoxType)arguments["MsgBoxType"] : MessageBoxType.Ok;

            dialogViewModel = new FeaturesBoxViewModel(new FeaturesBoxModel(msg, label, msgType, msgBoxType), featuresCollection);

            var view = new FeaturesBoxView();
            view.DataContext = dialogViewModel;
            view.ShowDialog();
            // Read after the dialog has closed: returns false when the view model's NoShow is set,
            // true otherwise.
            return !((FeaturesBoxViewModel)dialogViewModel).NoShow;
        }


        public void CreateFavoritesWindow(SortedList<string, object> arguments, List<FavoritesThematicViewModel> favorites)
        {
            string msg = arguments.ContainsKey("Msg") ? arguments["Msg"].ToString() : "";
            string label = arguments.ContainsKey("Label") ? arguments["Label"].ToString() : "";
            UiMessage.eType msgType = arguments.ContainsKey("MsgType") ? (UiMessage.eType)arguments["MsgType"] : UiMessage.eType.UiReject;
            // The favorites dialog defaults to OK/Cancel buttons, whereas the other dialogs default
            // to OK.
            MessageBoxType msgBoxType = arguments.ContainsKey("MsgBoxType") ? (MessageBoxType)arguments["MsgBoxType"] : MessageBoxType.OkCancel;

            // favorites may be null, in which case FavoritesBoxViewModel leaves its Favorites list
            // null.
            dialogViewModel = new GeneralViewModels.FavoritesBoxViewModel(new FavoritesBoxModel(msg, label, msgType, msgBoxType), favorites);

            var view = new FavoritesBoxView();
            view.DataContext = dialogViewModel;
            view.ShowDialog();
        }

        
    }
}
