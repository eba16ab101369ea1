/*
 * Grid row for a Stream. Its title is the display name of the stream's Type, produced by the enum
 * display-name formatter, and its server comes from the track the stream belongs to. It reports
 * the Stream image and item type.
 */
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.ArchiveBackupWizard
{
    public sealed class StreamItem : BaseTableItem
    {
        private readonly Stream _stream;

        public StreamItem(IUpdate owner, Stream stream, BaseTableItem parent)
            : base(owner, stream, parent)
        {
            _stream = stream;
        }

        public override string Title
        {
            get
            {
                return _stream.Type.FormatWith(Garvanex.Controls.UiGlobals.FormaterCollection.EnumDisplayNameFormatter);
            }
        }

        public override ImageType ImageType
        {
            get { return ImageType.Stream; }
        }

        /// <summary>
        /// The server is read through the owning track. The stream has no server field of its own,
        /// so a stream and its track show the same server.
        /// </summary>
        public override string Server
        {
            get
            {
                return _stream.Track.Server;
            }
        }

        public override ItemType ItemType
        {
            get
            {
                return ItemType.Stream;
            }
        }
    }
}
