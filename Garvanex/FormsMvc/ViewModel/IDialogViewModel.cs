using System;
using System.ComponentModel;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.FormsMvc.ViewModel
{
    /// <summary>What the dialog host needs of a dialog's view model.</summary>
    public interface IDialogViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        string Caption { get; }

        /// <summary>Raised once, when the view model closes its dialog.</summary>
        event EventHandler<ClosedEventArgs> Closed;

        /// <summary>Raised when a validation failed and the user must be told why (the messages are in Error).</summary>
        event EventHandler ValidationErrorRaised;

        /// <summary>The user asks to close the dialog (window close button). Returns false when the view model keeps it open.</summary>
        bool RequestClose();
    }
}
