/*
 * Node for one visual group, with its Id, title and child folders.
 */
using System.Collections.Generic;

namespace Garvanex.ArchiveBackupWizard
{
  public class Folder : DataObject
  {
    public string Title { get; set; }
    public List<Folder> Folders = new List<Folder>();
    public int Id { get; set; }
  }
}
