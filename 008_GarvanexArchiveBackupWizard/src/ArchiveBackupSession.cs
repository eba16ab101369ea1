/*
 * Drives one archive backup run through an ArchiveBackup.ArchiveBackupSession: collects resources,
 * channels, servers and tracks from a domain update, builds the session, and runs statistics, file
 * creation, download and an optional copy of the portable player as background tasks. Callers set
 * ExportFolder, StartTime, EndTime and selection, call InitializeSession, then start the async
 * operations one at a time while polling UpdateProgress, which raises Updated. The busy flag and
 * task kind are shared between the running operation and the progress reports. SaveTask and
 * LoadArchiveBackupTask keep a resumable task as XML in a per-user configuration folder, and the
 * restoring constructor rebuilds the session from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Clt;
using Clt.DomainResources;
using Garvanex.Infrastructure.Serialization;
using Garvanex.Infrastructure.Utililities;
using Garvanex.Shell.Helpers;
using CentralServer;
using Trace = Ralsavel.Diagnostics.Trace;
using ArchiveBackup;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Infrastructure.Utililities.Extensions;

namespace Garvanex.ArchiveBackupWizard
{
    public sealed class ArchiveBackupSession
    {
        /// <summary>
        /// Subfolder beside the executing assembly holding the portable player files that can be
        /// copied into the export folder.
        /// </summary>
        private const string PortablePlayerDirectory = "PortablePlayer";
        /// <summary>
        /// File name of the saved task, stored in ConfigurationDirectory.GetDir().
        /// </summary>
        private static readonly string _file = "backupTask.xml";

        private readonly string _password;
        private readonly string _server;
        private readonly string _username;
        private readonly ArchiveBackupTracks _archiveBackupTracks;

        /// <summary>
        /// The default range is the last 24 hours, converted from UI time to server time.
        /// </summary>
        public DateTime EndTime = ConversionHelpers.FromUiToServerTime(DateTime.Now);
        public string ExportFolder = "";
        public readonly bool Restored;
        public DateTime StartTime = ConversionHelpers.FromUiToServerTime(DateTime.Now.AddHours(-24));

        /// <summary>
        /// Volatile because IsBusy may be read from another thread while an operation runs.
        /// </summary>
        private volatile bool _isBusy;

        private ClientPogress _progress;
        private ArchiveBackup.ArchiveBackupSession _session;
        private TaskKind _taskKind;
        public bool IncludePortablePlayer;
        public string ArchivePassword;
        public string ArchivePasswordHint;

        private readonly Dictionary<string, int> _channelsIds;
        private readonly List<Relation> _relations;
        private readonly Dictionary<int, Resource> _resources;

        /// <summary>
        /// Indexes added resources by Id and keeps the added relations, channels, servers and
        /// tracks for later selection and saving.
        /// </summary>
        public ArchiveBackupSession(DomainResourceUpdatingEventArgs domainResourceUpdatingEventArgs, string user, string pass, string server)
        {
            _resources = domainResourceUpdatingEventArgs.Resources.Added.ToDictionary(x => x.Id);
            _relations = domainResourceUpdatingEventArgs.AddedResourceRelations.ToList();
            var cameras = domainResourceUpdatingEventArgs.Channels.Added;
            var channelsIds = new Dictionary<string, int>();
            foreach (var camera in cameras)
            {
                // When two channels share a SystemId, the first one's Id is kept; later duplicates
                // are skipped rather than throwing.
                if (!channelsIds.ContainsKey(camera.SystemId))
                {
                    channelsIds.Add(camera.SystemId, camera.Id);
                }
            }
            _channelsIds = channelsIds;
            var servers = domainResourceUpdatingEventArgs.Servers.Added.Select(x=>new ArchiveBackupTracks.Server { ConnectionData = x.ConnectionString, Id = x.Id, Title = x.Title}).ToList();
            var tracks = domainResourceUpdatingEventArgs.UpdatedArchiveTracks.Select(x => new ArchiveBackupTracks.ArchiveTrack { Id = x.ChannelGuid, Title = x.Title, ServerId = x.ServerIdentifier }).ToList();
            _archiveBackupTracks = new ArchiveBackupTracks() {ArchiveTracks = tracks, Servers = servers};
            _username = user;
            _password = pass;
            _server = server;
            UpdateLoginInfo();
        }

        /// <summary>
        /// The chained constructor runs first, so the time range and export folder set here replace
        /// the defaults, and the saved progress is fed into a fresh session.
        /// </summary>
        public ArchiveBackupSession(DomainResourceUpdatingEventArgs domainResourceUpdatingEventArgs, ArchiveBackupTask task, string user, string pass, string server, string archievePass) : this(domainResourceUpdatingEventArgs, user, pass, server)
        {
            Restored = true;
            
            _session = new ArchiveBackup.ArchiveBackupSession();

            ExportFolder = task.ExportFolder;
            StartTime = task.StartTime;
            EndTime = task.EndTime;            
            _session.SetLogin(_username, _password);
            _session.SetPath(ExportFolder);
            _session.SetEncryptionPassword(archievePass);            
            _session.SetSerializedProgress(task.Progress);
        }

        public IEnumerable<Relation> GetRelations()
        {
            return _relations;
        }

        public IEnumerable<Resource> GetResources()
        {
            return _resources.Select(x => x.Value);
        }

        public int GetChannelId(string guid)
        {
            // Unknown guids are not an error; they yield the default value of GetValueOrDefault.
            return _channelsIds.GetValueOrDefault(guid);
        }

        public ClientPogress Progress
        {
            get { return _progress; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
        }

        /// <summary>
        /// Returns 0 on any failure, for example when the portable player folder does not exist.
        /// </summary>
        public long CalculatePortablePlayerSize()
        {
            try
            {
                return Misc.CalculateDirectorySize(Path.Combine(ReflectionHelpers.GetDirectoryName(Assembly.GetExecutingAssembly()), PortablePlayerDirectory));                    
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Servers with Id 101 or no connection data are given the server address used to log in.
        /// </summary>
        private void UpdateLoginInfo()
        {
            foreach (var server in _archiveBackupTracks.Servers)
            {
                if (server.Id == 101 || string.IsNullOrEmpty(server.ConnectionData))
                {
                    server.ConnectionData = _server;                    
                }
            }
        }


        /// <summary>
        /// Expects a session to exist. A stop is requested only if shutdown has not already been
        /// requested or completed; with wait set, the calling thread blocks until the session
        /// reports ShutdownCompleted.
        /// </summary>
        public void Stop(bool wait = true)
        {
            
            Trace.Write("Stop");
            try
            {
                var progress = _session.GetProgress();
                progress.Trace("Stop");
                if (progress.Status != SessionProgressStatus.ShutdownCompleted &&
                    progress.Status != SessionProgressStatus.ShutdownRequested)
                {
                    _session.RequestStop();
                }

                if (!wait)
                    return;

                // Blocking .Wait() on the polling task; the poll itself runs on a pool thread.
                WaitForConditionAsync(_session, x => x.Status == SessionProgressStatus.ShutdownCompleted).Wait();
            }
            finally
            {
                Trace.Write("Stop return");
            }
        }

        private static Task<SessionProgress> WaitForConditionAsync(ArchiveBackup.ArchiveBackupSession session, Func<SessionProgress, bool> condition)
        {
            return Task.Factory.StartNew(() =>
            {
                WaitForCondition(session, condition);
                var progress = session.GetProgress();
                progress.Trace("WaitForConditionAsync");
                return progress;
            });
        }

        /// <summary>
        /// Polls the session once per second until the condition holds, returning at once if it
        /// already does.
        /// </summary>
        private static void WaitForCondition(ArchiveBackup.ArchiveBackupSession session,
            Func<SessionProgress, bool> condition)
        {
            Trace.Write($"WaitForCondition {condition}");
            var progress = session.GetProgress();
            progress.Trace("WaitForCondition");
            if (condition(progress))
                return;
            using (var evt = new ManualResetEvent(false))
            {
                // The event serves only as a one-second timer and exit signal: once Set, the next
                // WaitOne returns true immediately and the loop ends.
                while (!evt.WaitOne(1000))
                {
                    progress = session.GetProgress();
                    progress.Trace("WaitForCondition");
                    if (condition(progress))
                        evt.Set();
                }
            }
        }

        public async Task<SessionProgress> CreateFilesAsync()
        {
            return await RunAndWaitTaskAsync(CreateFilesAsync(_session), TaskKind.Session);
        }

        public async Task<SessionProgress> CopyPortablePlayerAsync()
        {
            if (!IncludePortablePlayer)
                return new SessionProgress();

            try
            {
                return await RunAndWaitTaskAsync(Task.Factory.StartNew(CopyPortablePlayer), TaskKind.CopyPortablePlayer);
            }
            catch (Exception ex)
            {
                return new SessionProgress { hResult = ex.HResult };
            }
        }

        public async Task<SessionProgress> DownloadAsync()
        {
            return await RunAndWaitTaskAsync(DownloadAsync(_session), TaskKind.Session);
        }

        public async Task<SessionProgress> GetStatiscticsAsync()
        {
            return await RunAndWaitTaskAsync(GetStatiscticsAsync(_session), TaskKind.Session);
        }

        /// <summary>
        /// Allows one operation at a time: a second call while _isBusy is set throws. The busy flag
        /// and task kind are cleared in finally, so they reset even if the task faults.
        /// </summary>
        private async Task<SessionProgress> RunAndWaitTaskAsync(Task<SessionProgress> task, TaskKind taskKind)
        {
            if (_isBusy)
                throw new InvalidOperationException(Resources.ArchiveBackupSession_RunAndWaitTaskAsync_Another_task_is_already_running_);

            try
            {
                _isBusy = true;
                _taskKind = taskKind;
                // A fault in the task is rethrown here, after which finally still clears the busy
                // state.
                await task;
                return task.Result;
            }
            finally
            {
                _isBusy = false;
                _taskKind = TaskKind.None;
            }
        }

        /// <summary>
        /// Each session operation follows the same pattern on a pool thread: request, block until
        /// the session ends the operation, then return a snapshot of its progress.
        /// </summary>
        private static Task<SessionProgress> CreateFilesAsync(ArchiveBackup.ArchiveBackupSession session)
        {
            return Task.Factory.StartNew(() =>
            {
                Trace.Write($"session.RequestCreateFiles()...");
                session.RequestCreateFiles();
                Trace.Write($"session.WaitForOperationEnd()...");
                session.WaitForOperationEnd();
                var progress = session.GetProgress();
                progress.Trace("CreateFilesAsync");
                return progress;
            });
        }

        private static Task<SessionProgress> DownloadAsync(ArchiveBackup.ArchiveBackupSession session)
        {
            return Task.Factory.StartNew(() =>
            {
                Trace.Write($"session.RequestDownload()...");
                session.RequestDownload();
                Trace.Write($"session.WaitForOperationEnd()...");
                session.WaitForOperationEnd();
                var progress = session.GetProgress();
                progress.Trace("DownloadAsync");
                return progress;
            });
        }

        private static Task<SessionProgress> GetStatiscticsAsync(ArchiveBackup.ArchiveBackupSession session)
        {
            var task = Task.Factory.StartNew(() =>
            {
                Trace.Write($"session.RequestStatistic()...");
                session.RequestStatistic();
                Trace.Write($"session.WaitForOperationEnd()...");
                session.WaitForOperationEnd();
                var progress = session.GetProgress();
                progress.Trace("GetStatiscticsAsync");
                return progress;
            });

            return task;
        }

        /// <summary>
        /// Must run after InitializeSession. Selected tracks keep only their selected streams;
        /// unselected tracks are removed whole.
        /// </summary>
        public void UpdateSelection(Data data)
        {
            foreach (var cameraItem in data.Channels)
            {
                foreach (var track in cameraItem.Tracks)
                {
                    if (track.IsSelected)
                    {
                        foreach (var stream in track.Streams)
                        {
                            if (!stream.IsSelected)
                            {
                                _session.RemoveStream(stream.Track.Server, stream.StreamId);
                            }
                        }
                    }
                    else
                    {
                        _session.RemoveTrack(track.Server, track.Channel.Guid);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any previous session, disposing it first. Only selected tracks are passed in
        /// with the current time range, and the progress snapshot is cleared, so Progress is null
        /// until the next UpdateProgress.
        /// </summary>
        public void InitializeSession(Data sourceData)
        {
            _session?.Dispose();
            _session = new ArchiveBackup.ArchiveBackupSession();
            _session.SetPath(ExportFolder);
            _session.SetLogin(_username,_password);

            var archiveBackupTracks = GetArchiveBackupTracks(sourceData.Objects.OfType<Track>().ToList());
            
            _session.SetArchiveBackupTracks(archiveBackupTracks, StartTime, EndTime);
            _progress = null;
        }

        /// <summary>
        /// Applies the current export folder and archive password settings just before a download,
        /// since they may change after InitializeSession.
        /// </summary>
        public void PrepareForDownload()
        {
            _session.SetPath(ExportFolder);
            _session.SetEncryptionPassword(ArchivePassword);
            _session.SetEncryptionPasswordHint(ArchivePasswordHint);
        }

        /// <summary>
        /// Builds a copy of the stored tracks that keeps every server but only the tracks whose
        /// matching UI track is selected.
        /// </summary>
        private ArchiveBackupTracks GetArchiveBackupTracks(IList<Track> tracks)
        {
            var servers = _archiveBackupTracks.Servers.ToDictionary(x => x.Id, x=>x);
            var archTracks = new ArchiveBackupTracks();

            foreach (var server in _archiveBackupTracks.Servers)
            {
                archTracks.Servers.Add(server);
            }
           
            foreach (var archiveTrack in _archiveBackupTracks.ArchiveTracks)
            {
                // Single throws unless exactly one UI track matches the channel guid and the
                // server connection string, and the dictionary lookup throws if a track's ServerId
                // is not among the servers.
                var track = tracks.Single(x => x.Channel.Guid == archiveTrack.Id && x.Server == servers[archiveTrack.ServerId].ConnectionData);
                if (track.IsSelected)
                {
                    archTracks.ArchiveTracks.Add(archiveTrack);
                }
            }

           return archTracks;
        }

        public ArchiveBackupTracks GetArchiveBackupTracks()
        {
            return _archiveBackupTracks;
        }

        /// <summary>
        /// Raised synchronously on whichever thread calls UpdateProgress.
        /// </summary>
        public event EventHandler<SessionProgressEventArgs> Updated;

        [Ralsavel.Diagnostics.TracingIgnoreStackFrame]
        public void UpdateProgress()
        {
            // Reads the field once so the whole method works on the same session, even if
            // InitializeSession replaces it at the same time.
            var session = _session;
            if (session == null)
                throw new InvalidOperationException("No session");

            var progress = session.GetProgress();
            _progress = new ClientPogress(progress) { TaskKind = _taskKind };
            // The portable player copy is not tracked by the session, so its status is overridden
            // to Running while the copy is in progress.
            if (_taskKind == TaskKind.CopyPortablePlayer)
                _progress.Status = SessionProgressStatus.Running;
            _progress.Trace("UpdateProgress");
            var args = new SessionProgressEventArgs(_progress);
            OnUpdated(args);
        }

        private void OnUpdated(SessionProgressEventArgs e)
        {
            Updated?.Invoke(this, e);
        }

        /// <summary>
        /// Returns false if there is no session or the file cannot be written. Only the username
        /// and server are saved, not the passwords, so the restoring constructor takes them again.
        /// </summary>
        public bool SaveTask()
        {
            if (_session == null)
                return false;

            var progress = _session.GetSerializedProgress();

            var task = new ArchiveBackupTask()
            {
                Username = _username,
                Server = _server,
                StartTime = StartTime,
                EndTime = EndTime,
                ExportFolder = ExportFolder,
                Progress = progress,
                ArchiveBackupTracks = _archiveBackupTracks
            };

            var serializedTask = task.SerializeXml();

            string file;
            try
            {
                file = Path.Combine(ConfigurationDirectory.GetDir(), _file);
                System.IO.File.WriteAllText(file, serializedTask);
                return true; 
            }
            catch 
            {                
            }

            return false;
        }

        /// <summary>
        /// Returns true when the file is absent or deleted, false if the delete fails.
        /// </summary>
        public static bool RemoveTask()
        {
            var folder = ConfigurationDirectory.GetDir();

            var file = Path.Combine(folder, _file);

            try
            {
                if (System.IO.File.Exists(file))
                    System.IO.File.Delete(file);
                return true;
            }
            catch  
            {               
            }

            return false;
        }

        /// <summary>
        /// Returns null when the configuration folder is empty, the file is absent, or reading or
        /// deserializing fails.
        /// </summary>
        public static ArchiveBackupTask LoadArchiveBackupTask()
        {                      
            var folder = ConfigurationDirectory.GetDir();

            if (string.IsNullOrWhiteSpace(folder))
                return null;

            var file = Path.Combine(folder, _file);

            if (!System.IO.File.Exists(file))
                return null;

            try
            {
                var xml = System.IO.File.ReadAllText(file);
                var task = xml.DeserializeXml<ArchiveBackupTask>();
                return task;
            }
            catch 
            {                
            }
            return null;
        }

        /// <summary>
        /// Copies the portable player tree into the export folder itself. Returns an empty progress
        /// whether or not the source folder exists.
        /// </summary>
        private SessionProgress CopyPortablePlayer()
        {
            var portablePlayerPath = Path.Combine(ReflectionHelpers.GetDirectoryName(Assembly.GetExecutingAssembly()), PortablePlayerDirectory);
            // Combining a single path returns ExportFolder unchanged.
            var path = Path.Combine(new[] { ExportFolder });
            
            if (!Directory.Exists(portablePlayerPath))
                return new SessionProgress();

            Misc.CopyFilesRecursively(portablePlayerPath, path);

            return new SessionProgress();
        }

        public class SessionProgressEventArgs : EventArgs
        {
            private readonly ClientPogress _progress;

            public SessionProgressEventArgs(ClientPogress progress)
            {
                _progress = progress;
            }

            public ClientPogress Progress
            {
                get { return _progress; }
            }
        }

        /// <summary>
        /// Caches the configuration folder after the first call: LocalApplicationData, plus the
        /// entry assembly's company name with spaces replaced by underscores and the product name.
        /// A company of "A B" with product "P" gives LocalApplicationData\A_B\P\; with no company
        /// name, the folder is LocalApplicationData alone.
        /// </summary>
        internal static class ConfigurationDirectory
        {
            private static string _dir;
            private static FileVersionInfo _versionInfo;

            public static string GetDir()
            {
                if (string.IsNullOrEmpty(_dir))
                {
                    _versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                    _dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    // The product subfolder is added only together with the company folder and
                    // ends with a trailing backslash.
                    if (!string.IsNullOrEmpty(_versionInfo.CompanyName))
                    {
                        _dir = Path.Combine(_dir, _versionInfo.CompanyName.Replace(" ", "_"),
                            _versionInfo.ProductName + @"\");
                    }
                }
                return _dir;
            }
        }
    }
}
