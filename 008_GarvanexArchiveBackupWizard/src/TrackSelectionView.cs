/*
 * Builds the track selection page: an item table fills the page above an options grid docked at
 * the bottom. The grid holds the location, the folder name with its automatic toggle, the
 * resulting destination, encryption, the portable player and the selected total. BindViewModel
 * ties these controls to ArchiveBackupViewModel.TrackSelection. Location, folder name, the
 * automatic flag and the player check are bound both ways, while the destination, encryption
 * state, player availability and both label texts only follow the view model. The encryption box
 * is bound one way and driven by its Click handler, so turning it on always goes through
 * EnableEncryption.
 */
using System.Windows.Forms;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls.Helpers;
using Garvanex.Controls.UiGlobals;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>Track selection page: the tracks and streams to check, the backup location and folder name, the password and the portable player.</summary>
    public class TrackSelectionView : PageView
    {
        /// <summary>
        /// Unlike the statistics page, this table is created with true and has no Status column.
        /// </summary>
        private readonly ItemTableView _table = new ItemTableView(true,
            ItemTableView.Column(Resources.ItemTableView_Server_Column, 120, x => x.Server),
            ItemTableView.Column(Resources.ItemTableView_Size_Column, 100, x => x.SelectedSize.Value.FormatWith(FormaterCollection.BinaryBytesFormatter))) { Dock = DockStyle.Fill };
        private readonly TextBox _backupLocation = new TextBox { Width = 300 };
        private readonly TextBox _backupFolderName = new TextBox { Width = 300 };
        private readonly CheckBox _autoBackupFolderName = new CheckBox { Text = Resources.TrackSelectionView_Automatic, AutoSize = true };
        private readonly Label _destinationFolder = new Label { AutoSize = true };
        private readonly CheckBox _encrypt = new CheckBox { Text = Resources.TrackSelectionView_Encrypt, AutoSize = true };
        private readonly CheckBox _isPlayerChecked = new CheckBox { AutoSize = true };
        private readonly Label _selectedSize = new Label { AutoSize = true };

        public TrackSelectionView()
        {
            HeaderCaption = Resources.TrackSelectionView_Caption;
            // Column 0 holds the captions, column 1 the inputs, and column 2 only the automatic
            // folder-name toggle; the rows run from 0 to 5.
            var options = new TableLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, ColumnCount = 3 };
            options.Controls.Add(new Label { Text = Resources.TrackSelectionView_Location, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            options.Controls.Add(_backupLocation, 1, 0);
            options.Controls.Add(new Label { Text = Resources.TrackSelectionView_Folder_name, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            options.Controls.Add(_backupFolderName, 1, 1);
            options.Controls.Add(_autoBackupFolderName, 2, 1);
            options.Controls.Add(new Label { Text = Resources.TrackSelectionView_Destination, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            options.Controls.Add(_destinationFolder, 1, 2);
            // Spanning columns 1 and 2 gives the destination path more width than the 300-pixel
            // text boxes.
            options.SetColumnSpan(_destinationFolder, 2);
            options.Controls.Add(_encrypt, 1, 3);
            options.Controls.Add(_isPlayerChecked, 1, 4);
            options.Controls.Add(_selectedSize, 1, 5);
            _panel.Controls.Add(_table);
            // The table is added first, so the bottom-docked grid is laid out first and the table
            // fills what remains.
            _panel.Controls.Add(options);
            _encrypt.Click += Encrypt_Click;
        }

        protected override void BindViewModel()
        {
            var viewModel = ArchiveBackupViewModel.TrackSelection;
            _table.Table = viewModel.Table;
            ControlBindings.AddBinding(_backupLocation, x => x.Text, viewModel, x => x.BackupLocation);
            ControlBindings.AddBinding(_backupFolderName, x => x.Text, viewModel, x => x.BackupFolderName);
            ControlBindings.AddBinding(_autoBackupFolderName, x => x.Checked, viewModel, x => x.AutoBackupFolderName);
            ControlBindings.AddOneWayBinding(_destinationFolder, x => x.Text, viewModel, x => x.DestinationFolder, x => x);
            // One-way on purpose: the box's own toggling must not write Encrypt; Encrypt_Click
            // decides the value.
            ControlBindings.AddOneWayBinding(_encrypt, x => x.Checked, viewModel, x => x.Encrypt, x => x);
            ControlBindings.AddBinding(_isPlayerChecked, x => x.Checked, viewModel, x => x.IsPlayerChecked);
            // The player option can only be changed when the view model reports a player as
            // available.
            ControlBindings.AddOneWayBinding(_isPlayerChecked, x => x.Enabled, viewModel, x => x.IsPlayerAvailable, x => x);
            ControlBindings.AddOneWayBinding(_isPlayerChecked, x => x.Text, viewModel, x => x.PortablePlayerSize,
                x => string.Format(Resources.TrackSelectionView_Player_Format, x.FormatWith(FormaterCollection.BinaryBytesFormatter)));
            ControlBindings.AddOneWayBinding(_selectedSize, x => x.Text, viewModel, x => x.SelectedSize,
                x => string.Format(Resources.TrackSelectionView_Selected_Format, x.FormatWith(FormaterCollection.BinaryBytesFormatter)));
            // The error manager is registered with ControlBindings, with this view model as its
            // data source.
            ControlBindings.Register(new DxPropertyErrorManager(this) { DataSource = viewModel });
        }

        protected override void UnbindViewModel()
        {
            _table.Table = null;
        }

        /// <summary>Checking asks for the password; unchecking turns encryption off.</summary>
        private void Encrypt_Click(object sender, System.EventArgs e)
        {
            // A click on a checked box turns encryption off directly; a click on an unchecked box
            // goes through EnableEncryption, which may or may not leave Encrypt true.
            var viewModel = ArchiveBackupViewModel.TrackSelection;
            if (viewModel.Encrypt)
                viewModel.Encrypt = false;
            else
                viewModel.EnableEncryption();
            // The CheckBox has already toggled itself before Click fires, so it is set back to the
            // view model's real value. For example, if EnableEncryption leaves Encrypt false, the
            // box returns to unchecked.
            _encrypt.Checked = viewModel.Encrypt;
        }
    }
}
