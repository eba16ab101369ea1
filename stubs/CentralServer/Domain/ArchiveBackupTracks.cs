// Stand-in for the central server's archive backup data contract: the servers and the archive
// tracks (one per channel and server) that a backup can read.
using System.Collections.Generic;

namespace CentralServer
{
    public class ArchiveBackupTracks
    {
        public List<Server> Servers = new List<Server>();
        public List<ArchiveTrack> ArchiveTracks = new List<ArchiveTrack>();

        public class Server
        {
            public int Id;
            public string Title;
            public string ConnectionData;
        }

        public class ArchiveTrack
        {
            /// <summary>The channel's guid.</summary>
            public string Id;
            public string Title;
            public int ServerId;
        }
    }
}
