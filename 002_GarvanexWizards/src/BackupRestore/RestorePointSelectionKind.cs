/*
 * Tells whether restore points are picked by folder or by file; Unknown is zero.
 */
namespace Garvanex.Wizards.BackupRestore
{
    public enum RestorePointSelectionKind
    {
        Unknown = 0,
        Folder,
        File
    }
}
