// Stand-in for the central server's licence data contract: the licence installed on the video
// management server, as the licence activation wizard shows it.
using System;

namespace CentralServer
{
    public class License
    {
        public Guid PurchaseId { get; set; }

        public ProductTypes ProductType { get; set; }

        /// <summary>Null when the licence never expires.</summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>End of the support subscription; null when it never ends.</summary>
        public DateTime? EndOfSupportDate { get; set; }

        public int ChannelCount { get; set; }
    }
}
