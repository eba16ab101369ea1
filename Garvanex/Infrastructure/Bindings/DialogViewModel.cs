using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings.Commands;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// The view model of a dialog: its caption, its commands, its validation rules and how it closes.
    /// Properties set through SetProperty2 raise PropertyChanged; UpdateState tells the view that any
    /// property and any command's state may have changed (PropertyChanged with an empty name).
    /// </summary>
    public partial class DialogViewModel : IDialogViewModel
    {
        private readonly List<ICommand> _commands = new List<ICommand>();
        private readonly List<ValidationRule> _rules = new List<ValidationRule>();
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private string _caption;
        private bool _isClosed;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ClosedEventArgs> Closed;

        public event EventHandler ValidationErrorRaised;

        public string Caption
        {
            get { return _caption; }
            set { SetProperty2(ref _caption, value, "Caption"); }
        }

        /// <summary>The messages of the rules that failed the last Validate, one a line; empty when all passed.</summary>
        public string Error
        {
            get { return string.Join(Environment.NewLine, _errors.Values.Distinct()); }
        }

        public string this[string columnName]
        {
            get
            {
                string message;
                return columnName != null && _errors.TryGetValue(columnName, out message) ? message : string.Empty;
            }
        }

        /// <summary>Checks every rule; the failed ones give Error and the per-property messages.</summary>
        public bool Validate()
        {
            _errors.Clear();
            foreach (var rule in _rules)
            {
                var message = rule.Check();
                if (message != null && !_errors.ContainsKey(rule.PropertyName))
                    _errors.Add(rule.PropertyName, message);
            }
            return _errors.Count == 0;
        }

        /// <summary>Re-evaluates every registered command and tells bound views to read every property again.</summary>
        public void UpdateState()
        {
            foreach (var command in _commands.ToArray())
                command.RaiseCanExecuteChanged();
            OnPropertyChanged(string.Empty);
        }

        public bool RequestClose()
        {
            if (_isClosed)
                return true;
            var e = new ClosingEventArgs();
            OnRequestClose(e);
            if (e.Cancel)
                return false;
            Close(false);
            return true;
        }

        /// <summary>A rule for a property: valid when isValid holds for the value that value() gives; message() tells why not.</summary>
        protected void AddValidationRule<TProperty, TValue>(Expression<Func<TProperty>> property, Func<TValue> value, Func<TValue, bool> isValid, Func<TValue, string> message)
        {
            _rules.Add(new ValidationRule(ReflectionHelpers.GetMember(property).Name, () =>
            {
                var current = value();
                return isValid(current) ? null : message(current) ?? string.Empty;
            }));
        }

        /// <summary>Closes the dialog: success means OK, otherwise cancelled. Only the first call counts.</summary>
        protected void Close(bool isSuccess)
        {
            if (_isClosed)
                return;
            _isClosed = true;
            OnClosed(new ClosedEventArgs(isSuccess));
        }

        protected virtual void OnClosed(ClosedEventArgs e)
        {
            Closed?.Invoke(this, e);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Decides whether the user may close the dialog; set e.Cancel to keep it open.</summary>
        protected virtual void OnRequestClose(ClosingEventArgs e)
        {
        }

        /// <summary>Tells the view that the last Validate failed, so it shows the messages of Error.</summary>
        protected void RaiseValidationError()
        {
            ValidationErrorRaised?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Lets a closed view model close a dialog again (for one that shows its dialog more than once).</summary>
        protected void Reopen()
        {
            _isClosed = false;
        }

        /// <summary>Adds a command whose state UpdateState re-evaluates.</summary>
        protected void RegisterCommand(ICommand command)
        {
            _commands.Add(command);
        }

        /// <summary>Sets a field; when the value changes it raises PropertyChanged and updates the state. Returns whether it changed.</summary>
        protected bool SetProperty2<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            UpdateState();
            return true;
        }

        private sealed class ValidationRule
        {
            private readonly Func<string> _check;

            public ValidationRule(string propertyName, Func<string> check)
            {
                PropertyName = propertyName;
                _check = check;
            }

            public string PropertyName { get; }

            /// <summary>Null when the rule holds, else its message.</summary>
            public string Check()
            {
                return _check();
            }
        }
    }
}
