/*
 * Wraps a command-box model in the dialog view-model behaviour and exposes the commands it offers.
 * A null collection is skipped, which leaves the get-only CommandCollection null, because only the
 * constructor can assign it.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.DataViewModels.General;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class CommandBoxViewModel : DialogViewModel
    {
        protected CommandBoxModel CmdBoxModel => (CommandBoxModel)DialogModel;

        public CommandBoxViewModel(CommandBoxModel cmdBoxModel, CommandActionCollection commandCollection) : base(cmdBoxModel)
        {
            if (commandCollection != null)
                CommandCollection = commandCollection;
        }

        public CommandActionCollection CommandCollection { get; }
    }
}
