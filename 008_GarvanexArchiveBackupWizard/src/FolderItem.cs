
/*
 * Grid row for a Folder, with the VisualGroup image and item type. Besides the inherited object
 * Id, it exposes the folder's numeric Id as ResourceId.
 */
namespace Garvanex.ArchiveBackupWizard
{
    public class FolderItem : BaseTableItem
    {
        private readonly Folder _folder;

        public FolderItem(IUpdate owner, Folder folder, BaseTableItem parent)
            : base(owner, folder, parent)
        {
            _folder = folder;
        }

        /// <summary>
        /// Utils compares this numeric id, not Id, to find the same folder placed at several spots
        /// in the tree and to match relation parents.
        /// </summary>
        public int ResourceId
        {
            get
            {
                return _folder.Id;
            }
        }

        public override string Title
        {
            get
            {
                return _folder.Title;
            }
        }

        public override ImageType ImageType
        {
            get { return ImageType.VisualGroup; }
        }

        public override ItemType ItemType
        {
            get
            {
                return ItemType.VisualGroup;
            }
        }
    }
}
