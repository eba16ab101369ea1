using System;
using CentralServer;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>A backup saved to resume later (backupTask.xml); it holds no password.</summary>
    public class ArchiveBackupTask
    {
        public string Username;
        public string Server;
        public DateTime StartTime;
        public DateTime EndTime;
        public string ExportFolder;
        /// <summary>The engine's serialized progress.</summary>
        public string Progress;
        public ArchiveBackupTracks ArchiveBackupTracks;
    }
}
