/*
 * Lays out the backup statistics page: an item table fills the page above a 32-pixel strip that
 * holds the progress text and a single Start/Stop button. The constructor builds the layout once.
 * BindViewModel attaches the table, the label text and the button's text and command to
 * ArchiveBackupViewModel.StatisticProgress. UnbindViewModel detaches the table again.
 */
using System.Windows.Forms;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls.UiGlobals;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>Statistics page: the channels, tracks and streams with their sizes, the progress text and Start/Stop.</summary>
    public class StatisticProgressView : PageView
    {
        /// <summary>
        /// A row gets Status text only when its Status is an ArchiveBackup.TrackProgressStatus,
        /// shown by its display name; any other value leaves the cell null. The Size column reads
        /// SelectedSize.Value on every row.
        /// </summary>
        private readonly ItemTableView _table = new ItemTableView(false,
            ItemTableView.Column(Resources.ItemTableView_Server_Column, 120, x => x.Server),
            ItemTableView.Column(Resources.ItemTableView_Status_Column, 100, x => x.Status is ArchiveBackup.TrackProgressStatus ? ((ArchiveBackup.TrackProgressStatus)x.Status).ConvertToTrackStatus().FormatWith(FormaterCollection.EnumDisplayNameFormatter) : null),
            ItemTableView.Column(Resources.ItemTableView_Size_Column, 100, x => x.SelectedSize.Value.FormatWith(FormaterCollection.BinaryBytesFormatter))) { Dock = DockStyle.Fill };
        /// <summary>
        /// AutoSize is off so that, with Dock Fill, the label takes whatever width the right-docked
        /// button leaves.
        /// </summary>
        private readonly Label _progressText = new Label { Dock = DockStyle.Fill, AutoSize = false, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        private readonly Button _progress = new Button { Dock = DockStyle.Right, Width = 90 };

        public StatisticProgressView()
        {
            HeaderCaption = Resources.StatisticProgressView_Caption;
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            bottom.Controls.Add(_progressText);
            bottom.Controls.Add(_progress);
            // WinForms docks controls added later first, so the bottom strip claims its 32 pixels
            // before the table fills the rest; the button and label in the strip rely on the same
            // order.
            _panel.Controls.Add(_table);
            _panel.Controls.Add(bottom);
        }

        protected override void BindViewModel()
        {
            var viewModel = ArchiveBackupViewModel.StatisticProgress;
            _table.Table = viewModel.Table;
            ControlBindings.AddOneWayBinding(_progressText, x => x.Text, viewModel, x => x.ProgressText, x => x);
            // The caption comes from the command's Text, so one button can read Start or Stop,
            // depending on what the view model puts in ProgressCommand.
            ControlBindings.AddOneWayBinding(_progress, x => x.Text, viewModel, x => x.ProgressCommand, x => x.Text);
            ControlBindings.AddCommandBinding(_progress, viewModel, x => x.ProgressCommand);
        }

        protected override void UnbindViewModel()
        {
            // This empties the table when the page's view model goes away.
            _table.Table = null;
        }
    }
}
