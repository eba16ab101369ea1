/*
 * Shows the download page: a table of the items with size and progress columns, and a progress bar
 * with its text at the bottom. All of it follows the view model's DownloadProgress part one way.
 * The table is attached when the page binds and detached when it unbinds.
 */
using System;
using System.Windows.Forms;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls.UiGlobals;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>Download page: the channels, tracks, streams and files with their progress, the overall progress and its text.</summary>
    public class DownloadProgressView : PageView
    {
        /// <summary>
        /// The progress cell rounds to whole percents, so 42.6 shows as "43%". An item with no
        /// progress value gets an empty cell.
        /// </summary>
        private readonly ItemTableView _table = new ItemTableView(false,
            ItemTableView.Column(Resources.ItemTableView_Size_Column, 100, x => x.SelectedSize.Value.FormatWith(FormaterCollection.BinaryBytesFormatter)),
            ItemTableView.Column(Resources.ItemTableView_Progress_Column, 80, x => x.Progress.HasValue ? string.Format("{0:0}%", x.Progress) : null)) { Dock = DockStyle.Fill };
        /// <summary>
        /// A maximum of 1000 lets the bar move in tenths of a percent.
        /// </summary>
        private readonly ProgressBar _progress = new ProgressBar { Dock = DockStyle.Bottom, Maximum = 1000, Height = 20 };
        private readonly Label _progressText = new Label { Dock = DockStyle.Bottom, Height = 24, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };

        public DownloadProgressView()
        {
            HeaderCaption = Resources.DownloadProgressView_Caption;
            _panel.Controls.Add(_table);
            // The bar is added last so it docks at the very bottom, with the text just above it
            // and the table filling what is left.
            _panel.Controls.Add(_progressText);
            _panel.Controls.Add(_progress);
        }

        protected override void BindViewModel()
        {
            var viewModel = ArchiveBackupViewModel.DownloadProgress;
            _table.Table = viewModel.Table;
            // The percent is clamped to 0..100 and scaled by ten to stay within the bar's range:
            // 42.57 gives 426, 120 gives 1000, and -5 gives 0.
            ControlBindings.AddOneWayBinding(_progress, x => x.Value, viewModel, x => x.Progress, x => (int)Math.Round(Math.Max(0, Math.Min(100, x)) * 10));
            ControlBindings.AddOneWayBinding(_progressText, x => x.Text, viewModel, x => x.ProgressText, x => x);
        }

        protected override void UnbindViewModel()
        {
            // Clearing the table unsubscribes the list from the table's changes, so a page that is
            // not shown is no longer refilled.
            _table.Table = null;
        }
    }
}
