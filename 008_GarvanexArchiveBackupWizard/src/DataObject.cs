/*
 * State held by each tree node: a status code, selection, completion and byte sizes.
 */
namespace Garvanex.ArchiveBackupWizard
{
  public abstract class DataObject
  {
    public int HResult;
    public bool IsCompleted;
    public bool IsSelected;
    public ulong ProcessedSize;
    public ulong SelectedSize;
    public ulong TotalSize;
  }
}
