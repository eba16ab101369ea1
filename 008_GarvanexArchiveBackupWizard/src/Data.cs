/*
 * Holds the in-memory model of an archive backup: a flat list of folders built from visual-group
 * resources, and a channel, track, stream and file tree built from server track lists and session
 * progress. Fill and Update look up nodes by key and reuse existing ones, and every new tree node
 * is also put into Objects. Update copies sizes, status codes and selection from progress and
 * pushes selection up to parents. Recalcualte must run afterwards to roll sizes up to tracks,
 * channels and the totals, and to set completion flags and file counts.
 */
using System.Collections.Generic;
using System.Linq;
using CentralServer;
using Clt.DomainResources;

namespace Garvanex.ArchiveBackupWizard
{
  public class Data
  {
    /// <summary>
    /// CompletedFilesCount and SelectedFilesCount are filled by Recalcualte: the selected files,
    /// and the selected files whose processed size reached their selected size.
    /// </summary>
    public int CompletedFilesCount;
    public readonly List<Channel> Channels = new List<Channel>();
    public readonly List<Folder> Folders = new List<Folder>();
    /// <summary>
    /// Every Channel, Track, Stream and File created by Fill or Update, held as a set of objects.
    /// </summary>
    public readonly ISet<object> Objects = new HashSet<object>();
    public ulong ProcessedSize;
    public int SelectedFilesCount;
    public ulong SelectedSize;
    public ArchiveBackup.ArchiveBackupSession Session;
    public ulong TotalSize;

    /// <summary>
    /// Clears the totals, channels and Objects; Folders, Session and the two file counts keep their
    /// values.
    /// </summary>
    public void Reset()
    {
      TotalSize = 0;
      SelectedSize = 0;
      ProcessedSize = 0;
      Channels.Clear();
      Objects.Clear();
    }

    public void CreateFolders(ArchiveBackupSession session)
    {
      Folders.Clear();

      // Builds one folder per visual-group resource, keyed by Id; ToDictionary throws if two
      // groups share an Id.
      var foldersByIds =
        session.GetResources()
          .Where(x => x.Type == ResourceType.VisualGroup)
          .Select(visualGroup => new Folder
          {
            Title = visualGroup.Title,
            Id = visualGroup.Id
          }).ToDictionary(folder => folder.Id);

      foreach (var folderInfo in foldersByIds)
      {
        var folder = folderInfo.Value;

        // Attaches the folder under each parent named in a relation when that parent is itself a
        // folder; relations to other resource types are skipped, and a folder with two such
        // parents appears under both.
        foreach (var relation in session.GetRelations().Where(x => x.ChildId == folder.Id))
        {
          Folder parent;

          if (foldersByIds.TryGetValue(relation.ParentId, out parent))
          {
            parent.Folders.Add(folder);
          }
        }
      }

      // Every folder, nested or not, also goes into the flat Folders list.
      foreach (var f in foldersByIds)
        Folders.Add(f.Value);
    }

    public void Fill(CentralServer.ArchiveBackupTracks archiveBackupTracks)
    {
      // Servers are keyed by Id: duplicate Ids make ToDictionary throw, and a track whose ServerId
      // is missing makes the lookup below throw KeyNotFoundException.
      var servers = archiveBackupTracks.Servers.ToDictionary(x => x.Id, x => x);

      foreach (var archiveTrack in archiveBackupTracks.ArchiveTracks)
      {
        // Channels are matched by Guid and tracks by the server's connection data, so calling Fill
        // again adds only unseen nodes; sizes and status are left for Update.
        var channel = Channels.SingleOrDefault(x => x.Guid == archiveTrack.Id);

        if (channel == null)
        {
          channel = new Channel(archiveTrack.Id, archiveTrack.Title);
          Channels.Add(channel);
          Objects.Add(channel);
        }

        var server = servers[archiveTrack.ServerId];
        var track = channel.Tracks.SingleOrDefault(x => x.Server == server.ConnectionData);

        if (track == null)
        {
          track = new Track(channel, server.ConnectionData);
          channel.Tracks.Add(track);
          Objects.Add(track);
        }
      }
    }

    public void Update(ArchiveBackup.SessionProgress progress)
    {
      // A null progress leaves the model unchanged.
      if (progress == null)
        return;

      foreach (var trackProgress in progress.Tracks)
      {
        var channel = Channels.SingleOrDefault(x => x.Guid == trackProgress.Guid);

        if (channel == null)
        {
          channel = new Channel(trackProgress.Guid, trackProgress.Title);
          Channels.Add(channel);
          Objects.Add(channel);
        }

        var track = channel.Tracks.SingleOrDefault(x => x.Server == trackProgress.Server);

        if (track == null)
        {
          track = new Track(channel, trackProgress.Server);
          channel.Tracks.Add(track);
          Objects.Add(track);
        }

        track.HResult = trackProgress.hResult;
        track.Status = trackProgress.Status;
      }

      // Streams are located with Single, so each stream's track guid and server must match a track
      // already in the tree from this or an earlier call, or it throws.
      foreach (var streamProgress in progress.Streams)
      {
        var channel = Channels.Single(x => x.Guid == streamProgress.TrackGuid);
        var track = channel.Tracks.Single(x => x.Server == streamProgress.Server);
        var stream = track.Streams.SingleOrDefault(x => x.StreamId == streamProgress.Id);

        if (stream == null)
        {
          stream = new Stream(track, streamProgress.Id, streamProgress.Type);
          track.Streams.Add(stream);
          Objects.Add(stream);
        }

        stream.TotalSize = streamProgress.TotalSize;
        // A stream's selected size is its full total size.
        stream.SelectedSize = streamProgress.TotalSize;
        stream.ProcessedSize = streamProgress.ProcessedSize;
        stream.HResult = streamProgress.hResult;
        stream.IsSelected = streamProgress.Enabled;

        // Selection only moves upward here: a disabled stream never clears a track or channel flag
        // set earlier.
        if (stream.IsSelected)
        {
          stream.Track.IsSelected = true;
          stream.Track.Channel.IsSelected = true;
        }

        foreach (var fileProgress in streamProgress.Files)
        {
          // Files are keyed by the pair of file names within their stream.
          var file =
            stream.Files.SingleOrDefault(
              x => x.MdatFileName == fileProgress.MdatFileName && x.MixtFileName == fileProgress.MixtFileName);

          if (file == null)
          {
            file = new File(stream, fileProgress.MdatFileName, fileProgress.MixtFileName);
            stream.Files.Add(file);
            Objects.Add(file);
          }

          file.OffsetFrom = fileProgress.OffsetFrom;
          file.OffsetTo = fileProgress.OffsetTo;
          file.ProcessedSize = fileProgress.ProcessedSize;
          file.TotalSize = fileProgress.TotalSize;
          file.HResult = fileProgress.hResult;
          file.SelectedSize = fileProgress.TotalSize;
          // Each file takes its selection from the stream's Enabled flag, not from its own
          // progress.
          file.IsSelected = streamProgress.Enabled;

          if (file.IsSelected)
          {
            stream.IsSelected = true;
            stream.Track.IsSelected = true;
            stream.Track.Channel.IsSelected = true;
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds sizes bottom-up. Stream sizes are not derived from their files; streams are summed
    /// into tracks, tracks into channels, and channels into the totals, and a child's selected size
    /// is added only when that child is selected. Example: a selected stream with TotalSize 100 and
    /// ProcessedSize 40, in a selected track of a selected channel, adds 100, 40 and 100 to
    /// TotalSize, ProcessedSize and SelectedSize.
    /// </summary>
    public void Recalcualte()
    {
      ProcessedSize = 0;
      TotalSize = 0;
      SelectedSize = 0;
      CompletedFilesCount = 0;
      SelectedFilesCount = 0;

      foreach (var channel in Channels)
      {
        channel.ProcessedSize = 0;
        channel.TotalSize = 0;
        channel.SelectedSize = 0;

        foreach (var track in channel.Tracks)
        {
          track.SelectedSize = 0;
          track.TotalSize = 0;
          track.ProcessedSize = 0;

          foreach (var stream in track.Streams)
          {
            foreach (var file in stream.Files)
            {
              // A file with SelectedSize 0 counts as completed, whatever its processed size.
              file.IsCompleted = file.ProcessedSize >= file.SelectedSize;
              // Counts only the files that are selected.
              if (file.IsSelected)
                SelectedFilesCount++;

              if (file.IsSelected && file.IsCompleted)
                CompletedFilesCount++;
            }

            track.TotalSize += stream.TotalSize;
            track.ProcessedSize += stream.ProcessedSize;

            if (stream.IsSelected)
            {
              track.SelectedSize += stream.SelectedSize;
            }

            // All is true on an empty list, so a stream without files, or a track without streams,
            // is marked completed.
            stream.IsCompleted = stream.Files.All(x => x.IsCompleted);
          }

          channel.TotalSize += track.TotalSize;
          channel.ProcessedSize += track.ProcessedSize;

          if (track.IsSelected)
          {
            channel.SelectedSize += track.SelectedSize;
          }

          track.IsCompleted = track.Streams.All(x => x.IsCompleted);
        }

        TotalSize += channel.TotalSize;
        ProcessedSize += channel.ProcessedSize;

        if (channel.IsSelected)
        {
          SelectedSize += channel.SelectedSize;
        }
      }
    }
  }
}
