// Stand-in for the video management server that the console connects to. The server is a folder
// on this machine: domain.xml holds its users and its domain (servers, visual groups, channels,
// archive tracks), and archive/ holds the recorded streams that the archive backup engine reads
// (archive/<channel guid>/<stream type>/<yyyyMMddHHmmss>-<yyyyMMddHHmmss>.mdat, times in UTC).
// A server address reaches it only when it names this machine; the server runs while domain.xml
// exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Clt.DomainResources;

namespace CentralServer
{
    public static class StandInServer
    {
        public const string DataFileName = "domain.xml";

        /// <summary>The server's folder; the program that hosts the stand-in sets it.</summary>
        public static string Folder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garvanex", "StandInServer");

        /// <summary>How long one request to the server takes (the archive engine makes one per track and per file).</summary>
        public static TimeSpan Latency { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>How many bytes a second the archive engine reads from the server.</summary>
        public static long BytesPerSecond { get; set; } = 2 * 1024 * 1024;

        public static string ArchiveFolder
        {
            get { return Path.Combine(Folder, "archive"); }
        }

        /// <summary>True when the address (host, host:port or a URI) names this machine.</summary>
        private static bool IsThisMachine(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;
            var host = address.Contains("://") ? new Uri(address).Host : address.Split(':')[0];
            try
            {
                var local = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(x => x.GetIPProperties().UnicastAddresses).Select(x => x.Address).ToList();
                return Dns.GetHostAddresses(host).Any(x => IPAddress.IsLoopback(x) || local.Contains(x));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsRunning(string address)
        {
            return IsThisMachine(address) && File.Exists(Path.Combine(Folder, DataFileName));
        }

        /// <summary>
        /// Checks the user against the data file; returns null for an unknown user or a wrong
        /// password, else whether the user is an administrator.
        /// </summary>
        public static bool? Login(string user, string password)
        {
            var account = Load().Root.Elements("User")
                .FirstOrDefault(x => (string)x.Attribute("Name") == user && ((string)x.Attribute("Password") ?? "") == (password ?? ""));
            return account == null ? (bool?)null : (bool?)account.Attribute("Admin") ?? false;
        }

        /// <summary>Reads the domain snapshot from the data file.</summary>
        public static DomainResourceUpdatingEventArgs GetDomain()
        {
            var root = Load().Root;
            var domain = new DomainResourceUpdatingEventArgs();
            foreach (var element in root.Elements())
            {
                var id = (int?)element.Attribute("Id") ?? 0;
                var title = (string)element.Attribute("Title");
                Resource resource = null;
                switch (element.Name.LocalName)
                {
                    case "Server":
                        var server = new Server { Id = id, Title = title, Type = ResourceType.Server, ConnectionString = (string)element.Attribute("ConnectionString") };
                        domain.Servers.Added.Add(server);
                        resource = server;
                        break;
                    case "VisualGroup":
                        resource = new Resource { Id = id, Title = title, Type = ResourceType.VisualGroup };
                        break;
                    case "Channel":
                        var camera = new Camera { Id = id, Title = title, Type = ResourceType.Channel, SystemId = (string)element.Attribute("Guid") };
                        domain.Channels.Added.Add(camera);
                        resource = camera;
                        break;
                    case "ArchiveTrack":
                        var guid = (string)element.Attribute("Channel");
                        domain.UpdatedArchiveTracks.Add(new ArchiveTrack
                        {
                            ChannelGuid = guid,
                            ServerIdentifier = (int)element.Attribute("Server"),
                            Title = root.Elements("Channel").Where(x => (string)x.Attribute("Guid") == guid).Select(x => (string)x.Attribute("Title")).FirstOrDefault() ?? guid
                        });
                        break;
                }
                if (resource == null)
                    continue;
                domain.Resources.Added.Add(resource);
                // Parent lists the visual groups that hold the resource, separated by spaces.
                foreach (var parent in ((string)element.Attribute("Parent") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    domain.AddedResourceRelations.Add(new Relation { ParentId = int.Parse(parent), ChildId = id });
            }
            return domain;
        }

        private static XDocument Load()
        {
            return XDocument.Load(Path.Combine(Folder, DataFileName));
        }
    }
}
