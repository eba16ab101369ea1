using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ArchiveBackup;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>
    /// The view model of the progress step view.
    /// </summary>
    public class StatisticProgressViewModel : ValidatableViewModel, IUpdate
    {
        private readonly Data _data;
        private readonly UiCommand _startCommand;
        private readonly UiCommand _stopCommand;
        private readonly Timer _timer;
        /// <summary>
        /// Holds every channel, track and stream already placed in the table, so later progress
        /// updates add each of them at most once.
        /// </summary>
        private readonly ISet<DataObject> _uniqueItems;
        private readonly ArchiveBackupViewModel _wizard;
        private int _comepletedCount;
        private int _selectedCount;
        private List<FolderItem> _folderItems;
        /// <summary>
        /// Folder rows already added to the table. This stops a folder shared by several channels
        /// from being listed twice.
        /// </summary>
        private readonly HashSet<BaseTableItem> _usedFolderItems;

        public StatisticProgressViewModel(ArchiveBackupViewModel wizard)
        {
            // The timer polls the session for progress every 250 ms, but only while statistics are
            // being gathered. Its Enabled state is the busy flag for IsBusy and the command
            // checks.
            _timer = new Timer {Interval = 250, Enabled = false};
            _uniqueItems = new HashSet<DataObject>();
            _usedFolderItems = new HashSet<BaseTableItem>();

            Validation = ValidationType.LiveDataError;

            _wizard = wizard;
            _data = new Data { };
            _data.CreateFolders(wizard.Session);

            _startCommand = new UiCommand(new HardCommand(ExecuteStartCommand, CanExecuteStartCommand))
            {
                Text = Properties.Resources.StatisticProgressViewModel_Start
            };

            _stopCommand = new UiCommand(new HardCommand(ExecuteStopCommand, CanExecuteStopCommand))
            {
                Text = Properties.Resources.StatisticProgressViewModel_Stop
            };

            CommandViewModel.SetCommand(this, x => x.ProgressCommand, _startCommand);

            Table = new ItemTable();

            _timer.Tick += _timer_Tick;
        }

        /// <summary>
        /// Runs for every session progress report, including those the timer triggers. It is
        /// attached only between Enter and Exit.
        /// </summary>
        void _session_Updated(object sender, ArchiveBackupSession.SessionProgressEventArgs e)
        {
            UpdateData(e.Progress);
            Update();
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            _wizard.Session.UpdateProgress();
        }

        /// <summary>
        /// Gets true when the command is being executed.
        /// </summary>
        [NotifyPropertyChanged(false)]
        public bool IsBusy
        {
            get { return _timer.Enabled; }
        }

        /// <summary>
        /// Returns the command to start or stop the progress.
        /// </summary>
        [NotifyPropertyChanged(false)]
        public UiCommand ProgressCommand { get; private set; }

        /// <summary>
        /// Gets the text displayed near to the progress bar.
        /// </summary>
        [NotifyPropertyChanged(false)]
        public string ProgressText
        {
            get
            {
                return IsBusy
                    ? string.Format(Properties.Resources.StatisticProgressViewModel_ProgressText_Retrieving_streams_Format,
                        _comepletedCount, _selectedCount)
                    : string.Format(Properties.Resources.StatisticProgressViewModel_ProgressText_Stopped_Format, _comepletedCount, _selectedCount);
            }
        }

        /// <summary>
        /// The items displayed in the data grid.
        /// </summary>
        public ItemTable Table { get; private set; }

        public void Update(DataObject o)
        {
            Update();
        }

        /// <summary>
        /// Determines whether data element <paramref name="o"/> can be checked.
        /// </summary>
        /// <param name="o">The data element to check.</param>
        /// <returns>Always returns true.</returns>
        public bool CanCheck(DataObject o)
        {
            return true;
        }

        public bool CanGoForward()
        {
            // enable the Next command only when at least single track is captured.
            return !_timer.Enabled && _data.Objects.OfType<Track>().Count(x => x.Status == TrackProgressStatus.COMPLETED) > 0;
        }

        public void Enter()
        {
            _wizard.Session.Updated += _session_Updated;
            // Entering the step starts gathering at once. No start click is needed.
            ExecuteStartCommand();
        }

        public void Exit()
        {
            // Detach before stopping so that no late progress report reaches this step after it
            // has been left.
            _wizard.Session.Updated -= _session_Updated;
            _stopCommand.Execute(null);
        }

        public void StepEnter() { }

        /// <summary>
        /// Determines whether to enable the start command.
        /// </summary>
        /// <returns>True when the command can be executed, false otherwise.</returns>
        private bool CanExecuteStartCommand()
        {
            return !_timer.Enabled;
        }

        /// <summary>
        /// Determines whether to enable the stop command.
        /// </summary>
        /// <returns>True when the command can be executed, false otherwise.</returns>
        private bool CanExecuteStopCommand()
        {
            return _timer.Enabled;
        }

        /// <summary>
        /// Start the session progress.
        /// </summary>
        private void ExecuteStartCommand()
        {
            // Clearing the table first means a restart rebuilds the whole tree from fresh session
            // data.
            ResetStatisctic();
            RequestStatistic();
            UpdateState();
        }

        /// <summary>
        /// Stop the session progress.
        /// </summary>
        private void ExecuteStopCommand()
        {
            _wizard.Session.Stop(true);
            UpdateState();
        }

        private async void RequestStatistic()
        {
            // Swap the button to Stop before awaiting, so the user can cancel while the request is
            // running.
            CommandViewModel.SetCommand(this, x => x.ProgressCommand, _stopCommand);
            // One immediate poll, so the view fills in before the first timer tick, 250 ms later.
            _wizard.Session.UpdateProgress();

            try
            {
                _timer.Enabled = true;
                await _wizard.Session.GetStatiscticsAsync();
            }
            catch (Exception ex)
            {
                _wizard.Fail(ex);
                // On an exception the button is not switched back to Start and no auto-advance
                // happens. The finally block still stops the timer.
                return;
            }
            finally
            {
                _timer.Enabled = false;
            }

            CommandViewModel.SetCommand(this, x => x.ProgressCommand, _startCommand);

            // A final poll after the timer stops. It catches the last state, which may have
            // changed since the previous tick.
            _wizard.Session.UpdateProgress();

            // automatically forward the wizard when the session completed
            if (_wizard.Session.Progress != null && _wizard.Session.Progress.Status == SessionProgressStatus.Completed)
                _wizard.NextCommand.Execute(null);

            if (_wizard.Session.Progress != null && _wizard.Session.Progress.hResult != 0)
                _wizard.Fail(_wizard.Session.Progress.hResult);
        }

        /// <summary>
        /// Clear all statistics.
        /// </summary>
        private void ResetStatisctic()
        {
            Table.Items.Clear();

            _uniqueItems.Clear();
            _data.Reset();

            _folderItems = new List<FolderItem>();
            _usedFolderItems.Clear();

            // The session is reinitialised from the current channel selection. A changed selection
            // therefore takes effect on every restart.
            _wizard.Session.InitializeSession(_wizard.ChannelSelection.Data);
        }

        /// <summary>
        /// Update state of data from the progress.
        /// </summary>
        /// <param name="progress">The progress to process.</param>
        private void UpdateData(SessionProgress progress)
        {
            if (progress != null)
            {
                _data.Update(progress);
                _data.Recalcualte();
            }

            // Both counts are taken again from the whole data set on each update. With 3 of 10
            // tracks done, the text shows 3 and 10.
            _comepletedCount = _data.Objects.OfType<Track>().Count(x => x.Status == TrackProgressStatus.COMPLETED);
            _selectedCount = _data.Objects.OfType<Track>().Count();

            // unroll the tree based on track status information in the statistic.
            for (int i = 0; i < _data.Channels.Count; i++)
            {
                var channel = _data.Channels[i];

                int channelId = _wizard.Session.GetChannelId(channel.Guid);

                // A channel may sit under more than one folder, so it gets one row for each parent
                // folder. Null entries are skipped when adding folders but still produce channel
                // rows.
                var folderItems = Utils.GetParentFolderItems(channelId, _folderItems, _wizard.Session).ToList();
                foreach (var folderItem in folderItems.Where(folderItem => folderItem != null))
                {
                    var newFolders = Utils.GetNewFolders(folderItem, _folderItems, _usedFolderItems);
                    // The reverse order puts each folder row before its child folder rows, so that
                    // parents come first in the table.
                    foreach (var folder in newFolders.Reverse())
                    {
                        if (_usedFolderItems.Add(folder))
                        {
                            Table.Items.Add(folder);
                        }
                    }
                }

                // add channel items
                if (_uniqueItems.Add(channel))
                {
                    foreach (var folderItem in folderItems)
                    {
                        var item = new ChannelItem(this, channel, folderItem);
                        Table.Items.Add(item);
                    }
                }

                // get channel items related to the current channel only
                var channelItems = folderItems
                    .SelectMany(f => Table.Items.OfType<ChannelItem>().
                                         Where(c => c.DataObject == channel && c.ParentId == f)).ToList();

                // add track items after the channel items
                for (int j = 0; j < channel.Tracks.Count; j++)
                {
                    var track = channel.Tracks[j];

                    // there is only single track item for each track
                    if (_uniqueItems.Add(track))
                    {
                        foreach (var channelItem in channelItems)
                        {
                            var item = new TrackItem(this, track, channelItem);
                            Table.Items.Add(item);
                        }
                    }

                    // Every row of a track, one under each row of its channel, becomes a parent
                    // for that track's stream rows.
                    var trackItems = channelItems
                        .SelectMany(c => Table.Items.OfType<TrackItem>().
                                             Where(e => e.DataObject == track && e.ParentId == c)).ToList();

                    // add stream items after the track item
                    foreach (var stream in track.Streams)
                    {
                        // there is a one-to-many relation for stream item and track item because a single track may contain
                        // multiple streams;
                        if (_uniqueItems.Add(stream))
                        {
                            foreach (var trackItem in trackItems)
                            {
                                var item = new StreamItem(this, stream, trackItem);
                                Table.Items.Add(item);
                            }
                        }
                    }
                }
            }

            // Refresh once after all rows are added, not once per row.
            Table.Refresh();
        }
    }
}
