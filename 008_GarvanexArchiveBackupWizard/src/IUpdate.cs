namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>The page that owns the rows of a data tree: told when a row's selection changes, and asked whether a row can be checked.</summary>
    public interface IUpdate
    {
        void Update(DataObject o);

        bool CanCheck(DataObject o);
    }
}
