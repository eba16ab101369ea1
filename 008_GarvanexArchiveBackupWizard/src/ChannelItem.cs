
/*
 * Grid row for a Channel: its title comes from the channel, and it reports the Channel image and
 * item type. Everything else comes from BaseTableItem.
 */
namespace Garvanex.ArchiveBackupWizard
{
    public class ChannelItem : BaseTableItem
    {
        private readonly Channel _channel;

        public ChannelItem(IUpdate owner, Channel channel, BaseTableItem parent)
            : base(owner, channel, parent)
        {
            _channel = channel;
        }

        public override string Title
        {
            get
            {
                return _channel.Title;
            }
        }

        public override ImageType ImageType
        {
            get { return ImageType.Channel; }
        }

        public override ItemType ItemType
        {
            get
            {
                return ItemType.Channel;
            }
        }
    }
}
