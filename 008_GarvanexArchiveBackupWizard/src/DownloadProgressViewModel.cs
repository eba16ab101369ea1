/*
 * Drives the backup's progress page. Start resets all local state and launches CreateFiles, which
 * copies the portable player, creates files and then hands off to DownloadAsync; Continue jumps
 * straight to the download. While either task is awaited, a 250 ms Windows Forms timer polls
 * Session.UpdateProgress. Enter subscribes to the session's Updated event and Exit unsubscribes
 * from it. Each Updated event runs UpdateData, which refreshes the Data snapshot, saves the
 * session at most every 15 seconds during a download and grows Table into a folder, channel,
 * track, stream and file hierarchy. Outcomes are routed to the wizard: success fills the Completed
 * page and switches flow, and errors go to Fail.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

using ArchiveBackup;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls.UiGlobals;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Utililities;

using Ralsavel.Diagnostics;

using Stream = Garvanex.ArchiveBackupWizard.Stream;
using Trace = Ralsavel.Diagnostics.Trace;

namespace Garvanex.ArchiveBackupWizard
{
    public class DownloadProgressViewModel : ValidatableViewModel, IUpdate
    {
        /// <summary>
        /// Starts disabled and is enabled only around the awaited session tasks, so its Enabled
        /// state doubles as IsBusy.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 250, Enabled = false };
        private readonly Data _data;
        private readonly ArchiveBackupViewModel _wizard;

        /// <summary>
        /// Records every DataObject that already has table rows, so that repeated Updated events do
        /// not add duplicates; HashSet.Add returns false for one already seen.
        /// </summary>
        private readonly ISet<DataObject> _uniqueItems = new HashSet<DataObject>();
        /// <summary>
        /// Folder rows already added to Table; it is cleared together with the table in Start.
        /// </summary>
        private readonly HashSet<BaseTableItem> _usedFolderItems = new HashSet<BaseTableItem>();
        /// <summary>
        /// False while files are being created and true once the download phase starts.
        /// </summary>
        public bool CanCancel = false;

        /// <summary>
        /// Stopwatch elapsed time after which UpdateData next tries to save the session.
        /// </summary>
        private TimeSpan _saveTime;
        /// <summary>
        /// Non-null only while DownloadAsync runs; a null value disables periodic saving in
        /// UpdateData.
        /// </summary>
        private Stopwatch _stopwatch;
        /// <summary>
        /// Passed to the Utils folder helpers when parent folders are resolved.
        /// </summary>
        private List<FolderItem> _folderItems;

        public DownloadProgressViewModel(ArchiveBackupViewModel wizard)
        {
            Validation = ValidationType.All;

            _wizard = wizard;
            _data = new Data();
            _data.CreateFolders(wizard.Session);
            _folderItems = new List<FolderItem>();
            Table = new ItemTable();

            // The tick only asks the session for progress; the resulting work happens in the
            // Updated handler.
            _timer.Tick += _timer_Tick;
        }

        [NotifyPropertyChanged(false)]
        public bool IsBusy
        {
            // True exactly while CreateFiles or DownloadAsync is awaiting a session task.
            get { return _timer.Enabled; }
        }

        [NotifyPropertyChanged(false)]
        public double Progress
        {
            get
            {
                // During file creation, progress is the percentage of selected files completed: 30
                // of 120 gives 25.0.
                if (_wizard.Session.Progress.Status == SessionProgressStatus.CreatingFiles ||
                    _wizard.Session.Progress.Status == SessionProgressStatus.Ready)
                {
                    if (_data.SelectedFilesCount == 0)
                    {
                        return 0.0;
                    }

                    return _data.CompletedFilesCount * 100.0 / _data.SelectedFilesCount;
                }

                // During download, progress is bytes processed over bytes selected, times 100. A
                // zero denominator in either phase yields 0 instead of a division by zero, and any
                // other status also yields 0.
                if (_wizard.Session.Progress.Status == SessionProgressStatus.Downloading ||
                    _wizard.Session.Progress.Status == SessionProgressStatus.Completed)
                {
                    if (_data.SelectedSize == 0)
                    {
                        return 0.0;
                    }

                    return _data.ProcessedSize * 100.0 / _data.SelectedSize;
                }

                return 0.0;
            }
        }

        [NotifyPropertyChanged(false)]
        public string ProgressText
        {
            get
            {
                var statusKind = _wizard.Session.Progress.Status;
                var taskKind = _wizard.Session.Progress.TaskKind;

                // Unlike Progress, the format arguments here are fractions from 0 to 1, for
                // example 30/120 gives 0.25. Statuses not listed break out of the inner switch,
                // and task kinds other than the three handled here fall through to the generic
                // Working text.
                switch (taskKind)
                {
                    case TaskKind.None:
                    case TaskKind.Session:
                        switch (statusKind)
                        {
                            case SessionProgressStatus.CreatingFiles:
                            case SessionProgressStatus.Ready:
                                return string.Format(Properties.Resources.DownloadProgressViewModel_ProgressText_Creating_files_Format,
                                    _data.CompletedFilesCount,
                                    _data.SelectedFilesCount,
                                    _data.SelectedFilesCount != 0 ? (double)_data.CompletedFilesCount / _data.SelectedFilesCount : 0.0);
                            case SessionProgressStatus.Downloading:
                            case SessionProgressStatus.Completed:
                                return string.Format(Properties.Resources.DownloadProgressViewModel_ProgressText_Downloading_files_Format, 
                                    _data.ProcessedSize.FormatWith(FormaterCollection.BinaryBytesFormatter),
                                    _data.SelectedSize.FormatWith(FormaterCollection.BinaryBytesFormatter),
                                    _data.SelectedSize != 0 ? (double)_data.ProcessedSize / _data.SelectedSize : 0.0);
                            case SessionProgressStatus.Stopping:
                                return Properties.Resources.DownloadProgressViewModel_ProgressText_Stopping;
                            case SessionProgressStatus.Stopped:
                                return Properties.Resources.DownloadProgressViewModel_ProgressText_Stopped;
                        }
                        break;
                    case TaskKind.CopyPortablePlayer:
                        return Properties.Resources.DownloadProgressViewModel_ProgressText_Copying_portable_player_files;
                 
                }

                return Properties.Resources.DownloadProgressViewModel_ProgressText_Working;
            }
        }

        public ItemTable Table { get; private set; }

        /// <summary>
        /// The argument is ignored; any item change refreshes the whole view.
        /// </summary>
        public void Update(DataObject o)
        {
            Update();
        }

        public bool CanCheck(DataObject o)
        {
            return true;
        }

        /// <summary>
        /// Resumes straight into the download, skipping file creation, so cancelling is allowed
        /// immediately.
        /// </summary>
        public void Continue()
        {
            Trace.Write("");
            CanCancel = true;
            DownloadAsync();
        }

        public void Enter()
        {
            Trace.Write("");
            // Subscribes first, then requests progress so that the page reflects the current
            // session state.
            _wizard.Session.Updated += _session_Updated;
            _wizard.Session.UpdateProgress();
        }

        public void Exit()
        {
            Trace.Write("");
            // Stops any running work before unsubscribing, while the handler can still see the
            // final progress.
            Stop();
            _wizard.Session.Updated -= _session_Updated;
        }

        /// <summary>
        /// Clears the table, the seen-item sets and the snapshot so that a restarted run rebuilds
        /// the hierarchy from nothing. CreateFiles is async void, so Start returns before creation
        /// finishes.
        /// </summary>
        public void Start()
        {
            Trace.Write("");
            CanCancel = false;
            Table.Items.Clear();
            _uniqueItems.Clear();
            _data.Reset();
            _usedFolderItems.Clear();

            _saveTime = TimeSpan.Zero;

            _wizard.Session.PrepareForDownload();
            _wizard.Session.UpdateProgress();

            CreateFiles();
        }

        public bool Stop()
        {
            Trace.Write("");
            // Refreshes the status first; a session already Completed or Stopped is left alone.
            // Both paths return true.
            _wizard.Session.UpdateProgress();
            if (_wizard.Session.Progress.Status == SessionProgressStatus.Completed ||
                _wizard.Session.Progress.Status == SessionProgressStatus.Stopped)
            {
                return true;
            }

            _wizard.Session.Stop(true);
            
            return true;
        }

        private void _session_Updated(object sender, ArchiveBackupSession.SessionProgressEventArgs e)
        {
            UpdateData(e.Progress);
            Update();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            _wizard.Session.UpdateProgress();
        }

        private async void CreateFiles()
        {
            ArchiveBackup.SessionProgress progress;

            try
            {
                Trace.Write("Creating files...");
                _wizard.Session.UpdateProgress();

                _timer.Enabled = true;
                // File creation runs only when the portable-player copy reports hResult 0;
                // otherwise that copy's progress is what gets checked below.
                if ((progress = await _wizard.Session.CopyPortablePlayerAsync()).hResult == 0)
                {
                    progress = await _wizard.Session.CreateFilesAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.Write(String.Format("CreateFiles failed with {0}", ex.Message));
                _wizard.Fail(ex);
                return;
            }
            finally
            {
                // Runs on both success and exception, so the timer never keeps polling after the
                // task ends.
                _timer.Enabled = false;
            }

            UpdateState();

            if (progress.hResult != 0)
            {
                _wizard.Fail(progress.hResult);
                return;
            }

            // A non-Ready status without an error, for example after a stop during creation, ends
            // the run instead of downloading.
            if (progress.Status != SessionProgressStatus.Ready)
            {
                Stop();
                return;
            }

            CanCancel = true;
            _wizard.Session.UpdateProgress();

            DownloadAsync();
        }

        private async void DownloadAsync()
        {
            Trace.Write("Downloading files...");
            ArchiveBackup.SessionProgress progress;

            try
            {
                _timer.Enabled = true;

                // A zero threshold makes the first Updated event of the download save the session
                // at once, because any positive Elapsed exceeds it.
                _saveTime = TimeSpan.Zero;
                _stopwatch = Stopwatch.StartNew();

                _wizard.Session.UpdateProgress();

                progress = await _wizard.Session.DownloadAsync();

                // The session is saved after the download task returns, whatever its outcome.
                _wizard.SaveSession();
                UpdateState();
            }
            catch (Exception ex)
            {
                Trace.Write(String.Format("Session.DownloadAsync failed with {0}", ex.Message));
                _wizard.Fail(ex);
                return;
            }
            finally
            {
                _timer.Enabled = false;

                _stopwatch.Stop();
                _stopwatch = null;

                _wizard.Session.UpdateProgress();
            }

            // On completion the Completed page is filled before the flow switches to it, and the
            // saved task is removed.
            if (progress != null && progress.Status == SessionProgressStatus.Completed)
            {
                _wizard.Completed.SetCompeted();

                ArchiveBackupSession.RemoveTask();
                _wizard.SetFlow(ArchiveBackupFlowKind.Completed);
                return;
            }

            if (progress != null && progress.hResult != 0)
            {
                _wizard.Fail(progress.hResult);
                return;
            }

            // With no error code and no completion, only a Stopped status is treated as a normal
            // end; any other status is reported through Fail with the session's hResult.
            if (_wizard.Session.Progress.Status != SessionProgressStatus.Stopped)
            {
                _wizard.Fail(_wizard.Session.Progress.hResult);
                return;
            }
        }

        /// <summary>
        /// A null progress skips the snapshot refresh, but saving and the table walk still run on
        /// the existing data.
        /// </summary>
        private void UpdateData(ClientPogress progress)
        {
            if (progress != null)
            {
                _data.Update(progress);
                _data.Recalcualte();
            }

            if (_stopwatch != null && _stopwatch.Elapsed > _saveTime)
            {
                // The threshold moves 15 seconds ahead only when saving succeeds, so a failed save
                // is retried on the next update. For example, a save at 0.4 s means the next
                // attempt comes after 15.4 s.
                if (_wizard.SaveSession())
                {
                    _saveTime = _stopwatch.Elapsed + TimeSpan.FromSeconds(15);
                }
            }

            for (int i = 0; i < _data.Channels.Count; i++)
            {
                Channel channel = _data.Channels[i];
                int channelId = _wizard.Session.GetChannelId(channel.Guid);

                // A channel can sit under several folders; each parent gets its own copy of the
                // channel's subtree.
                var parentFolders = Utils.GetParentFolderItems(channelId, _folderItems, _wizard.Session).ToList();
                foreach (var folderItem in parentFolders.Where(folderItem => folderItem != null))
                {
                    // New folder rows are added in the reverse of the order GetNewFolders returns
                    // them, and the used set keeps any folder from being added twice.
                    foreach (var item in Utils.GetNewFolders(folderItem, _folderItems, _usedFolderItems).Reverse())
                    {
                        if (_usedFolderItems.Add(item))
                        {
                            Table.Items.Add(item);
                        }
                    }
                }

                // Channel rows are created once, one per parent folder. A null entry in
                // parentFolders is skipped for folder rows but still gets a channel row with a
                // null parent.
                if (_uniqueItems.Add(channel))
                {
                    foreach (var folderItem in parentFolders)
                    {
                        ChannelItem channelItem = new ChannelItem(this, channel, folderItem);
                        Table.Items.Add(channelItem);
                    }
                }

                // Existing rows are looked up on every pass, so a track that appears later for an
                // already-known channel still gets a row under each copy of that channel.
                List<ChannelItem> channelItems = (from folderItem in parentFolders 
                                                from item in Table.Items.OfType<ChannelItem>()
                                                where item.DataObject == channel && item.ParentId == folderItem
                                                select item).ToList();

                for (int j = 0; j < channel.Tracks.Count; j++)
                {
                    Track track = channel.Tracks[j];

                    // Children are multiplied by their parent copies: a channel under 2 folders
                    // gives 2 track rows per track, then 2 stream rows per stream, and so on.
                    if (_uniqueItems.Add(track))
                    {
                        foreach (ChannelItem channelItem in channelItems)
                        {
                            TrackItem trackItem = new TrackItem(this, track, channelItem);
                            Table.Items.Add(trackItem);
                        }
                    }

                    List<TrackItem> trackItems = (from channelItem in channelItems 
                                                from item in Table.Items.OfType<TrackItem>()
                                                where item.DataObject == track && item.ParentId == channelItem
                                                select item).ToList();

                    for (int k = 0; k < track.Streams.Count; k++)
                    {
                        Stream stream = track.Streams[k];

                        if (_uniqueItems.Add(stream))
                        {
                            foreach (TrackItem trackItem in trackItems)
                            {
                                StreamItem streamItem = new StreamItem(this, stream, trackItem);
                                Table.Items.Add(streamItem);
                            }
                        }

                        List<StreamItem> streamItems = (from trackItem in trackItems
                                                       from item in Table.Items.OfType<StreamItem>()
                                                       where item.DataObject == stream && item.ParentId == trackItem
                                                       select item).ToList();

                        // Files are leaves, so no lookup of existing file rows is needed.
                        foreach (File file in stream.Files)
                        {
                            if (_uniqueItems.Add(file))
                            {
                                foreach (StreamItem streamItem in streamItems)
                                {
                                    FileItem fileItem = new FileItem(this, file, streamItem);
                                    Table.Items.Add(fileItem);
                                }
                            }
                        }
                    }
                }
            }
            // Called once after all additions rather than once per added row.
            Table.Refresh();
        }
    }
}
