/*
 * Keeps an ErrorProvider in step with a view model. Setting DataSource subscribes to its
 * PropertyChanged, and each change records the property name and reruns ShowErrors on the
 * container's thread. ShowErrors asks a ValidatableViewModel to Validate. It then sets or clears
 * the error of each public property of the source that has a matching control field in the
 * container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Controls.Helpers
{
    /// <summary>
    /// Shows the validation errors of a view model (IDataErrorInfo) beside the controls of a view:
    /// the error of a property goes to the view's control field named for it (BackupLocation to
    /// _backupLocation). A ValidatableViewModel says which errors show (its Validation): those of the
    /// properties that changed, or all.
    /// </summary>
    public class DxPropertyErrorManager : IDisposable
    {
        private readonly Control _container;
        private readonly ErrorProvider _errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        /// <summary>
        /// Names that raised PropertyChanged since the data source was set; under LiveDataError
        /// only these show errors.
        /// </summary>
        private readonly HashSet<string> _changed = new HashSet<string>();
        private object _dataSource;

        public DxPropertyErrorManager(Control container)
        {
            _container = container;
        }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                // The old source is unhooked and the set cleared first, so a replaced view model
                // no longer triggers errors and its changes don't count for the new one.
                if (_dataSource is INotifyPropertyChanged old)
                    old.PropertyChanged -= DataSource_PropertyChanged;
                _dataSource = value;
                _changed.Clear();
                if (_dataSource is INotifyPropertyChanged notifier)
                    notifier.PropertyChanged += DataSource_PropertyChanged;
                ShowErrors();
            }
        }

        public void Dispose()
        {
            DataSource = null;
            _errorProvider.Dispose();
        }

        private void DataSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change that names no property adds nothing, so under LiveDataError it shows no new
            // errors.
            if (!string.IsNullOrEmpty(e.PropertyName))
                _changed.Add(e.PropertyName);
            if (_container.InvokeRequired)
                _container.BeginInvoke(new Action(ShowErrors));
            else
                ShowErrors();
        }

        private void ShowErrors()
        {
            var errors = _dataSource as IDataErrorInfo;
            var validatable = _dataSource as ValidatableViewModel;
            // A source that is not a ValidatableViewModel shows every error, as under All.
            var validation = validatable == null ? ValidationType.All : validatable.Validation;
            if (validation != ValidationType.None)
                validatable?.Validate();
            foreach (var property in _dataSource == null ? new PropertyInfo[0] : _dataSource.GetType().GetProperties())
            {
                var control = FindControl(property.Name);
                if (control == null)
                    continue;
                // Every found control gets a value, so an error that is no longer shown is
                // cleared. For example, under LiveDataError after BackupLocation changed,
                // _backupLocation gets errors["BackupLocation"] and every other control an empty
                // text.
                var show = errors != null && (validation == ValidationType.All || (validation == ValidationType.LiveDataError && _changed.Contains(property.Name)));
                _errorProvider.SetError(control, show ? errors[property.Name] : string.Empty);
            }
        }

        private Control FindControl(string propertyName)
        {
            var name = "_" + char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1);
            // Each type up the base classes is searched with DeclaredOnly, so a private field of a
            // base view is found too. The first field with the name wins, and a field that is not
            // a Control gives null.
            for (var type = _container.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(_container) as Control;
            }
            return null;
        }
    }
}
