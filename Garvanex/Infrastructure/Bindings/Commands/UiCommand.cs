/*
 * Wraps another command and adds a button text; every call and CanExecuteChanged subscription goes
 * to the wrapped command.
 */
using System;

namespace Garvanex.Infrastructure.Bindings.Commands
{
    /// <summary>A command with the text of the button that runs it.</summary>
    public class UiCommand : ICommand
    {
        private readonly ICommand _command;

        public UiCommand(ICommand command)
        {
            _command = command;
        }

        public string Text { get; set; }

        public event EventHandler CanExecuteChanged
        {
            // Handlers attach to the wrapped command, so they run when it raises the event, with
            // whatever sender it passes.
            add { _command.CanExecuteChanged += value; }
            remove { _command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _command.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _command.Execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            _command.RaiseCanExecuteChanged();
        }
    }
}
