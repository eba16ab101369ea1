/*
 * Builds and trims the folder rows for the grid and cleans export directories on disk.
 * CreateFolderItems flattens the nested Folder structure into FolderItems that keep their parent
 * links, then removes root-level trees whose folder also appears elsewhere, and sorts the rows.
 * GetNewFolders walks upward from a folder through its ancestors until it reaches one already
 * used. GetParentFolderItems uses the session's relations to find the rows whose folder is a
 * parent of a given resource.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garvanex.ArchiveBackupWizard
{
    public class Utils
    {
        /// <summary>
        /// Yields the folder, then each ancestor going up, and stops before the first one in
        /// usedFolderItems or after a root. For example, in the chain C → B → A with B used, it
        /// yields only C. An ancestor missing from folderItems ends the walk, because
        /// FirstOrDefault returns null.
        /// </summary>
        public static IEnumerable<FolderItem> GetNewFolders(FolderItem folderItem, IList<FolderItem> folderItems, ISet<BaseTableItem> usedFolderItems)
        {
            while (folderItem != null && !usedFolderItems.Contains(folderItem))
            {
                yield return folderItem;
                if (folderItem.ParentId == null)
                {
                    yield break;
                }
                folderItem = folderItems.FirstOrDefault(x => x.Id == folderItem.ParentId);
            }
        }

        /// <summary>
        /// Deletes every file and, recursively, every subdirectory, but keeps the directory itself.
        /// DirectoryInfo throws if the path does not exist.
        /// </summary>
        public static void CleanupFolder(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        public static List<FolderItem> CreateFolderItems(IEnumerable<Folder> folders, IUpdate owner)
        {
            List<FolderItem> result = new List<FolderItem>();
            CreateFolderItems(folders.ToList(), null, result, owner);
            // The loop runs over a copy because RemoveTree removes items from result while it
            // runs. Only root rows are checked. If folder 7 is a root and is also nested under
            // folder 3, the root copy and its subtree go. If folder 7 is a root twice, the first
            // is removed and the second is then kept, because no other copy is left.
            List<FolderItem> globalFolderItems = result.ToList();
            foreach (FolderItem item in globalFolderItems)
            {
                if (item.ParentId == null && result.Any(x => x != item && x.ResourceId == item.ResourceId))
                {
                    RemoveTree(item, result);
                }
            }
            // The "1" and "2" keys put root rows before nested ones, and then each group is
            // ordered by title.
            return result.OrderBy(x => x.ParentId == null ? "1" : "2")
                .ThenBy(x => x.Title).ToList();
        }

        private static void RemoveTree(FolderItem item, List<FolderItem> items)
        {
            // Children are found by comparing ParentId with Id, which compares references.
            // Descendants are removed before the item itself.
            List<FolderItem> childs = items.Where(x => x.ParentId == item.Id).ToList();
            foreach (FolderItem child in childs)
            {
                RemoveTree(child, items);
            }
            items.Remove(item);
        }

        public static IList<FolderItem> GetParentFolderItems(int id, IEnumerable<FolderItem> folderItems, ArchiveBackupSession session)
        {
            // Takes every relation whose child is id and keeps the folder rows whose ResourceId
            // equals that relation's parent. A relation with no matching row adds nothing.
            IEnumerable<Clt.DomainResources.Relation> relations = session.GetRelations().Where(x => x.ChildId == id);
            List<FolderItem> result = relations.SelectMany(r => folderItems.Where(f => f.ResourceId == r.ParentId)).ToList();
            if (result.Count == 0)
            {
                // If no parent row is found, the result is a one-item list holding null, not an
                // empty list.
                result.Add(null);
            }
            return result;
        }

        private static void CreateFolderItems(IList<Folder> folders, BaseTableItem parent, IList<FolderItem> folderItems, IUpdate owner)
        {
            // Depth-first: each folder is added before its subfolders, so a parent always comes
            // before its children in the list.
            foreach (Folder folder in folders)
            {
                FolderItem item = new FolderItem(owner, folder, parent);                
                folderItems.Add(item);
                CreateFolderItems(folder.Folders, item, folderItems, owner);                
            }
        }
    }
}
