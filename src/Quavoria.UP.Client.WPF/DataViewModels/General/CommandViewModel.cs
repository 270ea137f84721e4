/*
 * Models named UI commands and groups of them. A CommandViewModel holds an id, a name, an
 * ICommand, an enabled flag and a key that it passes as the command parameter.
 * CommandViewModelCollection keeps a list of these, and assigning SelectedCommand runs the chosen
 * command at once. ExecuteCommand runs the current selection again with a parameter the caller
 * supplies.
 */
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class CommandViewModel : ViewModelBase
    {
        private bool isEnabled;
        private string name;

        public int Id { get; set; }
        public string ParentObjectKey { get; set; }
        /// <summary>
        /// Set only by constructors. The two constructors that take a command reject null, while
        /// the other two leave it null.
        /// </summary>
        public ICommand Command { get; private set; }

        public CommandViewModel()
		{
		}

		public CommandViewModel(string name, int id)
		{
			Name = name;
			Id = id;
		}


		public CommandViewModel(string name, int id, ICommand command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			Name = name;
			Id = id;
			Command = command;
		}

		public CommandViewModel(string name, int id, ICommand command, bool isEnabled, string parentObjectKey = "")
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			Name = name;
			Id = id;
			Command = command;
			IsEnabled = isEnabled;
			ParentObjectKey = parentObjectKey;
		}

		public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnPropertyChanged();
            }
        }
        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged();
            }
        }
    }

	public class CommandViewModelCollection : ViewModelBase
	{
		public readonly string Name;
		ObservableCollection<CommandViewModel> _commands = new();
		private CommandViewModel selectedCommand;

		public ObservableCollection<CommandViewModel> Commands
		{
			get => _commands;
			set
			{
				if (value == _commands) return;
				_commands = value;
			}
		}

		public CommandViewModel SelectedCommand 
		{
			get
			{
				if (selectedCommand == null)
                {
					// Bindings get a new empty placeholder rather than null. Its Command is null,
					// so ExecuteCommand does nothing while no command is selected.
					return new CommandViewModel();
                }

				return selectedCommand;
			}
			set 
			{	
				selectedCommand = value;

				// Choosing an entry runs its command with that entry's ParentObjectKey. Choosing
				// the same entry again runs it again, since the setter has no equality check.
				if (value != null && selectedCommand.Command != null)
                {
					selectedCommand.Command.Execute(selectedCommand.ParentObjectKey);
				}

				OnPropertyChanged("SelectedCommand");
			}
		}

        public CommandViewModelCollection(string name)
        {
            Name = name;
            Commands = new ObservableCollection<CommandViewModel>();
        }

        public CommandViewModelCollection(string name, ObservableCollection<CommandViewModel> commands)
		{
			Name = name;
			Commands = commands;
		}

		public void ExecuteCommand(string param)
		{
			// Passes the caller's param rather than ParentObjectKey, so the same command can get a
			// different argument here.
			if(SelectedCommand != null && SelectedCommand.Command != null)
            {
				SelectedCommand.Command.Execute(param);
			}
		}
    }
}
