using System;

namespace Garvanex.Infrastructure.Bindings.Commands
{
    /// <summary>A command of a view model that a view binds to a button.</summary>
    public interface ICommand
    {
        /// <summary>Raised when CanExecute may give another answer, so bound controls enable or disable.</summary>
        event EventHandler CanExecuteChanged;

        bool CanExecute(object parameter);

        void Execute(object parameter);

        void RaiseCanExecuteChanged();
    }
}
