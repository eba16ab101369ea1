// Stand-in for the native archive backup engine. It reads each track's recorded streams from the
// stand-in server's archive folder (CentralServer.StandInServer: archive/<channel guid>/<stream
// type>/<yyyyMMddHHmmss>-<yyyyMMddHHmmss>.mdat, the bytes of a file spread evenly over its time
// span): it computes the statistics of the time range, creates the file list and the export files,
// downloads by copying each file's byte range into the export folder (AES-CTR encrypted when a
// password is set), stops on request, and serializes its progress so that a later session resumes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using CentralServer;

namespace ArchiveBackup
{
    public class ArchiveBackupSession : IDisposable
    {
        public const string KeyFileName = "backup.key";
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);
        private const int E_CONNECTION_REFUSED = unchecked((int)0x800704C9);
        private const string TimeFormat = "yyyyMMddHHmmss";

        private readonly object _lock = new object();
        private State _state = new State();
        private string _user;
        private string _password;
        private string _path;
        private string _encryptionPassword;
        private string _encryptionPasswordHint;
        private Thread _worker;
        private bool _running;
        private volatile bool _stopRequested;

        public void SetLogin(string user, string password)
        {
            _user = user;
            _password = password;
        }

        public void SetPath(string path)
        {
            _path = path;
        }

        public void SetEncryptionPassword(string password)
        {
            _encryptionPassword = password;
        }

        public void SetEncryptionPasswordHint(string hint)
        {
            _encryptionPasswordHint = hint;
        }

        public void SetArchiveBackupTracks(ArchiveBackupTracks tracks, DateTime startTime, DateTime endTime)
        {
            var servers = tracks.Servers.ToDictionary(x => x.Id);
            lock (_lock)
            {
                _state = new State { StartTime = startTime, EndTime = endTime };
                foreach (var track in tracks.ArchiveTracks)
                    _state.Progress.Tracks.Add(new TrackProgress { Guid = track.Id, Title = track.Title, Server = servers[track.ServerId].ConnectionData });
            }
        }

        public void RemoveTrack(string server, string guid)
        {
            lock (_lock)
            {
                _state.Progress.Tracks.RemoveAll(x => x.Server == server && x.Guid == guid);
                _state.Progress.Streams.RemoveAll(x => x.Server == server && x.TrackGuid == guid);
                Sum();
            }
        }

        public void RemoveStream(string server, string streamId)
        {
            lock (_lock)
            {
                foreach (var stream in _state.Progress.Streams.Where(x => x.Server == server && x.Id == streamId))
                    stream.Enabled = false;
                Sum();
            }
        }

        public void RequestStatistic()
        {
            Run(Statistic);
        }

        public void RequestCreateFiles()
        {
            Run(CreateFiles);
        }

        public void RequestDownload()
        {
            Run(Download);
        }

        public void RequestStop()
        {
            lock (_lock)
            {
                _stopRequested = true;
                _state.Progress.Status = _running ? SessionProgressStatus.ShutdownRequested : SessionProgressStatus.ShutdownCompleted;
            }
        }

        public void WaitForOperationEnd()
        {
            _worker?.Join();
        }

        public SessionProgress GetProgress()
        {
            lock (_lock)
            {
                return Copy(_state.Progress);
            }
        }

        public string GetSerializedProgress()
        {
            var writer = new StringWriter(CultureInfo.InvariantCulture);
            lock (_lock)
            {
                new XmlSerializer(typeof(State)).Serialize(writer, _state);
            }
            return writer.ToString();
        }

        /// <summary>Restores a saved session; a download stopped or interrupted there goes on from where it was.</summary>
        public void SetSerializedProgress(string progress)
        {
            var state = (State)new XmlSerializer(typeof(State)).Deserialize(new StringReader(progress));
            var status = state.Progress.Status;
            if (status != SessionProgressStatus.Completed && status != SessionProgressStatus.Ready)
                state.Progress.Status = state.DownloadStarted ? SessionProgressStatus.ShutdownCompleted : SessionProgressStatus.None;
            lock (_lock)
            {
                _state = state;
            }
        }

        public void Dispose()
        {
            RequestStop();
            WaitForOperationEnd();
        }

        private void Run(Action operation)
        {
            lock (_lock)
            {
                if (_running)
                    throw new InvalidOperationException("An operation is running.");
                _stopRequested = false;
                _running = true;
                _worker = new Thread(() =>
                {
                    try
                    {
                        operation();
                    }
                    catch (Exception ex)
                    {
                        lock (_lock)
                        {
                            _state.Progress.hResult = ex.HResult != 0 ? ex.HResult : E_FAIL;
                            _state.Progress.Status = SessionProgressStatus.Stopped;
                        }
                    }
                    finally
                    {
                        lock (_lock)
                        {
                            // A requested stop always ends in ShutdownCompleted, which the caller waits for.
                            if (_stopRequested)
                                _state.Progress.Status = SessionProgressStatus.ShutdownCompleted;
                            _running = false;
                        }
                    }
                }) { IsBackground = true, Name = "ArchiveBackup" };
                _worker.Start();
            }
        }

        private void SetStatus(SessionProgressStatus status)
        {
            lock (_lock)
            {
                if (!_stopRequested)
                    _state.Progress.Status = status;
            }
        }

        private void Statistic()
        {
            List<TrackProgress> tracks;
            lock (_lock)
            {
                _state.Progress.Status = SessionProgressStatus.Running;
                _state.Progress.hResult = 0;
                _state.Progress.Streams.Clear();
                tracks = _state.Progress.Tracks.ToList();
                foreach (var track in tracks)
                {
                    track.Status = TrackProgressStatus.NONE;
                    track.hResult = 0;
                }
                Sum();
            }
            foreach (var track in tracks)
            {
                if (_stopRequested)
                    return;
                lock (_lock)
                    track.Status = TrackProgressStatus.IN_PROGRESS;
                Thread.Sleep(StandInServer.Latency);
                var hResult = Connect(track.Server);
                var streams = new List<StreamProgress>();
                var folder = Path.Combine(StandInServer.ArchiveFolder, track.Guid);
                if (hResult == 0 && Directory.Exists(folder))
                {
                    foreach (var streamFolder in Directory.GetDirectories(folder).OrderBy(x => x, StringComparer.Ordinal))
                    {
                        RecordingStreamTypes type;
                        var name = Path.GetFileName(streamFolder);
                        if (!Enum.TryParse(name, out type))
                            continue;
                        var stream = new StreamProgress { TrackGuid = track.Guid, Server = track.Server, Id = track.Guid + "/" + name, Type = type };
                        stream.TotalSize = (ulong)ListFiles(stream).Sum(x => (decimal)x.TotalSize);
                        stream.Enabled = stream.TotalSize > 0;
                        streams.Add(stream);
                    }
                }
                lock (_lock)
                {
                    track.hResult = hResult;
                    track.Status = TrackProgressStatus.COMPLETED;
                    _state.Progress.Streams.AddRange(streams);
                    Sum();
                }
            }
            lock (_lock)
            {
                // The session fails only when no track could be read.
                if (tracks.Count > 0 && tracks.All(x => x.hResult != 0))
                    _state.Progress.hResult = tracks[0].hResult;
            }
            SetStatus(SessionProgressStatus.Completed);
        }

        private void CreateFiles()
        {
            List<StreamProgress> streams;
            lock (_lock)
            {
                _state.Progress.Status = SessionProgressStatus.CreatingFiles;
                _state.Progress.hResult = 0;
                _state.DownloadStarted = false;
                streams = _state.Progress.Streams.Where(x => x.Enabled).ToList();
                foreach (var stream in _state.Progress.Streams)
                    stream.Files.Clear();
            }
            Directory.CreateDirectory(_path);
            WriteKeyFile();
            foreach (var stream in streams)
            {
                var files = ListFiles(stream);
                lock (_lock)
                    stream.Files.AddRange(files);
                Directory.CreateDirectory(Path.Combine(_path, stream.Id));
                foreach (var file in files)
                {
                    if (_stopRequested)
                        return;
                    Thread.Sleep(StandInServer.Latency);
                    using (var mdat = new FileStream(ExportPath(stream, file.MdatFileName), FileMode.Create))
                        mdat.SetLength((long)file.TotalSize);
                    System.IO.File.WriteAllText(ExportPath(stream, file.MixtFileName), string.Format(CultureInfo.InvariantCulture,
                        "source={0}/{1}\noffset={2}\nlength={3}\nencrypted={4}\n", stream.Id, file.MdatFileName, file.OffsetFrom, file.TotalSize, !string.IsNullOrEmpty(_encryptionPassword)));
                    lock (_lock)
                        file.ProcessedSize = file.TotalSize;
                }
            }
            SetStatus(SessionProgressStatus.Ready);
        }

        private void Download()
        {
            List<StreamProgress> streams;
            lock (_lock)
            {
                _state.Progress.Status = SessionProgressStatus.Downloading;
                _state.Progress.hResult = 0;
                streams = _state.Progress.Streams.Where(x => x.Enabled).ToList();
                // The first download starts every file over; a resumed one goes on from the bytes copied.
                if (!_state.DownloadStarted)
                {
                    foreach (var file in streams.SelectMany(x => x.Files))
                        file.ProcessedSize = 0;
                    _state.DownloadStarted = true;
                }
                Sum();
            }
            var key = ReadKey();
            var buffer = new byte[64 * 1024];
            foreach (var stream in streams)
            {
                var source = Path.Combine(StandInServer.ArchiveFolder, stream.Id);
                foreach (var file in stream.Files.Where(x => x.ProcessedSize < x.TotalSize))
                {
                    if (_stopRequested)
                        return;
                    var hResult = Connect(stream.Server);
                    if (hResult != 0)
                        throw new IOException("The archive server can't be reached.", hResult);
                    Thread.Sleep(StandInServer.Latency);
                    using (var input = new FileStream(Path.Combine(source, file.MdatFileName), FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var output = new FileStream(ExportPath(stream, file.MdatFileName), FileMode.Open, FileAccess.Write))
                    {
                        while (file.ProcessedSize < file.TotalSize)
                        {
                            if (_stopRequested)
                                return;
                            var position = file.ProcessedSize;
                            input.Position = (long)(file.OffsetFrom + position);
                            output.Position = (long)position;
                            var count = input.Read(buffer, 0, (int)Math.Min((ulong)buffer.Length, file.TotalSize - position));
                            if (count == 0)
                                throw new EndOfStreamException(file.MdatFileName);
                            if (key != null)
                                Encrypt(key, stream.Id + "/" + file.MdatFileName, position, buffer, count);
                            output.Write(buffer, 0, count);
                            output.Flush();
                            lock (_lock)
                            {
                                file.ProcessedSize += (ulong)count;
                                Sum();
                            }
                            Thread.Sleep(TimeSpan.FromSeconds((double)count / Math.Max(1, StandInServer.BytesPerSecond)));
                        }
                    }
                }
            }
            SetStatus(SessionProgressStatus.Completed);
        }

        private int Connect(string server)
        {
            if (!StandInServer.IsRunning(server))
                return E_CONNECTION_REFUSED;
            return StandInServer.Login(_user, _password) == null ? E_ACCESSDENIED : 0;
        }

        /// <summary>The recorded files of a stream that overlap the time range, with the byte range of each.</summary>
        private List<FileProgress> ListFiles(StreamProgress stream)
        {
            var result = new List<FileProgress>();
            var folder = Path.Combine(StandInServer.ArchiveFolder, stream.Id);
            if (!Directory.Exists(folder))
                return result;
            foreach (var path in Directory.GetFiles(folder, "*.mdat").OrderBy(x => x, StringComparer.Ordinal))
            {
                var name = Path.GetFileNameWithoutExtension(path).Split('-');
                DateTime start, end;
                if (name.Length != 2 ||
                    !DateTime.TryParseExact(name[0], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out start) ||
                    !DateTime.TryParseExact(name[1], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out end) ||
                    end <= start)
                    continue;
                var from = Max(start, _state.StartTime.ToUniversalTime());
                var to = Min(end, _state.EndTime.ToUniversalTime());
                if (to <= from)
                    continue;
                var length = (ulong)new FileInfo(path).Length;
                var span = (end - start).Ticks;
                var file = new FileProgress
                {
                    MdatFileName = Path.GetFileName(path),
                    MixtFileName = Path.GetFileNameWithoutExtension(path) + ".mixt",
                    OffsetFrom = (ulong)((decimal)length * (from - start).Ticks / span),
                    OffsetTo = (ulong)((decimal)length * (to - start).Ticks / span),
                };
                file.TotalSize = file.OffsetTo - file.OffsetFrom;
                if (file.TotalSize > 0)
                    result.Add(file);
            }
            return result;
        }

        private string ExportPath(StreamProgress stream, string fileName)
        {
            return Path.Combine(_path, stream.Id, fileName);
        }

        /// <summary>Writes the salt, a check of the password and its hint when the backup is encrypted.</summary>
        private void WriteKeyFile()
        {
            var keyFile = Path.Combine(_path, KeyFileName);
            if (string.IsNullOrEmpty(_encryptionPassword))
            {
                System.IO.File.Delete(keyFile);
                return;
            }
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            var key = DeriveKey(_encryptionPassword, salt);
            System.IO.File.WriteAllLines(keyFile, new[] { Convert.ToBase64String(salt), Convert.ToBase64String(Check(key)), _encryptionPasswordHint ?? "" });
        }

        /// <summary>The key of an encrypted backup; throws when the password is missing or wrong.</summary>
        private byte[] ReadKey()
        {
            var keyFile = Path.Combine(_path, KeyFileName);
            if (!System.IO.File.Exists(keyFile))
                return null;
            var lines = System.IO.File.ReadAllLines(keyFile);
            var key = DeriveKey(_encryptionPassword ?? "", Convert.FromBase64String(lines[0]));
            if (string.IsNullOrEmpty(_encryptionPassword) || Convert.ToBase64String(Check(key)) != lines[1])
                throw new UnauthorizedAccessException("The archive password is wrong.");
            return key;
        }

        public static byte[] DeriveKey(string password, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), salt, 10000))
                return derive.GetBytes(32);
        }

        private static byte[] Check(byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
                return hmac.ComputeHash(Encoding.UTF8.GetBytes("archive backup"));
        }

        /// <summary>AES in counter mode: the bytes at position of the file named path, in place (the same call decrypts).</summary>
        public static void Encrypt(byte[] key, string path, ulong position, byte[] buffer, int count)
        {
            byte[] nonce;
            using (var sha = SHA256.Create())
                nonce = sha.ComputeHash(Encoding.UTF8.GetBytes(path));
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (var encryptor = aes.CreateEncryptor(key, null))
                {
                    var counter = new byte[16];
                    var block = new byte[16];
                    Array.Copy(nonce, counter, 8);
                    for (var i = 0; i < count;)
                    {
                        var offset = position + (ulong)i;
                        BitConverter.GetBytes(offset / 16).CopyTo(counter, 8);
                        encryptor.TransformBlock(counter, 0, 16, block, 0);
                        for (var j = (int)(offset % 16); j < 16 && i < count; j++, i++)
                            buffer[i] ^= block[j];
                    }
                }
            }
        }

        /// <summary>Sums the stream sizes into the session's; call under the lock.</summary>
        private void Sum()
        {
            foreach (var stream in _state.Progress.Streams.Where(x => x.Files.Count > 0 && _state.DownloadStarted))
                stream.ProcessedSize = (ulong)stream.Files.Sum(x => (decimal)x.ProcessedSize);
            var enabled = _state.Progress.Streams.Where(x => x.Enabled).ToList();
            _state.Progress.TotalSize = (ulong)enabled.Sum(x => (decimal)x.TotalSize);
            _state.Progress.ProcessedSize = (ulong)enabled.Sum(x => (decimal)x.ProcessedSize);
        }

        private static SessionProgress Copy(SessionProgress progress)
        {
            return new SessionProgress
            {
                Status = progress.Status,
                hResult = progress.hResult,
                TotalSize = progress.TotalSize,
                ProcessedSize = progress.ProcessedSize,
                Tracks = progress.Tracks.Select(x => new TrackProgress { Guid = x.Guid, Title = x.Title, Server = x.Server, hResult = x.hResult, Status = x.Status }).ToList(),
                Streams = progress.Streams.Select(x => new StreamProgress
                {
                    TrackGuid = x.TrackGuid, Server = x.Server, Id = x.Id, Type = x.Type, TotalSize = x.TotalSize, ProcessedSize = x.ProcessedSize, hResult = x.hResult, Enabled = x.Enabled,
                    Files = x.Files.Select(f => new FileProgress
                    {
                        MdatFileName = f.MdatFileName, MixtFileName = f.MixtFileName, OffsetFrom = f.OffsetFrom, OffsetTo = f.OffsetTo, TotalSize = f.TotalSize, ProcessedSize = f.ProcessedSize, hResult = f.hResult
                    }).ToList(),
                }).ToList(),
            };
        }

        private static DateTime Max(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }

        private static DateTime Min(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }

        /// <summary>What the session saves and restores.</summary>
        public class State
        {
            public DateTime StartTime;
            public DateTime EndTime;
            public bool DownloadStarted;
            public SessionProgress Progress = new SessionProgress();
        }
    }
}
