using Garvanex.Infrastructure.Bindings;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>The pages of the archive backup wizard, in their order, each with its view.</summary>
    public enum ArchiveBackupStepKind
    {
        [View(typeof(ChannelSelectionView))]
        ChannelSelection,

        [View(typeof(StatisticProgressView))]
        StatisticProgress,

        [View(typeof(TrackSelectionView))]
        TrackSelection,

        [View(typeof(DownloadProgressView))]
        DownloadProgress,

        [View(typeof(FinishOptionView))]
        FinishOption,

        [View(typeof(CompletedView))]
        Completed,
    }
}
