/*
 * Grid row for a Track with the Track image and item type. The title is the title of the track's
 * channel, so a track row shows the channel's name. Server and Status are read from the track.
 */
using Garvanex.Shell.Helpers;
using Garvanex.Views.Grids;

namespace Garvanex.ArchiveBackupWizard
{
    public sealed class TrackItem : BaseTableItem
    {
        private readonly Track _track;

        public TrackItem(IUpdate owner, Track track, BaseTableItem parent) : base(owner, track, parent)
        {
            _track = track;
        }

        public override string Title
        {
            get
            {
                return _track.Channel.Title;
            }
        }

        public override ImageType ImageType
        {
            get { return ImageType.Track; }
        }

        public override string Server
        {
            get
            {
                return _track.Server;
            }
        }

        public override ItemType ItemType
        {
            get
            {
                return ItemType.Track;
            }
        }

        /// <summary>
        /// Gives the track's status as a plain System.Enum so the grid can show it without knowing
        /// its type. The base class returns null here.
        /// </summary>
        public override System.Enum Status
        {
            get
            {
                return _track.Status;
            }
        }
    }
}
