/*
 * Dialog shown while the connection is being re-established. The view binds its Cancel button to
 * the view model's CancelCommand. The view model listens to the connection's StateChanged event:
 * once connected with an admin session it closes with true, and once connected without one it runs
 * the cancel command, which closes with false. Both actions are posted to the synchronization
 * context captured in the constructor, and the handler is unsubscribed in OnClosed.
 */
using System;
using System.Threading;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls.Controls;
using Garvanex.Controls.Helpers;
using Garvanex.Controls.UiGlobals;
using Garvanex.Data;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;
using Garvanex.Infrastructure.Extensions;

namespace Garvanex.ArchiveBackupWizard
{
    public partial class ReconnectingView : GarvanexXtraView, IDialogView, IView
    {
        public ReconnectingView()
        {
            InitializeComponent();
            ViewModelType = typeof(ReconnectingViewModel);
        }

        private ReconnectingViewModel ReconnectingViewModel
        {
            get { return (ReconnectingViewModel)ViewModel; }
        }

        public IDialogViewModel DialogViewModel
        {
            get { return (DialogViewModel)ViewModel; }
        }

        /// <summary>
        /// The dialog has no accept button. Cancel is the only button the user can press.
        /// </summary>
        public System.Windows.Forms.IButtonControl AcceptButton
        {
            get { return null; }
        }

        public System.Windows.Forms.IButtonControl CancelButton
        {
            get { return _cancel; }
        }

        protected override void BindViewModel()
        {
            ControlBindings.AddCommandBinding(_cancel, ReconnectingViewModel.CancelCommand, BindingOptions.OneWay);
        }

        protected override void UnbindViewModel()
        {
            ControlBindings.Clear();
        }
    }

    public class ReconnectingViewModel : DialogViewModel
    {
        private readonly GarvanexConnection _connection;
        private readonly SynchronizationContext _synchronizationContext;

        public ReconnectingViewModel(GarvanexConnection connection)
        {
            Caption = Resources.ReconnectingViewModel_Caption;
            // StateChanged may be raised on another thread, so the closing work is posted back
            // through the context current when the view model was built.
            _synchronizationContext = SynchronizationContext.Current;
            _connection = connection;
            CancelCommand = new HardCommand(ExecuteCancelCommand);
            RegisterCommand(CancelCommand);
            connection.StateChanged += connection_StateChanged;
        }

        public ICommand CancelCommand { get; private set; }

        private void connection_StateChanged(object sender, EventArgs e)
        {
            // State changes that leave the connection disconnected are ignored, and the dialog
            // stays open.
            if (_connection.IsConnected)
            {
                if (_connection.DataManager.AdminSession != null)
                {
                    _synchronizationContext.Post(() => Close(true));
                }
                else
                {
                    // Being connected without an admin session counts as a failure: it goes
                    // through the cancel command and closes with false.
                    _synchronizationContext.Post(() => CancelCommand.Execute(null));
                }
            }
        }

        protected override void OnClosed(ClosedEventArgs e)
        {
            // Unsubscribing here stops a closed dialog from reacting to later connection changes
            // and stops the connection from holding a reference to it.
            _connection.StateChanged -= connection_StateChanged;
            base.OnClosed(e);
        }

        private void ExecuteCancelCommand()
        {
            base.Close(false);
        }
    }
}
