/*
 * Builds a throwaway archive and domain file under a fresh temporary folder for each test, then
 * steps an ArchiveBackupViewModel through its pages by executing its commands and polling with
 * WaitFor. WaitFor pumps the Windows Forms message loop, so background continuations posted to the
 * UI context can run on the test thread. The helpers chain together: NewWizard opens an admin
 * session, ToTrackSelection checks channels and advances past the statistics, and Download or
 * StopDownload runs the copy. SameAsSource and AssertSameAsSource then compare the exported .mdat
 * files byte for byte with the archive by relative path. Every test shares the static
 * StandInServer settings, so the constructor resets latency and bandwidth, and Dispose stops a
 * busy session, removes the saved task and deletes the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ArchiveBackup;
using CentralServer;
using Garvanex.ArchiveBackupWizard;
using Garvanex.Data;
using Garvanex.Infrastructure.Validation;
using Garvanex.Views.Passwords;
using Xunit;
using File = System.IO.File;
using Session = Garvanex.ArchiveBackupWizard.ArchiveBackupSession;

namespace ArchiveBackupWizard.Tests
{
    /// <summary>
    /// The archive backup wizard as its pages drive it, against the engine and server stand-ins with
    /// a small archive the test makes: Gate (folder Entrance in Headquarters) and Lobby (at the root)
    /// with Video (two 8 KB files, 6 and 3 hours ago) and Audio (one 2 KB file); Parking without data.
    /// Needs an X display (DISPLAY).
    /// </summary>
    public class ArchiveBackupWizardTests : IDisposable
    {
        /// <summary>
        /// These Guids appear twice, as the Guid attributes in the domain XML and as the folder
        /// names under the archive folder, so a track and its files meet only through them.
        /// </summary>
        private const string Gate = "00000000-0000-0000-0000-0000000000a1", Lobby = "00000000-0000-0000-0000-0000000000a2", Parking = "00000000-0000-0000-0000-0000000000a3";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root and the
        /// constructor and Dispose wrap exactly that test.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "archive-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _exports;
        /// <summary>
        /// Held so Dispose can stop a session that is still running; NewWizard sets it, and the
        /// resume test assigns it directly.
        /// </summary>
        private ArchiveBackupViewModel _wizard;

        public ArchiveBackupWizardTests()
        {
            // The pages' background work continues on the UI thread's context; the test thread is that thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            StandInServer.Folder = Path.Combine(_root, "server");
            // Reset for every test because StoppedStatisticsAllowNextOnceATrackCompleted raises
            // the latency to 400 ms and StopDownload lowers the bandwidth to 16 KB/s, and both
            // settings are static.
            StandInServer.Latency = TimeSpan.FromMilliseconds(5);
            StandInServer.BytesPerSecond = 10 * 1024 * 1024;
            _exports = Directory.CreateDirectory(Path.Combine(_root, "exports")).FullName;
            Directory.CreateDirectory(StandInServer.ArchiveFolder);
            // The domain has admin marked Admin='true' and operator without it; Gate sits in
            // Entrance, Entrance in Headquarters, Parking directly in Headquarters, and Lobby has
            // no parent; each channel has an archive track on server 101.
            File.WriteAllText(Path.Combine(StandInServer.Folder, StandInServer.DataFileName),
                "<Domain><User Name='admin' Password='pw' Admin='true'/><User Name='operator' Password='op'/><Server Id='101' Title='Main'/>" +
                "<VisualGroup Id='1' Title='Headquarters'/><VisualGroup Id='2' Title='Entrance' Parent='1'/>" +
                $"<Channel Id='11' Guid='{Gate}' Title='Gate' Parent='2'/><Channel Id='12' Guid='{Lobby}' Title='Lobby'/><Channel Id='13' Guid='{Parking}' Title='Parking' Parent='1'/>" +
                $"<ArchiveTrack Channel='{Gate}' Server='101'/><ArchiveTrack Channel='{Lobby}' Server='101'/><ArchiveTrack Channel='{Parking}' Server='101'/></Domain>");
            // The fixed seed gives the same file contents on every run; the sizes are fixed
            // anyway.
            var random = new Random(1);
            foreach (var channel in new[] { Gate, Lobby })
            {
                // Both recordings fall inside the wizard's default 24-hour range, so each of Gate
                // and Lobby holds 8192 + 8192 + 2048 = 18432 bytes in three .mdat files, six files
                // in all.
                Record(random, channel, "Video", -6, 8192);
                Record(random, channel, "Video", -3, 8192);
                Record(random, channel, "Audio", -3, 2048);
            }
            // Parking gets an empty folder, so its track exists but has no data to count or copy.
            Directory.CreateDirectory(Path.Combine(StandInServer.ArchiveFolder, Parking));
            // The wizard keeps a saved task in the configuration folder of the program that runs it.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // Builds the folder from the entry assembly's company name, with spaces replaced by
            // underscores, and its product name under local application data, so that saving a
            // task has a folder to write into.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), version.CompanyName.Replace(" ", "_"), version.ProductName));
            // Clears any task left by an earlier run, so LoadArchiveBackupTask starts out null.
            Session.RemoveTask();
        }

        public void Dispose()
        {
            // A session that is still busy is stopped before the folder it reads and writes is
            // deleted.
            if (_wizard != null && _wizard.Session.IsBusy)
                _wizard.Session.Stop(true);
            Session.RemoveTask();
            // Detaches the Windows Forms context installed by the constructor, so it does not
            // outlive the test.
            SynchronizationContext.SetSynchronizationContext(null);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ChannelSelectionGroupsChannelsUnderFoldersOverTheLast24Hours()
        {
            var wizard = NewWizard();
            var session = wizard.Session;
            // The default range ends at the moment the wizard opens and spans 24 hours, with one
            // second of slack for rounding.
            Assert.InRange(DateTime.UtcNow - session.EndTime.ToUniversalTime(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.InRange(session.EndTime - session.StartTime, TimeSpan.FromHours(24) - TimeSpan.FromSeconds(1), TimeSpan.FromHours(24));
            var rows = wizard.ChannelSelection.Table.Items;
            Assert.Equal(new[] { "Headquarters", "Entrance", "Gate", "Lobby", "Parking" }, rows.Select(x => x.Title));
            // ParentId holds the parent row object itself, hence the cast to read its title.
            Assert.Equal("Entrance", ((BaseTableItem)rows.Single(x => x.Title == "Gate").ParentId).Title);
            // Next stays disabled until at least one channel is checked.
            Assert.False(wizard.NextCommand.CanExecute(null));

            // A folder checks what is below it, and a channel its tracks.
            rows[0].IsSelected = true;
            Assert.True(rows.Single(x => x.Title == "Gate").IsSelected);
            // Lobby is excluded because it sits at the root, outside Headquarters.
            Assert.All(wizard.ChannelSelection.Data.Channels.Where(x => x.Title != "Lobby").SelectMany(x => x.Tracks), x => Assert.True(x.IsSelected));
            Assert.True(wizard.NextCommand.CanExecute(null));

            // An end one minute before the start makes the range invalid, and that alone disables
            // Next.
            wizard.ChannelSelection.EndDateTime.ValueT = wizard.ChannelSelection.StartDateTime.ValueT.AddMinutes(-1);
            Assert.False(wizard.NextCommand.CanExecute(null));
        }

        [Fact]
        public void StatisticsFillTheTreeAndMoveOnWhenEverythingCompletes()
        {
            var wizard = ToTrackSelection("Gate", "Lobby");
            var rows = wizard.StatisticProgress.Table.Items;
            // Two channels with one track each, and a Video and an Audio stream per track: 2
            // channels, 2 tracks, 4 streams.
            Assert.Equal(new[] { 2, 2, 4 }, new[] { ItemType.Channel, ItemType.Track, ItemType.Stream }.Select(t => rows.Count(x => x.ItemType == t)));
            // Gate's Video stream holds two 8192-byte files, so 16384; the page total is 2 × (8192
            // + 8192 + 2048) = 36864.
            Assert.Equal(16384UL, rows.OfType<StreamItem>().First(x => x.Title == "Video").SelectedSize);
            Assert.Equal(2 * 18432UL, wizard.TrackSelection.SelectedSize);
            Assert.Contains("2 of 2", wizard.StatisticProgress.ProgressText);
        }

        [Fact]
        public void StoppedStatisticsAllowNextOnceATrackCompleted()
        {
            // At 400 ms per server call the statistics run slowly enough to observe the busy state
            // and to stop after only one track has finished.
            StandInServer.Latency = TimeSpan.FromMilliseconds(400);
            var wizard = NewWizard();
            Check(wizard.ChannelSelection.Table, "Gate", "Lobby");
            wizard.NextCommand.Execute(null);
            Assert.True(wizard.StatisticProgress.IsBusy);
            Assert.False(wizard.NextCommand.CanExecute(null));
            // Copying the player is one more session operation: refused while another runs.
            wizard.Session.IncludePortablePlayer = true;
            var copy = wizard.Session.CopyPortablePlayerAsync();
            WaitFor(() => copy.IsCompleted);
            // A nonzero hResult is the refusal, because the statistics operation is still running.
            Assert.NotEqual(0, copy.Result.hResult);
            WaitFor(() => wizard.StatisticProgress.ProgressText.Contains("1 of 2"));

            // While the page is busy, ProgressCommand stops the statistics; afterwards it reads
            // Start, and Next is allowed because one track has already completed.
            wizard.StatisticProgress.ProgressCommand.Execute(null);
            WaitFor(() => !wizard.StatisticProgress.IsBusy);
            Assert.Equal(ArchiveBackupStepKind.StatisticProgress, wizard.CurrentStep.ViewKind);
            Assert.Equal("Start", wizard.StatisticProgress.ProgressCommand.Text);
            Assert.True(wizard.NextCommand.CanExecute(null));
        }

        [Fact]
        public void TrackSelectionChecksOnlyRowsWithDataAndRemovesWhatIsUnchecked()
        {
            var wizard = ToTrackSelection("Gate", "Lobby", "Parking");
            var rows = wizard.TrackSelection.Table.Items;
            // Parking has no recorded data, so its channel row cannot be checked.
            Assert.False(rows.Single(x => x is ChannelItem && x.Title == "Parking").CanCheck());
            Assert.True(rows.OfType<StreamItem>().First().CanCheck());

            // Lobby's track is dropped whole; of Gate's only the audio stream.
            rows.Single(x => x is TrackItem && x.Title == "Lobby").IsSelected = false;
            rows.OfType<StreamItem>().Single(x => x.Title == "Audio" && ((BaseTableItem)x.ParentId).Title == "Gate").IsSelected = false;
            wizard.TrackSelection.BackupLocation = _exports;
            // Save writes the selection into Session.Progress: Lobby's track disappears, Gate
            // keeps both streams but only Video stays enabled, and the total is Gate's two
            // 8192-byte video files.
            Assert.True(wizard.TrackSelection.Save());
            var progress = wizard.Session.Progress;
            Assert.DoesNotContain(progress.Tracks, x => x.Guid == Lobby);
            Assert.Equal(new[] { Gate + "/Video" }, progress.Streams.Where(x => x.Enabled).Select(x => x.Id));
            Assert.Equal(16384UL, progress.TotalSize);
        }

        [Fact]
        public void FolderNameAndLocationFollowThePathRulesAndTheEmptyFolderRule()
        {
            var wizard = ToTrackSelection("Gate", "Lobby");
            var page = wizard.TrackSelection;
            // Only channels at the root name the folder.
            Assert.StartsWith("Lobby " + DateTime.Now.ToString("yyyy-MM-dd"), page.BackupFolderName);
            Assert.Equal("A_B", page.ReplaceInvalidChars("A/B"));

            // A relative location yields no destination folder and blocks Forward.
            page.BackupLocation = "relative/folder";
            Assert.Null(page.DestinationFolder);
            Assert.False(page.CanGoForward());

            page.BackupLocation = _exports;
            page.BackupFolderName = "full";
            Directory.CreateDirectory(Path.Combine(_exports, "full"));
            // The name is assigned again after each change on disk, so the check sees the folder
            // as it now is; an existing folder is accepted while it is empty.
            page.BackupFolderName = "full";
            Assert.True(page.CanGoForward());
            File.WriteAllText(Path.Combine(_exports, "full", "x"), "x");
            page.BackupFolderName = "full";
            Assert.False(page.CanGoForward());
            Assert.Contains("not empty", page.Error);

            // Local paths are accepted in both the drive-letter and the slash-rooted form; a UNC
            // path needs a share after the server, and a relative path may contain no parent step,
            // colon or leading slash.
            Assert.True(ValidationHelpers.IsValidLocalPath(@"C:\Backups\x") && ValidationHelpers.IsValidLocalPath("/srv/backups"));
            Assert.True(ValidationHelpers.IsValidUncPath(@"\\server\share\x"));
            Assert.False(ValidationHelpers.IsValidUncPath(@"\\server"));
            Assert.True(ValidationHelpers.IsValidRelativePath(@"a\b c"));
            Assert.False(ValidationHelpers.IsValidRelativePath(@"a\..\b") || ValidationHelpers.IsValidRelativePath("a:b") || ValidationHelpers.IsValidRelativePath("/a"));
        }

        [Fact]
        public void PasswordDialogNeedsAPasswordTypedTwice()
        {
            var dialog = PasswordDialog(ToTrackSelection("Gate").TrackSelection);
            var closed = 0;
            var errors = 0;
            // Only successful closes are counted, so the final assertion proves the third OK
            // closed the dialog.
            dialog.Closed += (s, e) => closed += e.IsSuccess ? 1 : 0;
            dialog.ValidationErrorRaised += (s, e) => errors++;
            dialog.OkCommand.Execute(null);
            dialog.Pass1.ValueT = "secret";
            dialog.Pass2.ValueT = "secreT";
            dialog.OkCommand.Execute(null);
            // Two errors: one for the first OK with nothing typed, one for the passwords that
            // differ only in case.
            Assert.Equal(2, errors);
            Assert.Contains("differ", dialog.Error);
            dialog.Pass2.ValueT = "secret";
            dialog.OkCommand.Execute(null);
            Assert.Equal(1, closed);
        }

        [Fact]
        public void DownloadCopiesTheByteRangesAndThePlayerAndShowsTheSummary()
        {
            // The player folder is created next to the session's assembly for this test only and
            // is deleted in finally, so no other test's export copies it.
            var player = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(Session).Assembly.Location), "PortablePlayer")).FullName;
            File.WriteAllText(Path.Combine(player, "player.txt"), "player");
            try
            {
                var wizard = ToTrackSelection("Gate", "Lobby");
                wizard.TrackSelection.IsPlayerChecked = true;
                var export = Download(wizard);
                Assert.Equal("player", File.ReadAllText(Path.Combine(export, "player.txt")));
                // Both channels together give six .mdat files, each identical to its archive
                // source.
                AssertSameAsSource(export, 6);
                Assert.Equal("Backup completed", wizard.Completed.Header);
                Assert.Contains("Files completed: 6 of 6", wizard.Completed.Description);
                // A backup that finishes leaves no saved task behind.
                Assert.Null(Session.LoadArchiveBackupTask());
            }
            finally
            {
                Directory.Delete(player, true);
            }
        }

        [Fact]
        public void PasswordEncryptsTheExportedBytes()
        {
            var wizard = ToTrackSelection("Gate");
            var dialog = PasswordDialog(wizard.TrackSelection);
            dialog.Pass1.ValueT = "secret";
            dialog.Hint.ValueT = "the usual";
            wizard.TrackSelection.Encrypt = true;
            var export = Download(wizard);
            // The key file's first line holds the Base64 bytes passed to DeriveKey, and its third
            // line holds the hint.
            var key = File.ReadAllLines(Path.Combine(export, ArchiveBackup.ArchiveBackupSession.KeyFileName));
            Assert.Equal("the usual", key[2]);
            var name = Path.Combine(Gate, "Video", Directory.GetFiles(Path.Combine(export, Gate, "Video"), "*.mdat").Select(Path.GetFileName).First());
            var bytes = File.ReadAllBytes(Path.Combine(export, name));
            var source = File.ReadAllBytes(Path.Combine(StandInServer.ArchiveFolder, name));
            Assert.NotEqual(source, bytes);
            // Applying Encrypt a second time with the same derived key, the relative name with
            // forward slashes and offset 0 restores the archive bytes, so the transform is its own
            // inverse; the slash replacement keeps the name the same on Windows.
            ArchiveBackup.ArchiveBackupSession.Encrypt(ArchiveBackup.ArchiveBackupSession.DeriveKey("secret", Convert.FromBase64String(key[0])), name.Replace('\\', '/'), 0, bytes, bytes.Length);
            Assert.Equal(source, bytes);
        }

        [Theory]
        [InlineData(FinishOption.Continue, "Backup completed", 6, false)]
        [InlineData(FinishOption.SaveSession, "Backup paused", -1, true)]
        [InlineData(FinishOption.SaveFiles, "Backup interrupted", -1, false)]
        [InlineData(FinishOption.Cleanup, "Backup cancelled", 0, false)]
        public void StopDuringDownloadOffersTheFinishOptions(FinishOption option, string header, int files, bool taskKept)
        {
            var wizard = StopDownload();
            var export = wizard.Session.ExportFolder;
            wizard.FinishOption.Option = option;
            wizard.OkCommand.Execute(null);
            WaitFor(() => wizard.CurrentStep.ViewKind.Equals(ArchiveBackupStepKind.Completed));
            Assert.Equal(header, wizard.Completed.Header);
            Assert.Equal(taskKept, Session.LoadArchiveBackupTask() != null);
            if (files >= 0)
                Assert.Equal(files, Directory.GetFiles(export, "*.mdat", SearchOption.AllDirectories).Length);
            else
                Assert.False(SameAsSource(export));
        }

        [Fact]
        public void SavedTaskResumesDownloadingOnlyWhatIsLeft()
        {
            var stopped = StopDownload();
            stopped.FinishOption.Option = FinishOption.SaveSession;
            stopped.OkCommand.Execute(null);
            var export = stopped.Session.ExportFolder;
            // A file copied before the stop is not copied again: a byte changed in it stays changed.
            var done = Path.Combine(export, FirstFile(export));
            var bytes = File.ReadAllBytes(done);
            bytes[0] ^= 0xff;
            File.WriteAllBytes(done, bytes);

            var task = Session.LoadArchiveBackupTask();
            Assert.Equal(export, task.ExportFolder);
            Assert.Equal("admin", task.Username);
            // The constructor that takes a task starts the wizard on the download page and
            // continues from the saved progress.
            _wizard = new ArchiveBackupViewModel(new Session(StandInServer.GetDomain(), task, "admin", "pw", "localhost", null), null);
            Assert.Equal(ArchiveBackupStepKind.DownloadProgress, _wizard.CurrentStep.ViewKind);
            WaitFor(() => _wizard.CurrentStep.ViewKind.Equals(ArchiveBackupStepKind.Completed));
            Assert.Equal("Backup completed", _wizard.Completed.Header);
            // The flipped byte survives, which proves the resumed download skipped this file.
            Assert.NotEqual(File.ReadAllBytes(Path.Combine(StandInServer.ArchiveFolder, FirstFile(export))), File.ReadAllBytes(done));
            // Flipping the byte back lets the whole export compare equal to the archive.
            bytes[0] ^= 0xff;
            File.WriteAllBytes(done, bytes);
            AssertSameAsSource(export, 6);
        }

        [Theory]
        [InlineData("admin", "pw", true)]
        [InlineData("operator", "op", false)]
        public void ReconnectingDialogClosesWhenTheConnectionComesBackWithAnAdminSession(string user, string password, bool success)
        {
            using (var connection = new GarvanexConnection("localhost"))
            {
                connection.Connect(user, password);
                var dialog = new ReconnectingViewModel(connection);
                bool? result = null;
                dialog.Closed += (s, e) => result = e.IsSuccess;
                var data = Path.Combine(StandInServer.Folder, StandInServer.DataFileName);
                // Moving the data file away drops the connection; moving it back lets it
                // reconnect, and the dialog then closes with success only for the admin user.
                File.Move(data, data + ".off");
                WaitFor(() => !connection.IsConnected);
                Assert.Null(result);
                File.Move(data + ".off", data);
                WaitFor(() => result != null);
                Assert.Equal(success, result);
            }
        }

        [Fact]
        public void DataTreeUpdateRaisesSelectionAndSumsSelectedStreams()
        {
            var data = new Data();
            var progress = new SessionProgress();
            progress.Tracks.Add(new TrackProgress { Guid = Gate, Title = "Gate", Server = "s", Status = TrackProgressStatus.COMPLETED });
            progress.Streams.Add(new StreamProgress { TrackGuid = Gate, Server = "s", Id = "v", Type = RecordingStreamTypes.Video, TotalSize = 100, ProcessedSize = 100, Enabled = true });
            progress.Streams.Add(new StreamProgress { TrackGuid = Gate, Server = "s", Id = "a", Type = RecordingStreamTypes.Audio, TotalSize = 50, Enabled = false });
            progress.Streams[0].Files.Add(new FileProgress { MdatFileName = "1.mdat", MixtFileName = "1.mixt", TotalSize = 60, ProcessedSize = 60 });
            progress.Streams[0].Files.Add(new FileProgress { MdatFileName = "2.mdat", MixtFileName = "2.mixt", TotalSize = 40, ProcessedSize = 10 });
            progress.Streams[1].Files.Add(new FileProgress { MdatFileName = "3.mdat", MixtFileName = "3.mixt", TotalSize = 50 });
            data.Update(progress);
            // A second Update with the same progress must not add rows twice.
            data.Update(progress);
            data.Recalcualte();

            var channel = data.Channels.Single();
            var track = channel.Tracks.Single();
            Assert.True(channel.IsSelected && track.IsSelected);
            // 1 channel + 1 track + 2 streams + 3 files = 7 objects.
            Assert.Equal(7, data.Objects.Count);
            Assert.Equal(150UL, track.TotalSize);
            // Only the enabled Video stream counts: 100 of the track's 150 bytes.
            Assert.Equal(100UL, track.SelectedSize);
            Assert.Equal(100UL, data.SelectedSize);
            // Only 1.mdat is complete (60 of 60); 2.mdat stands at 10 of 40, so the track is not
            // complete either.
            Assert.Equal(1, data.CompletedFilesCount);
            // Both selected files belong to the Video stream; the disabled Audio file is not
            // counted.
            Assert.Equal(2, data.SelectedFilesCount);
            Assert.False(track.IsCompleted);
        }

        [Fact]
        public void SavedTaskRoundTripKeepsTheRangeFolderTracksAndProgress()
        {
            var wizard = NewWizard();
            var session = wizard.Session;
            Check(wizard.ChannelSelection.Table, "Gate", "Lobby", "Parking");
            session.ExportFolder = _exports;
            // InitializeSession builds the progress from the checked data, Parking's empty track
            // included, which is why three tracks come back.
            session.InitializeSession(wizard.ChannelSelection.Data);
            Assert.True(session.SaveTask());
            var task = Session.LoadArchiveBackupTask();
            Assert.Equal(session.StartTime, task.StartTime);
            Assert.Equal(session.EndTime, task.EndTime);
            Assert.Equal(_exports, task.ExportFolder);
            Assert.Equal(3, task.ArchiveBackupTracks.ArchiveTracks.Count);
            var restored = new Session(StandInServer.GetDomain(), task, "admin", "pw", "localhost", null);
            // A restored session reports Restored and has its three tracks only after
            // UpdateProgress.
            restored.UpdateProgress();
            Assert.True(restored.Restored);
            Assert.Equal(3, restored.Progress.Tracks.Count);
            Assert.True(Session.RemoveTask());
            Assert.Null(Session.LoadArchiveBackupTask());
        }

        private ArchiveBackupViewModel NewWizard()
        {
            // Opens the admin session on localhost with the default range; _wizard keeps it for
            // Dispose.
            return _wizard = new ArchiveBackupViewModel(new Session(StandInServer.GetDomain(), "admin", "pw", "localhost"), null);
        }

        private ArchiveBackupViewModel ToTrackSelection(params string[] channels)
        {
            var wizard = NewWizard();
            Check(wizard.ChannelSelection.Table, channels);
            wizard.NextCommand.Execute(null);
            // Waits until the statistics have finished and the wizard has moved on to the track
            // page by itself.
            WaitFor(() => wizard.CurrentStep.ViewKind.Equals(ArchiveBackupStepKind.TrackSelection));
            return wizard;
        }

        private string Download(ArchiveBackupViewModel wizard)
        {
            wizard.TrackSelection.BackupLocation = _exports;
            wizard.NextCommand.Execute(null);
            WaitFor(() => wizard.CurrentStep.ViewKind.Equals(ArchiveBackupStepKind.Completed));
            // ExportFolder is the folder the session created under _exports, not _exports itself.
            return wizard.Session.ExportFolder;
        }

        /// <summary>Downloads Gate and Lobby slowly and stops once some bytes are there.</summary>
        private ArchiveBackupViewModel StopDownload()
        {
            var wizard = ToTrackSelection("Gate", "Lobby");
            // At 16 KB/s the 36864 bytes take more than two seconds, so a stop after 9000 bytes
            // leaves the copy partial.
            StandInServer.BytesPerSecond = 16 * 1024;
            wizard.TrackSelection.BackupLocation = _exports;
            wizard.NextCommand.Execute(null);
            // The task is saved while the download runs, on the first progress the page takes.
            WaitFor(() => wizard.DownloadProgress.CanCancel && wizard.Session.Progress.ProcessedSize > 9000 && Session.LoadArchiveBackupTask() != null);
            // Full speed is restored so that whichever finish option follows completes quickly.
            StandInServer.BytesPerSecond = 10 * 1024 * 1024;
            wizard.CancelCommand.Execute(null);
            Assert.Equal(ArchiveBackupStepKind.FinishOption, wizard.CurrentStep.ViewKind);
            Assert.Equal("Stopped", wizard.DownloadProgress.ProgressText);
            Assert.NotNull(Session.LoadArchiveBackupTask());
            WaitFor(() => !wizard.Session.IsBusy);
            return wizard;
        }

        private static SetPasswordDialogViewModel PasswordDialog(TrackSelectionViewModel page)
        {
            // Reads the page's private _passVm field by reflection, so the test can drive the
            // password dialog directly.
            return (SetPasswordDialogViewModel)typeof(TrackSelectionViewModel).GetField("_passVm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        private static void Check(ItemTable table, params string[] channels)
        {
            // Only channel rows with matching titles are checked; folders are left alone.
            foreach (var row in table.Items.Where(x => x is ChannelItem && channels.Contains(x.Title)).ToList())
                row.IsSelected = true;
        }

        private static string FirstFile(string export)
        {
            // Cutting off the export path and its separator leaves the path relative to the
            // export, which matches the layout under the archive folder.
            return Directory.GetFiles(export, "*.mdat", SearchOption.AllDirectories).Select(x => x.Substring(export.Length + 1)).OrderBy(x => x).First();
        }

        private static bool SameAsSource(string export)
        {
            // With no files, All returns true, so an empty export counts as the same as the
            // source.
            return Directory.GetFiles(export, "*.mdat", SearchOption.AllDirectories)
                .All(x => File.ReadAllBytes(Path.Combine(StandInServer.ArchiveFolder, x.Substring(export.Length + 1))).SequenceEqual(File.ReadAllBytes(x)));
        }

        private static void AssertSameAsSource(string export, int count)
        {
            var files = Directory.GetFiles(export, "*.mdat", SearchOption.AllDirectories);
            Assert.Equal(count, files.Length);
            foreach (var file in files)
                Assert.Equal(File.ReadAllBytes(Path.Combine(StandInServer.ArchiveFolder, file.Substring(export.Length + 1))), File.ReadAllBytes(file));
        }

        private static void Record(Random random, string channel, string stream, int hours, int size)
        {
            var start = DateTime.UtcNow.AddHours(hours);
            var bytes = new byte[size];
            random.NextBytes(bytes);
            var folder = Directory.CreateDirectory(Path.Combine(StandInServer.ArchiveFolder, channel, stream)).FullName;
            // The file name is the start and the end one hour later, each in yyyyMMddHHmmss,
            // joined by a dash; it is stored under the channel's Guid and then the stream name.
            File.WriteAllBytes(Path.Combine(folder, start.ToString("yyyyMMddHHmmss") + "-" + start.AddHours(1).ToString("yyyyMMddHHmmss") + ".mdat"), bytes);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // DoEvents runs the continuations posted to this thread's context between checks; the
            // loop fails after 30 seconds.
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "Timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }
    }
}
