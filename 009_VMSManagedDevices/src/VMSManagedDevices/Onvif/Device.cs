/*
 * Wraps one ONVIF device: its network settings, an OnvifClient built from them and an optional
 * in-memory cache named after user, host and port. Callers get a Context that pairs that cache
 * with a cancellation token and pass it to the client's configuration call. The constructor and
 * Reset both pass a fresh context to DeviceOnvif.CacheId.ResetDevice, and Dispose releases the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using VMSManagedDevices.Onvif.Clients;
using System.Runtime.Caching;
using Logging;

namespace VMSManagedDevices.Onvif
{
    internal class Device : IDisposable
    {
        public readonly OnvifClient Client;
        public readonly NetworkConfig NetworkConfig;
        /// <summary>
        /// Stays null when the options disable caching, so every Context then carries a null cache.
        /// </summary>
        private readonly ObjectCache _cache;
        public Device(NetworkConfig networkConfig, IReadOnlyList<DigitalOutputConfig> digitalOutputConfigs, int deviceId, OnvifClientOptions onvifClientOptions, CancellationToken cancellationToken)
        {
            NetworkConfig = networkConfig;
            DigitalOutputConfigs = digitalOutputConfigs;
            DeviceId = deviceId;
            CancellationToken = cancellationToken;
            Client = new OnvifClient(networkConfig, onvifClientOptions);

            if (!onvifClientOptions.DisableCache)
            {
                _cache = new MemoryCache(
                    $"{networkConfig.Username}@{networkConfig.Host}:{networkConfig.Port}");
            }

            DeviceOnvif.CacheId.ResetDevice(this.GetContext());
        }

        public CancellationToken CancellationToken { get; }
        public int DeviceId { get; }

        public IReadOnlyList<DigitalOutputConfig> DigitalOutputConfigs { get; private set; }

        public void Dispose()
        {
            (_cache as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Uses the caller's token, while the parameterless overload uses the token given at
        /// construction.
        /// </summary>
        public Context GetContext(CancellationToken cancellationToken)
        {
            return new Context(_cache, cancellationToken);
        }

        public Context GetContext()
        {
            return new Context(_cache, CancellationToken);
        }

        public DeviceConfigurationInternal GetDeviceConfiguration(Context context)
        {
            return Client.GetConfiguration(context);
        }

        public TimeSpan GetTimeDifference(CancellationToken cancellationToken)
        {
            var diff = Client.GetDeviceTimeOffset(cancellationToken);
            // A null offset from the client counts as no clock difference.
            return diff ?? TimeSpan.Zero;
        }

        public void Reset()
        {
            Logger.Default.LogTrace();
            // CancellationToken.None gives a token that is never cancelled, even after the device
            // token has been.
            DeviceOnvif.CacheId.ResetDevice(this.GetContext(CancellationToken.None));
            Client.Reset();
        }
    }
}
