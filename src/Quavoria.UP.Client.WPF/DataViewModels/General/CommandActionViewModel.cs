using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    /// <summary>
    /// One menu entry that runs a stored action with stored parameters when its command runs.
    /// </summary>
    public class CommandActionViewModel : ViewModelBase
    {
        private RelayCommand command;

        public int Id { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Creates the command on first read and reuses it afterwards. The command parameter is
        /// ignored, and the stored parameters are passed instead.
        /// </summary>
        public ICommand Command
        {
            get
            {
                if (command == null)
                {
                    command = new RelayCommand(param =>
                    {
                        InvokeAction();
                    });
                }

                return command;
            }
        }

        private Action<SortedList<string, object>> action;
        private SortedList<string, object> parameters;

        /// <summary>
        /// The parameterless constructor leaves action unset, so its command does nothing.
        /// </summary>
        public CommandActionViewModel()
        {
        }

        public CommandActionViewModel(int id, string name, string label, Action<SortedList<string, object>> action, SortedList<string, object> parameters)
        {
            Id = id;
            Name = name;
            Label = label;

            this.action = action;
            this.parameters = parameters;
        }

        private void InvokeAction() 
        {
            action?.Invoke(parameters);
        }
    }

    /// <summary>
    /// Holds a named list of action entries. Setting SelectedCommand runs the selected entry's
    /// command at once.
    /// </summary>
    public class CommandActionCollection : ViewModelBase
    {
        public readonly string Name;
        ObservableCollection<CommandActionViewModel> _commands = new();
        private CommandActionViewModel selectedCommand;

        public ObservableCollection<CommandActionViewModel> Commands
        {
            get => _commands;
            set
            {
                if (value == _commands) return;
                _commands = value;
            }
        }

        /// <summary>
        /// When nothing is selected, the getter returns a new empty CommandActionViewModel rather
        /// than null, so bindings always have an object. That placeholder's command does nothing.
        /// </summary>
        public CommandActionViewModel SelectedCommand
        {
            get
            {
                if (selectedCommand == null)
                {
                    return new CommandActionViewModel();
                }

                return selectedCommand;
            }
            set
            {
                selectedCommand = value;

                // Selecting null, or an entry without a command, only clears or changes the
                // selection.
                if (value != null && selectedCommand.Command != null)
                {
                    // The entry runs with its stored parameters. Selecting the same entry again
                    // runs it again, since there is no equality check.
                    selectedCommand.Command.Execute(null);
                }

                OnPropertyChanged("SelectedCommand");
            }
        }

        public CommandActionCollection(string name)
        {
            Name = name;
            Commands = new ObservableCollection<CommandActionViewModel>();
        }

        public CommandActionCollection(string name, ObservableCollection<CommandActionViewModel> commands)
        {
            Name = name;
            Commands = commands;
        }
        /// <summary>
        /// Runs the current selection again. Its command ignores the caller-given parameter.
        /// </summary>
        public void ExecuteCommand(string param)
        {
            if(SelectedCommand != null && SelectedCommand.Command != null)
            {
                SelectedCommand.Command.Execute(param);
            }
        }

        /// <summary>
        /// Id is the key here. An entry whose Id is already present is ignored.
        /// </summary>
        public void AddCommand(CommandActionViewModel command)
        {
            if (!Commands.Any(i => i.Id == command.Id))
            {
                Commands.Add(command);
            }
        }
    }
}
