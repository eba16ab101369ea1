using System;
using System.Linq.Expressions;
using System.Reflection;
using Garvanex.Infrastructure.Bindings.Commands;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>Puts a command into a view model's command property (its setter may be private) and registers it.</summary>
    public static class CommandViewModel
    {
        public static void SetCommand<TViewModel, TCommand>(TViewModel viewModel, Expression<Func<TViewModel, TCommand>> property, TCommand command)
            where TViewModel : DialogViewModel
            where TCommand : ICommand
        {
            var member = (PropertyInfo)ReflectionHelpers.GetMember(property);
            member.SetValue(viewModel, command);
            viewModel.SetCommand(command, member.Name);
        }
    }

    public partial class DialogViewModel
    {
        /// <summary>Registers a command that was put into a property and tells the view the property changed.</summary>
        internal void SetCommand(ICommand command, string propertyName)
        {
            if (!_commands.Contains(command))
                RegisterCommand(command);
            OnPropertyChanged(propertyName);
        }
    }
}
