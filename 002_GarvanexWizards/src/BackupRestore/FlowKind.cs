/*
 * Names the backup or restore flow, with Unknown as the zero default.
 */
namespace Garvanex.Wizards.BackupRestore
{
    public enum FlowKind
    {
        Unknown = 0,
        Backup,
        Restore,
        BackupFailed,
        RestoreFailed
    }
}
