/*
 * Table row for one backup file: shows the file's Mdat name as title and the server of the track
 * that owns its stream, with the file image and item type.
 */
namespace Garvanex.ArchiveBackupWizard
{
  public sealed class FileItem : BaseTableItem
  {
    private readonly File _file;

    public FileItem(IUpdate owner, File file, BaseTableItem parent) : base(owner, file, parent)
    {
      _file = file;
    }

    public override string Title
    {
      get { return _file.MdatFileName; }
    }

    public override ImageType ImageType
    {
      get { return ImageType.File; }
    }

    public override string Server
    {
      get { return _file.Stream.Track.Server; }
    }

    public override ItemType ItemType
    {
      get { return ItemType.File; }
    }
  }
}
