using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using Garvanex.Infrastructure.Bindings.Commands;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// The bindings of a view's controls to its view model: commands enable buttons and run on click,
    /// properties show in controls (and, two-way, take the control's changes back). A view model
    /// property is read again when PropertyChanged names it or names nothing (all changed). Clear
    /// removes every binding.
    /// </summary>
    public class ControlBindings
    {
        private readonly List<Action> _removers = new List<Action>();

        /// <summary>Binds a button to the command that a view model property holds; a new command in the property is followed.</summary>
        public void AddCommandBinding<TViewModel>(Control control, TViewModel viewModel, Expression<Func<TViewModel, ICommand>> command)
            where TViewModel : INotifyPropertyChanged
        {
            var name = ReflectionHelpers.GetMember(command).Name;
            var read = command.Compile();
            ICommand current = null;
            EventHandler refresh = (s, e) => Run(control, () => control.Enabled = current != null && current.CanExecute(null));
            Action follow = () =>
            {
                var next = read(viewModel);
                if (next != current)
                {
                    if (current != null)
                        current.CanExecuteChanged -= refresh;
                    current = next;
                    if (current != null)
                        current.CanExecuteChanged += refresh;
                }
                refresh(null, EventArgs.Empty);
            };
            PropertyChangedEventHandler changed = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    follow();
            };
            EventHandler click = (s, e) => current?.Execute(null);
            follow();
            viewModel.PropertyChanged += changed;
            control.Click += click;
            _removers.Add(() =>
            {
                viewModel.PropertyChanged -= changed;
                control.Click -= click;
                if (current != null)
                    current.CanExecuteChanged -= refresh;
            });
        }

        /// <summary>Binds a button to a command.</summary>
        public void AddCommandBinding(Control control, ICommand command, BindingOptions options)
        {
            EventHandler refresh = (s, e) => Run(control, () => control.Enabled = command.CanExecute(null));
            EventHandler click = (s, e) => command.Execute(null);
            refresh(null, EventArgs.Empty);
            command.CanExecuteChanged += refresh;
            control.Click += click;
            _removers.Add(() =>
            {
                command.CanExecuteChanged -= refresh;
                control.Click -= click;
            });
        }

        /// <summary>
        /// Binds a control property to a view model property. Two-way also writes the control's value
        /// back when the control raises its [Property]Changed event (TextChanged, CheckedChanged...).
        /// </summary>
        public void AddBinding<TControl, TValue, TViewModel>(TControl control, Expression<Func<TControl, TValue>> controlProperty, TViewModel viewModel, Expression<Func<TViewModel, TValue>> property, BindingOptions options = BindingOptions.TwoWay)
            where TControl : Control
            where TViewModel : INotifyPropertyChanged
        {
            AddOneWayBinding(control, controlProperty, viewModel, property, x => x);
            if (options != BindingOptions.TwoWay)
                return;
            var controlMember = (PropertyInfo)ReflectionHelpers.GetMember(controlProperty);
            var member = (PropertyInfo)ReflectionHelpers.GetMember(property);
            var changedEvent = typeof(TControl).GetEvent(controlMember.Name + "Changed");
            EventHandler write = (s, e) =>
            {
                var value = (TValue)controlMember.GetValue(control);
                if (!Equals(member.GetValue(viewModel), value))
                    member.SetValue(viewModel, value);
            };
            changedEvent.AddEventHandler(control, write);
            _removers.Add(() => changedEvent.RemoveEventHandler(control, write));
        }

        /// <summary>Shows a view model property, through a converter, in a control property.</summary>
        public void AddOneWayBinding<TControl, TControlValue, TViewModel, TValue>(TControl control, Expression<Func<TControl, TControlValue>> controlProperty, TViewModel viewModel, Expression<Func<TViewModel, TValue>> property, Func<TValue, TControlValue> converter)
            where TControl : Control
            where TViewModel : INotifyPropertyChanged
        {
            var controlMember = (PropertyInfo)ReflectionHelpers.GetMember(controlProperty);
            var name = ReflectionHelpers.GetMember(property).Name;
            var read = property.Compile();
            Action show = () =>
            {
                var value = converter(read(viewModel));
                if (!Equals(controlMember.GetValue(control), value))
                    controlMember.SetValue(control, value);
            };
            PropertyChangedEventHandler changed = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    Run(control, show);
            };
            show();
            viewModel.PropertyChanged += changed;
            _removers.Add(() => viewModel.PropertyChanged -= changed);
        }

        /// <summary>Keeps a helper of the bindings (an error manager...) until Clear, which disposes it.</summary>
        public void Register(IDisposable item)
        {
            _removers.Add(item.Dispose);
        }

        /// <summary>Removes every binding.</summary>
        public void Clear()
        {
            foreach (var remove in _removers)
                remove();
            _removers.Clear();
        }

        /// <summary>Runs a control update on the control's thread.</summary>
        private static void Run(Control control, Action action)
        {
            if (control.IsDisposed)
                return;
            if (control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }
}
