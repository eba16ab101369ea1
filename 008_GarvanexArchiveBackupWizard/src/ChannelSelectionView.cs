/*
 * Builds the channel selection page: the checkable item table fills the page, and a row with the
 * start and end pickers sits below it. Binding gives the table the view model's ItemTable and ties
 * both pickers to the view model's date properties. It also registers an error manager that shows
 * the view model's validation errors, such as an end that is not after the start.
 */
using System.Windows.Forms;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls.Helpers;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>Channel selection page: the channels under their folders to check, and the time range.</summary>
    public class ChannelSelectionView : PageView
    {
        private readonly ItemTableView _table = new ItemTableView(true) { Dock = DockStyle.Fill };
        /// <summary>
        /// The custom format shows only minutes, so any seconds in a value are not visible.
        /// </summary>
        private readonly DateTimePicker _startDateTime = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Width = 150 };
        private readonly DateTimePicker _endDateTime = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Width = 150 };

        public ChannelSelectionView()
        {
            HeaderCaption = Resources.ChannelSelectionView_Caption;
            var range = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            range.Controls.Add(new Label { Text = Resources.ChannelSelectionView_From, AutoSize = true, Anchor = AnchorStyles.Left });
            range.Controls.Add(_startDateTime);
            range.Controls.Add(new Label { Text = Resources.ChannelSelectionView_To, AutoSize = true, Anchor = AnchorStyles.Left });
            range.Controls.Add(_endDateTime);
            _panel.Controls.Add(_table);
            // Because it is added after the table, the range row is docked first and keeps the
            // bottom edge.
            _panel.Controls.Add(range);
        }

        protected override void BindViewModel()
        {
            var viewModel = ArchiveBackupViewModel.ChannelSelection;
            _table.Table = viewModel.Table;
            ControlBindings.AddBinding(_startDateTime, x => x.Value, viewModel.StartDateTime, x => x.ValueT);
            ControlBindings.AddBinding(_endDateTime, x => x.Value, viewModel.EndDateTime, x => x.ValueT);
            ControlBindings.Register(new DxPropertyErrorManager(this) { DataSource = viewModel });
        }

        protected override void UnbindViewModel()
        {
            _table.Table = null;
        }
    }
}
