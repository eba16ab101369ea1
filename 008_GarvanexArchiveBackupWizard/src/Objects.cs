/*
 * Nodes of the backup tree: channels hold tracks, tracks hold streams and streams hold files, and
 * each child keeps a read-only reference to its parent. A node's identity comes from its
 * constructor values: a channel's Guid, a track's Server within its channel, a stream's StreamId
 * within its track, and a file's two names within its stream.
 */
using System.Collections.Generic;
using Garvanex.Infrastructure;

namespace Garvanex.ArchiveBackupWizard
{
  public class Channel : DataObject
  {
    public readonly string Guid;
    public readonly List<Track> Tracks = new List<Track>();
    public readonly string Title;

    public Channel(string guid, string title)
    {
      Guid = guid;
      Title = title;
    }
  }

  public class Track : DataObject
  {
    public readonly Channel Channel;
    public readonly string Server;
    public readonly List<Stream> Streams = new List<Stream>();
    /// <summary>
    /// Status is copied from session progress by Data.Update.
    /// </summary>
    public ArchiveBackup.TrackProgressStatus Status;

    public Track(Channel channel, string server)
    {
      Channel = channel;
      Server = server;
    }
  }

  public class Stream : DataObject
  {
    public readonly List<File> Files = new List<File>();
    public readonly string StreamId;
    public readonly Track Track;
    public readonly CentralServer.RecordingStreamTypes Type;

    public Stream(Track track, string streamId, CentralServer.RecordingStreamTypes type)
    {
      Track = track;
      StreamId = streamId;
      Type = type;
    }
  }

  public class File : DataObject
  {
    public readonly string MdatFileName;
    public readonly string MixtFileName;
    public readonly Stream Stream;
    /// <summary>
    /// OffsetFrom and OffsetTo are copied from file progress on each update.
    /// </summary>
    public ulong OffsetFrom;
    public ulong OffsetTo;

    /// <summary>
    /// The mixFileName argument is stored as MixtFileName.
    /// </summary>
    public File(Stream stream, string mdatFileName, string mixFileName)
    {
      Stream = stream;
      MdatFileName = mdatFileName;
      MixtFileName = mixFileName;
    }
  }
}
