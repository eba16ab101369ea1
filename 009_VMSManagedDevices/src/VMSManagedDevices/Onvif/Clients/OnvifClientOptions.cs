/*
 * Holds the per-device ONVIF client settings: the authentication scheme, whether caching is off,
 * and whether version 1 services are preferred. The factory methods map a device configuration, or
 * none at all, to these settings. A null configuration gives the same result as the defaults:
 * Digest authentication, caching enabled and no version 1 preference.
 */
using VMSManagedDevices.Serialization.Data;

namespace VMSManagedDevices.Onvif.Clients
{
    internal class OnvifClientOptions
    {
        #region Properties

        /// <summary>
        /// Because of this initializer, a plain new instance already matches
        /// CreateDefaultClientOptions.
        /// </summary>
        public AuthentificationOptions AuthentificationOptions { get; set; } = AuthentificationOptions.Digest;

        public bool DisableCache { get; set; }

        public bool PreferVersion1Services { get; set; }

        #endregion Properties


        #region Static methods

        public static OnvifClientOptions CreateClientOptions(DeviceOnvifConfiguration deviceOnvifConfiguration)
        {
            OnvifClientOptions options = new OnvifClientOptions
            {
                AuthentificationOptions = deviceOnvifConfiguration?.UseLegacyAuthentication == true ? AuthentificationOptions.Wss : AuthentificationOptions.Digest,
                DisableCache = deviceOnvifConfiguration?.DisableCache == true,
                PreferVersion1Services = deviceOnvifConfiguration?.PreferVersion1Services == true
            };

            return options;
        }


        public static OnvifClientOptions CreateDefaultClientOptions()
        {
            OnvifClientOptions options = new OnvifClientOptions
            {
                AuthentificationOptions = AuthentificationOptions.Digest
            };

            return options;
        }


        /// <summary>
        /// Only the authentication scheme differs from the defaults; caching stays enabled and
        /// version 1 services are not preferred.
        /// </summary>
        public static OnvifClientOptions CreateLegacyClientOptions()
        {
            OnvifClientOptions options = new OnvifClientOptions
            {
                AuthentificationOptions = AuthentificationOptions.Wss
            };

            return options;
        }

        #endregion Static methods
    }
}
