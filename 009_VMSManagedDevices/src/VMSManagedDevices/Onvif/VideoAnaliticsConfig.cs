/*
 * Bundles one video analytics configuration, fixed at construction, with a settable cell layout,
 * grid size and a dictionary of rules keyed by string.
 */
using System.Collections.Generic;
using VMSManagedDevices.Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif
{
    internal class VideoAnaliticsConfig
    {
        public VideoAnaliticsConfig(VideoAnalyticsConfiguration configuration)
        {
            VideoAnalyticsConfiguration = configuration;
            // The dictionary starts empty and callers fill it, since the property has no setter.
            Rules = new Dictionary<string, VideoAnaliticsRule>();
        }

        public CellLayout CellLayout { get; set; }

        public int Columns { get; set; }

        public int Rows { get; set; }

        public Dictionary<string, VideoAnaliticsRule> Rules { get; }

        public VideoAnalyticsConfiguration VideoAnalyticsConfiguration { get; }
    }
}
