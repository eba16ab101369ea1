using System;
using System.Windows.Forms;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Controls
{
    /// <summary>
    /// The form that hosts a view. For an IDialogView it shows the dialog view model's caption, takes
    /// the view's Enter and Esc buttons, shows validation errors, asks the view model before the user
    /// closes it, and closes when the view model closes, with its result.
    /// </summary>
    public class DialogViewForm : Form
    {
        private readonly IDialogViewModel _viewModel;
        private bool _closedByViewModel;
        private bool _closing;

        public DialogViewForm(Control view)
        {
            Text = view.Text;
            Icon = global::Garvanex.UiGlobals.DefaultDialogIcon;
            ShowIcon = Icon != null;
            ShowInTaskbar = Icon != null;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = view.Size;
            view.Dock = DockStyle.Fill;
            Controls.Add(view);

            var dialogView = view as IDialogView;
            if (dialogView == null)
                return;
            AcceptButton = dialogView.AcceptButton;
            CancelButton = dialogView.CancelButton;
            // The view model decides when to close, so the Esc button must not close the form by itself.
            if (CancelButton is Button cancel)
                cancel.DialogResult = DialogResult.None;
            _viewModel = dialogView.DialogViewModel;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            _viewModel.Closed += ViewModel_Closed;
            _viewModel.ValidationErrorRaised += ViewModel_ValidationErrorRaised;
            Text = _viewModel.Caption.ToUi();
        }

        /// <summary>How the view model closed the dialog; not successful when the form closed otherwise.</summary>
        public ClosedEventArgs Result { get; private set; } = new ClosedEventArgs(false);

        public void Show(FormWindowState windowState)
        {
            WindowState = windowState;
            Show();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _closing = true;
            if (_viewModel != null && !_closedByViewModel && e.CloseReason == CloseReason.UserClosing)
                e.Cancel = !_viewModel.RequestClose();
            base.OnFormClosing(e);
            _closing = !e.Cancel;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                _viewModel.Closed -= ViewModel_Closed;
                _viewModel.ValidationErrorRaised -= ViewModel_ValidationErrorRaised;
            }
            base.OnFormClosed(e);
        }

        private void ViewModel_Closed(object sender, ClosedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ViewModel_Closed(sender, e)));
                return;
            }
            Result = e;
            _closedByViewModel = true;
            DialogResult = e.IsSuccess ? DialogResult.OK : DialogResult.Cancel;
            if (!Modal && !_closing)
                Close();
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "Caption")
                return;
            if (InvokeRequired)
                BeginInvoke(new Action(() => Text = _viewModel.Caption.ToUi()));
            else
                Text = _viewModel.Caption.ToUi();
        }

        private void ViewModel_ValidationErrorRaised(object sender, EventArgs e)
        {
            DialogUtils.ShowError(_viewModel.Error);
        }
    }
}
