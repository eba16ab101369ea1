/*
 * Shows the summary page as a larger caption over a description that fills the rest. Both labels
 * only display text that the view model's Completed part sets.
 */
using System.Drawing;
using System.Windows.Forms;
using Garvanex.ArchiveBackupWizard.Properties;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>Completed page: how the backup ended and its summary.</summary>
    public class CompletedView : PageView
    {
        private readonly Label _caption = new Label { Dock = DockStyle.Top, Height = 32, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f) };
        private readonly Label _description = new Label { Dock = DockStyle.Fill };

        public CompletedView()
        {
            HeaderCaption = Resources.CompletedView_Caption;
            // The Fill label is added before the Top caption because WinForms docks the last added
            // control first. In the other order the description would cover the whole panel.
            _panel.Controls.Add(_description);
            _panel.Controls.Add(_caption);
        }

        protected override void BindViewModel()
        {
            var viewModel = ArchiveBackupViewModel.Completed;
            ControlBindings.AddOneWayBinding(_caption, x => x.Text, viewModel, x => x.Caption, x => x);
            ControlBindings.AddOneWayBinding(_description, x => x.Text, viewModel, x => x.Description, x => x);
        }
    }
}
