using System.ComponentModel.DataAnnotations;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>The pages a wizard run goes through (ArchiveBackupViewModel.SetFlow).</summary>
    public enum ArchiveBackupFlowKind
    {
        /// <summary>Channels and range, statistics, tracks and location, download (and the finish options when stopped).</summary>
        Backup,
        /// <summary>A saved task: the download of what is left (and the finish options when stopped).</summary>
        Resume,
        /// <summary>The summary.</summary>
        Completed,
    }

    /// <summary>What to do after the download stopped.</summary>
    public enum FinishOption
    {
        Continue,
        /// <summary>Keep the task to resume later, and the files.</summary>
        SaveSession,
        /// <summary>Keep the files downloaded so far, drop the task.</summary>
        SaveFiles,
        /// <summary>Delete the files and the task.</summary>
        Cleanup,
    }

    /// <summary>What the session is busy with.</summary>
    public enum TaskKind
    {
        None,
        Session,
        CopyPortablePlayer,
    }

    public enum ImageType
    {
        None,
        VisualGroup,
        Channel,
        Track,
        Stream,
        File,
    }

    public enum ItemType
    {
        VisualGroup,
        Channel,
        Track,
        Stream,
        File,
    }

    /// <summary>A track's statistics status as the wizard shows it.</summary>
    public enum TrackStatus
    {
        [Display(Name = "Not started")]
        None,
        [Display(Name = "In progress")]
        InProgress,
        [Display(Name = "Completed")]
        Completed,
    }
}
