/*
 * Grid view model whose rows are BaseTableItem instances of any kind.
 */
using Garvanex.Infrastructure.Validation;
using Garvanex.Views.Grids;

namespace Garvanex.ArchiveBackupWizard
{
    public class ItemTable : GridViewModel<BaseTableItem>
    {
        public ItemTable()            
            : base(null)
        {
        }
    }
}
