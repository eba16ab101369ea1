using ArchiveBackup;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>
    /// The session's progress as the wizard sees it: the engine's report, what the session is busy
    /// with, and a stop that the engine reports as a shutdown shown as stopping and stopped.
    /// </summary>
    public class ClientPogress : SessionProgress
    {
        public ClientPogress(SessionProgress progress)
        {
            Status = progress.Status == SessionProgressStatus.ShutdownRequested ? SessionProgressStatus.Stopping
                : progress.Status == SessionProgressStatus.ShutdownCompleted ? SessionProgressStatus.Stopped
                : progress.Status;
            hResult = progress.hResult;
            TotalSize = progress.TotalSize;
            ProcessedSize = progress.ProcessedSize;
            Tracks = progress.Tracks;
            Streams = progress.Streams;
        }

        public TaskKind TaskKind;
    }
}
