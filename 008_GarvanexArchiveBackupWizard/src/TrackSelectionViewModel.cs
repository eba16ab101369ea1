/*
 * Drives the wizard page where the user picks which channels, tracks and streams of an archive
 * session go into a backup, where the backup is written and whether it is encrypted. Enter
 * rebuilds the item table from the session's progress through UpdateItems and may generate a
 * folder name from the channel titles selected on the channel page. Edits to the location and
 * folder name go through UpdateDestinationFolder, which sets the error strings that the validation
 * rules read and derives DestinationFolder. Save validates again, copies everything onto the
 * wizard session and stores the paths in settings. The Updating event is forwarded to the wizard's
 * UpdateState.
 */
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Validation;
using Garvanex.Shell.Helpers;
using Garvanex.Views.Passwords;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>
    /// Track selection page control view model
    /// </summary>
    public class TrackSelectionViewModel : ValidatableViewModel, IUpdate
    {
        /// <summary>
        /// Selection model built from the session's folders; SelectedSize, UpdateItems and Save all
        /// read it.
        /// </summary>
        private readonly Data _data;
        private readonly SetPasswordDialogViewModel _passVm;
        /// <summary>
        /// Channels, tracks and streams that already have table rows; an object gets its rows only
        /// the first time it is met, one under each of its parent rows.
        /// </summary>
        private readonly ISet<DataObject> _uniqueItems = new HashSet<DataObject>();
        /// <summary>
        /// Folder rows already in the table, also passed to Utils.GetNewFolders, so a folder shared
        /// by several channels is added only once.
        /// </summary>
        private readonly HashSet<BaseTableItem> _usedFolderItems = new HashSet<BaseTableItem>();
        private readonly ArchiveBackupViewModel _wizard;
        /// <summary>
        /// Stays true until the user sets a folder name; while true, Enter replaces the name with a
        /// generated one.
        /// </summary>
        private bool _autoBackupFolderName = true;
        private string _backupFolderName;
        /// <summary>
        /// Cached error texts that the validation rules report; null means the field is valid.
        /// </summary>
        private string _backupFolderNameError;
        private string _backupLocation = Settings.Default.BackupLocation;
        private string _backupLocationError;
        private string _destinationFolderError;
        private bool _encrypt;
        private List<FolderItem> _folderItems;
        private bool _isPlayerChecked;

        public TrackSelectionViewModel(ArchiveBackupViewModel wizard)
        {
            Validation = ValidationType.All;
            _wizard = wizard;
            _data = new Data();
            // Folders are created from the session before any other member reads _data.
            _data.CreateFolders(wizard.Session);

            this.RegisterSubModel(StartDateTime = new DateTimeProperty(), () => StartDateTime);
            this.RegisterSubModel(EndDateTime = new DateTimeProperty(), () => EndDateTime);

            // Session times are converted from server time to UI time for display.
            StartDateTime.Value = ConversionHelpers.FromServerToUiTime(_wizard.Session.StartTime);
            EndDateTime.Value = ConversionHelpers.FromServerToUiTime(_wizard.Session.EndTime);

            Table = new ItemTable();

            Updating += TrackSelectionViewModel_Updating;

            // These rules only read the cached errors, so a bad path is reported only after
            // UpdateDestinationFolder has run.
            AddValidationRule(() => BackupLocation, () => this, x => _backupLocationError == null, x => _backupLocationError);
            AddValidationRule(() => BackupFolderName, () => this, x => _backupFolderNameError == null,
                x => _backupFolderNameError);

            // A size of zero or less makes IsPlayerAvailable false.
            PortablePlayerSize = _wizard.Session.CalculatePortablePlayerSize();

            _passVm = new SetPasswordDialogViewModel
            {
                ExistingPass = { IsApplicable = false },
                Hint = { MaxLength = 80 },
                Caption = Garvanex.Properties.Resources.TrackSelectionViewModel_Set_password,
                Heading = Garvanex.Properties.Resources.TrackSelectionViewModel_Set_password,
                Description = { IsApplicable = false },
                Pass1 =
                {
                    Description = Garvanex.Properties.Resources.TrackSelectionViewModel_Set_Password_description
                },
            };
            // A null or empty first password fails validation in the dialog.
            _passVm.Pass1.AddValidationRule(() => _passVm.Pass1.Value, () => _passVm.Pass1.ValueT, x => !string.IsNullOrEmpty(x),
                x => Garvanex.Properties.Resources.TrackSelectionViewModel_Password_cannot_be_empty);
        }

        [NotifyPropertyChanged(false)]
        public bool AutoBackupFolderName
        {
            get { return _autoBackupFolderName; }
            set
            {
                _autoBackupFolderName = value;
                Update();
            }
        }

        [NotifyPropertyChanged(false)]
        public string BackupFolderName
        {
            get { return _backupFolderName; }
            set
            {
                // SetField returns true only when the value actually changed, so assigning the
                // same name leaves automatic naming as it is.
                if (PropertyChangedNotifier.SetField(ref _backupFolderName, value))
                {
                    // This also runs when GenerateFolderName assigns a new name, which then
                    // switches automatic naming back on.
                    AutoBackupFolderName = false;
                }
                // The destination is recomputed on every assignment, even when the name did not
                // change.
                UpdateDestinationFolder();
                Update();
            }
        }

        [NotifyPropertyChanged(false)]
        public string BackupLocation
        {
            get { return _backupLocation; }
            set
            {
                PropertyChangedNotifier.SetField(ref _backupLocation, value);
                UpdateDestinationFolder();
                Update();
            }
        }

        [NotifyPropertyChanged(false)]
        public string DestinationFolder { get; private set; }

        [NotifyPropertyChanged(false)]
        public bool Encrypt
        {
            get { return _encrypt; }
            set { SetField2(ref _encrypt, value); }
        }

        public DateTimeProperty EndDateTime { get; private set; }

        [NotifyPropertyChanged(false)]
        public bool IsPlayerAvailable
        {
            get { return PortablePlayerSize > 0; }
        }

        [NotifyPropertyChanged(false)]
        public bool IsPlayerChecked
        {
            get { return _isPlayerChecked; }
            set { SetField2(ref _isPlayerChecked, value); }
        }

        [NotifyPropertyChanged(false)]
        public long PortablePlayerSize { get; private set; }

        [NotifyPropertyChanged(false)]
        public ulong SelectedSize
        {
            get { return _data.SelectedSize; }
        }

        public DateTimeProperty StartDateTime { get; private set; }

        /// <summary>
        /// Archive table
        /// </summary>
        public ItemTable Table { get; private set; }

        /// <summary>
        /// The argument is not used: totals are recalculated across all of _data, then validation
        /// state and the table are refreshed.
        /// </summary>
        public void Update(DataObject o)
        {
            _data.Recalcualte();

            UpdateState();

            Table.Refresh();
        }

        /// <summary>
        /// A channel is checkable if any stream of any of its tracks has data, and a track if any
        /// of its streams has data; a channel whose streams all report a TotalSize of 0 returns
        /// false.
        /// </summary>
        public bool CanCheck(DataObject o)
        {
            var objChannel = o as Channel;
            if (objChannel != null)
            {
                return
                    objChannel.Tracks.Any(
                        t => t.Streams.Any(s => (s.TotalSize > 0)));
            }
            var track = o as Track;
            if (track != null)
            {
                return track.Streams.Any(x => (x.TotalSize > 0));
            }
            var stream = o as Stream;
            if (stream != null)
            {
                return (stream.TotalSize > 0);
            }
            // Objects that are not a channel, track or stream can always be checked.
            return true;
        }

        public bool CanGoForward()
        {
            // A valid page with nothing selected still blocks moving forward.
            return IsValid && SelectedSize > 0;
        }

        public void EnableEncryption()
        {
            // refresh password validation
            _passVm.UpdateState();

            var view = new SetPasswordView { ViewModel = _passVm };
            var result = DialogUtils.ShowDialogView(view, null);
            // Encrypt follows the dialog result, so cancelling turns encryption off even if it was
            // on.
            Encrypt = result.IsSuccess;
        }

        public void Enter()
        {
            // Table rows, the uniqueness set and the data are cleared together so UpdateItems
            // rebuilds them consistently.
            Table.Items.Clear();
            _uniqueItems.Clear();
            _data.Reset();

            // Progress is refreshed first because UpdateItems reads Session.Progress.
            _wizard.Session.UpdateProgress();

            _folderItems = new List<FolderItem>();
            _usedFolderItems.Clear();

            UpdateItems(_wizard.Session.Progress);

            // A name the user typed is kept when the page is entered again.
            if (AutoBackupFolderName)
            {
                GenerateFolderName();
            }

            // Runs even when the name is kept, because the target directory may have gained
            // contents since the last check.
            UpdateDestinationFolder();

            Update();
        }

        public void Exit()
        {
        }

        public string ReplaceInvalidChars(string filename)
        {
            // Each invalid character becomes "_", and a run of them gives one "_" each: "a::b"
            // splits into "a", "", "b" and joins to "a__b".
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }

        public bool Save()
        {
            // Checked again here because the target directory may have been filled since the last
            // edit.
            UpdateDestinationFolder();
            if (!Validate())
            {
                return false;
            }

            _wizard.Session.ExportFolder = DestinationFolder;
            _wizard.Session.UpdateSelection(_data);
            _wizard.Session.IncludePortablePlayer = _isPlayerChecked;
            // Without encryption the password and hint are set to null, so a password entered
            // earlier is not left on the session.
            if (Encrypt)
            {
                _wizard.Session.ArchivePassword = _passVm.Pass1.ValueT;
                _wizard.Session.ArchivePasswordHint = _passVm.Hint.ValueT;
            }
            else
            {
                _wizard.Session.ArchivePassword = null;
                _wizard.Session.ArchivePasswordHint = null;
            }

            // Save settings
            Settings.Default.ExportFolder = _wizard.Session.ExportFolder;
            Settings.Default.BackupLocation = BackupLocation;
            Settings.Default.Save();

            _wizard.Session.UpdateProgress();
            return true;
        }

        private void GenerateFolderName()
        {
            // Only selected top-level channel rows from the channel page count, ordered by title.
            var channelNames =
                _wizard.ChannelSelection.Table.Items.Where(x => x.ItemType == ItemType.Channel)
                       .Where(x => x.IsSelected && x.ParentId == null)
                       .OrderBy(x => x.Title)
                       .ToList();
            string channelNamePart;
            // No channels gives "export", one or two give their titles, and three or more give the
            // first two followed by ",...", as in "A, B,...".
            switch (channelNames.Count)
            {
                case 0:
                    channelNamePart = "export";
                    break;
                case 1:
                    channelNamePart = channelNames[0].Title;
                    break;
                case 2:
                    channelNamePart = string.Format("{0}, {1}", channelNames[0].Title, channelNames[1].Title);
                    break;
                default:
                    channelNamePart = string.Format("{0}, {1},...", channelNames[0].Title, channelNames[1].Title);
                    break;
            }
            // A space and the current local time as yyyy-MM-dd HH-mm are appended; hyphens are
            // used in the time so it contains no colons.
            var folder = string.Format("{0} {1:yyyy-MM-dd HH-mm}", channelNamePart, DateTime.Now);
            // Characters in channel titles that are invalid in file names, such as slashes, become
            // underscores.
            folder = ReplaceInvalidChars(folder);
            BackupFolderName = folder;
            // The setter above turned automatic naming off, so it is switched back on here.
            AutoBackupFolderName = true;
        }

        private void TrackSelectionViewModel_Updating(object sender, EventArgs e)
        {
            _wizard.UpdateState();
        }

        private void UpdateDestinationFolder()
        {
            try
            {
                // The location is accepted if it is either a valid UNC path or a valid local path.
                _backupLocationError = ValidationHelpers.IsValidUncPath(BackupLocation) ||
                                       ValidationHelpers.IsValidLocalPath(BackupLocation)
                    ? null
                    : Resources.GenericValidation_Field_NotValidPath_ErrorFormat;

                // A null name counts as empty, and a single leading backslash is dropped, so
                // "\Backups" is checked as the relative path "Backups".
                var temp = BackupFolderName ?? "";
                if (temp.StartsWith("\\"))
                {
                    temp = temp.Substring(1, temp.Length - 1);
                }
                // An empty folder name is allowed, which makes the destination the backup location
                // itself.
                _backupFolderNameError = string.IsNullOrEmpty(temp) || ValidationHelpers.IsValidRelativePath(temp)
                    ? null
                    : Resources.GenericValidation_Field_NotValidPath_ErrorFormat;

                if (_backupLocationError == null && _backupFolderNameError == null)
                {
                    DestinationFolder = Path.Combine(BackupLocation, temp);
                    try
                    {
                        // A missing directory is accepted; an existing directory with any file or
                        // subdirectory is rejected.
                        if (Directory.Exists(DestinationFolder) && Directory.EnumerateFileSystemEntries(DestinationFolder).Any())
                        {
                            _backupFolderNameError = string.Format(Resources.TrackSelectionPageView_Directory_is_not_empty_format, DestinationFolder);
                        }
                    }
                    catch (Exception exception)
                    {
                        // something bad, e.g. UNC path with problems
                        DestinationFolder = null;
                        // File system errors, such as an unreachable share, become the folder name
                        // error and clear the destination.
                        _backupFolderNameError = exception.Message;
                    }
                }
                else
                {
                    DestinationFolder = null;
                }
            }
            catch (Exception exception)
            {
                // Any other exception during the checks is reported against the backup location.
                DestinationFolder = null;
                _backupLocationError = exception.Message;
            }

            // Refreshes the page so the new errors and destination are shown and validated.
            Update();
        }

        private void UpdateItems(ArchiveBackup.SessionProgress progress)
        {
            // Rows cannot be built without session progress, so a null value is rejected.
            if (progress == null)
            {
                throw new InvalidOperationException("No progress");
            }

            _data.Update(progress);
            _data.Recalcualte();

            // Rows are added parent first: folder rows, then one channel row per parent folder, a
            // track row under each channel row and a stream row under each track row.
            for (var i = 0; i < _data.Channels.Count; i++)
            {
                var channel = _data.Channels[i];

                var channelId = _wizard.Session.GetChannelId(channel.Guid);

                // A channel may sit under several folders; null entries are skipped when folder
                // rows are added below but still get a channel row.
                var folderItems = Utils.GetParentFolderItems(channelId, _folderItems, _wizard.Session).ToList();

                foreach (var folderItem in folderItems.Where(folderItem => folderItem != null))
                {
                    var items = Utils.GetNewFolders(folderItem, _folderItems, _usedFolderItems);
                    // New folders are added in the reverse of the order GetNewFolders returns, and
                    // each only once because Add fails for a folder already in the set.
                    foreach (var i1 in items.Reverse())
                    {
                        if (_usedFolderItems.Add(i1))
                            Table.Items.Add(i1);
                    }
                }

                if (_uniqueItems.Add(channel))
                {
                    foreach (var folderItem in folderItems)
                    {
                        var item = new ChannelItem(this, channel, folderItem);
                        Table.Items.Add(item);
                    }
                }
                // Finds this channel's rows under each of its folders, so tracks attach to every
                // copy of the channel.
                var channelItems =
                    folderItems.SelectMany(f => Table.Items.OfType<ChannelItem>().Where(c => c.DataObject == channel && c.ParentId == f))
                               .ToList();
                for (var j = 0; j < channel.Tracks.Count; j++)
                {
                    var track = channel.Tracks[j];
                    if (_uniqueItems.Add(track))
                    {
                        foreach (var channelItem in channelItems)
                        {
                            var item = new TrackItem(this, track, channelItem);
                            Table.Items.Add(item);
                        }
                    }
                    // Track rows are collected the same way, so each stream row is placed under
                    // every copy of its track.
                    var trackItems =
                        channelItems.SelectMany(
                            c => Table.Items.OfType<TrackItem>().Where(e => e.DataObject == track && e.ParentId == c))
                                    .ToList();
                    foreach (var stream in track.Streams)
                    {
                        if (_uniqueItems.Add(stream))
                        {
                            foreach (var e in trackItems)
                            {
                                var item = new StreamItem(this, stream, e);
                                Table.Items.Add(item);
                            }
                        }
                    }
                }
            }

            // The table is refreshed once after all rows are added.
            Table.Refresh();
        }
    }
}
