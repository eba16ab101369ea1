/*
 * Lists the backup and restore wizard steps, each tied through a View attribute to the view type
 * that shows it. Only Start is numbered, so the rest take 1 to 9 in declaration order, and
 * reordering members changes their values.
 */
using Garvanex.Infrastructure.Bindings;
using Garvanex.Wizards.BackupRestore.Backup.Details.Views;
using Garvanex.Wizards.BackupRestore.Backup.Main.Views;
using Garvanex.Wizards.BackupRestore.Restore.Details.Views;

namespace Garvanex.Wizards.BackupRestore
{
    public enum BackupRestoreStepKind
    {
        [View(typeof(BackupRestoreStartView))]
        Start = 0,

        [View(typeof(BackupOptionsView))]
        BackupOptions,

        /// <summary>
        /// BackupProgress and RestoreProgress share one view type, so that single view serves both
        /// flows.
        /// </summary>
        [View(typeof(BackupRestoreProgressView))]
        BackupProgress,

        [View(typeof(BackupCompletedView))]
        BackupSuccess,

        [View(typeof(BackupFailedView))]
        BackupFailed,

        [View(typeof(RestorePointSelectionView))]
        RestorePoints,

        [View(typeof(RestoreOptionsView))]
        RestoreOptions,

        [View(typeof(BackupRestoreProgressView))]
        RestoreProgress,

        [View(typeof(RestoreCompletedView))]
        RestoreSuccess,

        [View(typeof(RestoreFailedView))]
        RestoreFailed
    }
}
