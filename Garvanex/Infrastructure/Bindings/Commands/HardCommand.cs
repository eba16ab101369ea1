using System;

namespace Garvanex.Infrastructure.Bindings.Commands
{
    /// <summary>
    /// A command made of an action and an optional check. Without a check it can always run.
    /// Execute does nothing while the check says no.
    /// </summary>
    public class HardCommand : ICommand
    {
        private readonly Func<bool> _canExecute;
        private readonly Action _execute;

        public HardCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
