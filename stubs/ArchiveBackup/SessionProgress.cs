// Stand-in for the native archive backup engine's progress report: the session's status and, for
// each track, stream and file, its sizes and result.
using System.Collections.Generic;
using CentralServer;

namespace ArchiveBackup
{
    public enum SessionProgressStatus
    {
        None,
        /// <summary>Statistics are being gathered.</summary>
        Running,
        /// <summary>The statistics or the download finished.</summary>
        Completed,
        CreatingFiles,
        /// <summary>The files are created and wait for the download.</summary>
        Ready,
        Downloading,
        Stopping,
        /// <summary>The operation ended on an error.</summary>
        Stopped,
        /// <summary>A stop was requested and the operation is winding down.</summary>
        ShutdownRequested,
        /// <summary>The operation stopped on request.</summary>
        ShutdownCompleted,
    }

    public enum TrackProgressStatus
    {
        NONE,
        IN_PROGRESS,
        COMPLETED,
    }

    public class SessionProgress
    {
        public SessionProgressStatus Status;
        public int hResult;
        public ulong TotalSize;
        public ulong ProcessedSize;
        public List<TrackProgress> Tracks = new List<TrackProgress>();
        public List<StreamProgress> Streams = new List<StreamProgress>();
    }

    public class TrackProgress
    {
        /// <summary>The channel's guid.</summary>
        public string Guid;
        public string Title;
        /// <summary>The server's connection data.</summary>
        public string Server;
        public int hResult;
        public TrackProgressStatus Status;
    }

    public class StreamProgress
    {
        public string TrackGuid;
        public string Server;
        /// <summary>Unique on its server: the channel guid and the stream folder, "guid/Video".</summary>
        public string Id;
        public RecordingStreamTypes Type;
        public ulong TotalSize;
        public ulong ProcessedSize;
        public int hResult;
        /// <summary>False for a stream without data in the range or one removed from the session.</summary>
        public bool Enabled;
        public List<FileProgress> Files = new List<FileProgress>();
    }

    /// <summary>One recorded file: the byte range OffsetFrom..OffsetTo of its media (mdat) and the index (mixt) written beside it.</summary>
    public class FileProgress
    {
        public string MdatFileName;
        public string MixtFileName;
        public ulong OffsetFrom;
        public ulong OffsetTo;
        public ulong TotalSize;
        /// <summary>While files are created: TotalSize once the file is created; while downloading: the bytes copied.</summary>
        public ulong ProcessedSize;
        public int hResult;
    }
}
