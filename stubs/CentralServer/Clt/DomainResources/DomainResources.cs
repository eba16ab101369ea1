// Stand-in for the client library's domain resources: the snapshot of a video management server's
// domain (servers, visual groups, channels, their relations and archive tracks) as the console
// receives it. The stand-in server (CentralServer.StandInServer) fills it from its data file.
using System;
using System.Collections.Generic;

namespace Clt.DomainResources
{
    public enum ResourceType
    {
        Server,
        VisualGroup,
        Channel,
    }

    public class Resource
    {
        public int Id;
        public ResourceType Type;
        public string Title;
    }

    public class Server : Resource
    {
        public string ConnectionString;
    }

    public class Camera : Resource
    {
        /// <summary>The channel's guid.</summary>
        public string SystemId;
    }

    /// <summary>Places the resource ChildId inside the visual group ParentId.</summary>
    public class Relation
    {
        public int ParentId;
        public int ChildId;
    }

    public class ArchiveTrack
    {
        public string ChannelGuid;
        public string Title;
        public int ServerIdentifier;
    }

    public class ResourceChanges<T>
    {
        public readonly List<T> Added = new List<T>();
    }

    public class DomainResourceUpdatingEventArgs : EventArgs
    {
        /// <summary>Every resource: servers, visual groups and channels.</summary>
        public readonly ResourceChanges<Resource> Resources = new ResourceChanges<Resource>();
        public readonly ResourceChanges<Server> Servers = new ResourceChanges<Server>();
        public readonly ResourceChanges<Camera> Channels = new ResourceChanges<Camera>();
        public readonly List<Relation> AddedResourceRelations = new List<Relation>();
        public readonly List<ArchiveTrack> UpdatedArchiveTracks = new List<ArchiveTrack>();
    }
}
