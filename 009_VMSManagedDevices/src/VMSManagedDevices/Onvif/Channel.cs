/*
 * Per-channel state: its id, video source token, configuration, opaque data string and
 * cancellation token. The main and sub stream profile tokens are captured once at construction,
 * and ConfigurationFlags works as a bit set changed only through SetConfigurationFlag.
 */
#region

using System.Collections.Generic;
using System.Threading;
using VMSManagedDevices.Serialization.Data;

#endregion

namespace VMSManagedDevices.Onvif
{
    internal class Channel
    {
        private readonly string[] _profileTokens;

        public Channel(int id, string videoSourceToken, ChannelConfiguration configuration, string data,
            CancellationToken cancellationToken)
        {
            Id = id;
            VideoSourceToken = videoSourceToken;
            Configuration = configuration;
            Data = data;
            CancellationToken = cancellationToken;
            // Tokens are read from the configuration only here, so later changes inside
            // Configuration are not reflected. An entry is null when that stream has no
            // configuration.
            _profileTokens = new[]
            {
                GetVideoStreamConfiguration(StreamKind.MainStream)?.ProfileToken,
                GetVideoStreamConfiguration(StreamKind.SubStream)?.ProfileToken
            };
        }

        public string AudioOutputProfileToken { get; set; }

        public CancellationToken CancellationToken { get; }
        public ChannelConfiguration Configuration { get; }
        public ConfigurationFlags ConfigurationFlags { get; private set; }
        public string Data { get; }
        public int Id { get; }

        public string VideoSourceToken { get; }

        /// <summary>
        /// The enum is used as an array index, so only values that cast to 0 or 1 are valid; any
        /// other value throws IndexOutOfRangeException.
        /// </summary>
        public string GetProfileToken(StreamKind stream) => _profileTokens[(int) stream];

        public IEnumerable<string> GetProfileTokens() => _profileTokens;

        public VideoStreamConfiguration GetVideoStreamConfiguration(StreamKind stream)
        {
            switch (stream)
            {
                case StreamKind.MainStream:
                    // The null-conditional chain yields null when either the configuration or its
                    // ONVIF part is missing.
                    return Configuration?.OnvifConfiguration?.MainStreamConfiguration;
                case StreamKind.SubStream:
                    return Configuration?.OnvifConfiguration?.SubStreamConfiguration;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Setting and clearing affect only the given bits. For example, clearing AudioInputs
        /// leaves any other set flags untouched.
        /// </summary>
        public void SetConfigurationFlag(ConfigurationFlags configurationFlags, bool value)
        {
            if (value)
                ConfigurationFlags |= configurationFlags;
            else
                ConfigurationFlags &= ~configurationFlags;
        }
    }
}
