/*
 * Wraps one ONVIF device behind a single object that builds and caches a client per service type,
 * choosing between version 1.0 and 2.0 services and converting between the program's data types
 * and the ONVIF message contracts. The first client built triggers InitializeConfig, which creates
 * one shared ClientConfig. To fill it, a separate device client made with no authentication and a
 * zero time offset reads the device clock offset and the security capabilities. Every client
 * except the device client is then built from the device's capabilities and service list. Some
 * results are memoized in the caller's Context under keys from CacheId. Reset drops the cached
 * clients but keeps the shared config.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VMSManagedDevices.Onvif.Serialization;
using VMSManagedDevices.Serialization.Data;
using Capabilities = VMSManagedDevices.Wcf.MessageContracts.Onvif.Capabilities;
using Capabilities6 = VMSManagedDevices.Wcf.MessageContracts.Onvif.Capabilities6;
using Capabilities9 = VMSManagedDevices.Wcf.MessageContracts.Onvif.Capabilities9;
using Config = VMSManagedDevices.Wcf.MessageContracts.Onvif.Config;
using ConfigDescription = VMSManagedDevices.Wcf.MessageContracts.Onvif.ConfigDescription;
using ConfigDescriptionMessages = VMSManagedDevices.Wcf.MessageContracts.Onvif.ConfigDescriptionMessages;
using DeviceServiceCapabilities = VMSManagedDevices.Wcf.MessageContracts.Onvif.DeviceServiceCapabilities;
using PTZConfiguration = VMSManagedDevices.Wcf.MessageContracts.Onvif.PTZConfiguration;
using PTZConfigurationOptions = VMSManagedDevices.Wcf.MessageContracts.Onvif.PTZConfigurationOptions;
using PTZNode = VMSManagedDevices.Wcf.MessageContracts.Onvif.PTZNode;
using PTZPreset = VMSManagedDevices.Wcf.MessageContracts.Onvif.PTZPreset;
using PTZSpaces = VMSManagedDevices.Wcf.MessageContracts.Onvif.PTZSpaces;
using RelayOutput = VMSManagedDevices.Wcf.MessageContracts.Onvif.RelayOutput;
using RelayOutputOptions = VMSManagedDevices.Wcf.MessageContracts.Onvif.RelayOutputOptions;
using Space1DDescription = VMSManagedDevices.Wcf.MessageContracts.Onvif.Space1DDescription;
using Space2DDescription = VMSManagedDevices.Wcf.MessageContracts.Onvif.Space2DDescription;
using SupportedRules = VMSManagedDevices.Wcf.MessageContracts.Onvif.SupportedRules;
using VideoAnalyticsConfiguration = VMSManagedDevices.Wcf.MessageContracts.Onvif.VideoAnalyticsConfiguration;

namespace VMSManagedDevices.Onvif.Clients
{
    using Wcf.MessageContracts.Onvif;
    using ImagingConfiguration = VMSManagedDevices.Serialization.Data.ImagingConfiguration;
    using ImagingConfigurationOptions = VMSManagedDevices.Serialization.Data.ImagingConfigurationOptions;
    using RtspStreamType = VMSManagedDevices.Serialization.Data.RtspStreamType;
    using VideoEncoderConfiguration = VMSManagedDevices.Serialization.Data.VideoEncoderConfiguration;

    /// <summary>
    /// Service clients are kept in _clients, at most one per type, and are only built on first use.
    /// Every public method treats a null client as "service not available" and returns null, false,
    /// zero, an empty value or nothing rather than throwing.
    /// </summary>
    internal class OnvifClient
    {
        /// <summary>
        /// Path of the device management service. It is used both for the bootstrap client built in
        /// the constructor and for the configured DeviceClient10 built in CreateClient.
        /// </summary>
        private const string DeviceServicePath = "/onvif/device_service";
        /// <summary>
        /// Holds one client per requested type. Reset empties it, so clients are rebuilt on next
        /// use.
        /// </summary>
        private readonly ConcurrentDictionary<Type, IClient> _clients = new ConcurrentDictionary<Type, IClient>();
        /// <summary>
        /// Bootstrap device client, created with AuthentificationOptions.None and a zero offset.
        /// InitializeConfig uses it to query the device before _clientConfig exists.
        /// </summary>
        private readonly DeviceClient10 _deviceClient0;
        private readonly NetworkConfig _networkConfig;
        private readonly OnvifClientOptions _onvifClientOptions;
        /// <summary>
        /// Guards only the publication of _clientConfig in InitializeConfig. The device queries run
        /// outside it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Null until InitializeConfig runs during the first CreateClient. It is volatile so that
        /// threads reading it outside the lock see the published instance.
        /// </summary>
        private volatile ClientConfig _clientConfig;

        /// <summary>
        /// networkConfig is required and checked here. The bootstrap device client is built at
        /// once, so GetDeviceClient0 works before any other client exists.
        /// </summary>
        public OnvifClient(NetworkConfig networkConfig, OnvifClientOptions onvifClientOptions)
        {
            if (networkConfig == null) throw new ArgumentNullException(nameof(networkConfig));
            _networkConfig = networkConfig;
            _onvifClientOptions = onvifClientOptions;
            _deviceClient0 = ClientFactory.Default.CreateClient<DeviceClient10>(DeviceServicePath, networkConfig,
                new ClientConfig(AuthentificationOptions.None, TimeSpan.Zero));
        }

        public OnvifClientOptions OnvifClientOptions => _onvifClientOptions;

        /// <summary>
        /// Null until the first service client has been created.
        /// </summary>
        internal ClientConfig ClientConfig => _clientConfig;

        /// <summary>
        /// Maps a normalized focus direction onto the focus speed range of the video source behind
        /// the profile. A non-zero direction starts a continuous focus move, and a zero direction
        /// stops focusing. Nothing happens if the profile has no source token or no imaging client
        /// exists.
        /// </summary>
        public void ContinousFocus(string profileToken, double direction, Context context)
        {
            var profileConfiguration = GetProfileConfiguration(profileToken, context);
            if (profileConfiguration?.VideoSourceConfiguration?.SourceToken == null)
                return;

            var imagingClient = GetImagingClient(context);
            if (imagingClient == null)
                return;

            // GetContinuousFocusSpeed may return null; a source without a continuous speed range
            // gets no move.
            var speedRange = GetContinuousFocusSpeed(profileConfiguration.VideoSourceConfiguration.SourceToken,
                context);
            // A direction within 1e-6 of zero counts as zero and falls through to Stop.
            if (Math.Abs(direction) > 1e-6)
            {
                if (speedRange == null)
                    return;
                // If the range goes below zero, the sign picks an end: with range [-2, 2] and
                // direction -0.5, the speed is -(-0.5)*(-2) = -1. Otherwise the direction is
                // mapped linearly: with range [1, 5] and direction 0.5, the speed is 0.5*4+1 = 3.
                var num = speedRange.Min < 0
                    ? (float) (direction > 0 ? direction*speedRange.Max : -direction*speedRange.Min)
                    : (float) (direction*(speedRange.Max - speedRange.Min) + speedRange.Min);
                var focusMove = new FocusMove {Continuous = new ContinuousFocus {Speed = num}};
                imagingClient.Move(profileConfiguration.VideoSourceConfiguration.SourceToken, focusMove, context);
                return;
            }
            // Stop needs no speed range, so it runs even when GetContinuousFocusSpeed gave null.
            imagingClient.Stop(profileConfiguration.VideoSourceConfiguration.SourceToken, context);
        }

        public void ContinousMove(string profileToken, PtzSpeed ptzSpeed, Context context)
        {
            var ptzClient = GetPtzClient(context);
            if (ptzClient == null)
                return;

            // An empty speed sends nothing to the device, not even a zero-velocity move.
            if (ptzSpeed.IsEmpty)
                return;

            var velocity = new PTZSpeed();
            // Pan and tilt share one Vector2D. If only one of them is specified, the other axis
            // takes whatever value the PtzSpeed holds for it.
            if (ptzSpeed.IsPanSpecified || ptzSpeed.IsTiltSpecified)
            {
                velocity.PanTilt = new Vector2D {x = (float) ptzSpeed.Pan, y = (float) ptzSpeed.Tilt};
            }
            if (ptzSpeed.IsZoomSpecified)
            {
                velocity.Zoom = new Vector1D {x = (float) ptzSpeed.Zoom};
            }

            ptzClient.ContinuousMove(profileToken, velocity, context);
        }

        public AudioDecoderConfiguration[] GetAudioDecoderConfigurations(Context context)
        {
            return GetMediaClient(context)?.GetAudioDecoderConfigurations(context);
        }

        /// <summary>
        /// Returns audio output tokens. By default the DeviceIO service is tried first and media
        /// 1.0 is the fallback; with PreferVersion1Services set, the order is reversed. Both
        /// clients are obtained before either is queried.
        /// </summary>
        public string[] GetAudioOuptus(Context context)
        {
            var deviceIo = GetDeviceIOClient(context);
            var mediaClient10 = GetMediaClient10(context);
            string[] audioop;
            if (!_onvifClientOptions.PreferVersion1Services)
            {
                audioop = deviceIo?.GetAudioOutputs(context);
                if (audioop == null)
                {
                    if (mediaClient10 == null) return null;
                    var audioOutputs1 = mediaClient10.GetAudioOutputs(context);
                    if (audioOutputs1 == null) return null;
                    return audioOutputs1.Select(x => x.token).ToArray();
                }
            }
            else
            {
                if (mediaClient10 != null)
                {
                    var audioOutputs2 = mediaClient10.GetAudioOutputs(context);
                    if (audioOutputs2 == null)
                    {
                        audioop = null;
                    }
                    else
                    {
                        audioop = audioOutputs2.Select(x => x.token).ToArray();
                    }
                }
                else
                {
                    audioop = null;
                }
            }
            // In the default branch a null result has already returned, so the DeviceIO fallback
            // here only acts when version 1 is preferred and media 1.0 gave nothing.
            return audioop ?? deviceIo?.GetAudioOutputs(context);
        }

        public AudioOutputConfiguration[] GetAudioOutputConfigurations(Context context)
        {
            return GetMediaClient(context)?.GetAudioOutputConfigurations(context);
        }

        /// <summary>
        /// Same order and fallback as GetAudioOuptus, applied to audio source tokens.
        /// </summary>
        public string[] GetAudioSources(Context context)
        {
            var deviceIo = GetDeviceIOClient(context);
            var mediaClient10 = GetMediaClient10(context);
            string[] audioSources;
            if (!_onvifClientOptions.PreferVersion1Services)
            {
                audioSources = deviceIo?.GetAudioSources(context);
                if (audioSources == null)
                {
                    if (mediaClient10 == null) return null;
                    var sources1 = mediaClient10.GetAudioSources(context);
                    if (sources1 == null) return null;
                    return sources1.Select(x => x.token).ToArray();
                }
            }
            else
            {
                if (mediaClient10 != null)
                {
                    var sources2 = mediaClient10.GetAudioSources(context);
                    if (sources2 == null)
                    {
                        audioSources = null;
                    }
                    else
                    {
                        audioSources = sources2.Select(x => x.token).ToArray();
                    }
                }
                else
                {
                    audioSources = null;
                }
            }
            return audioSources ?? deviceIo?.GetAudioSources(context);
        }

        public DeviceConfigurationInternal GetConfiguration(Context context)
        {
            return GetMediaClient(context)?.GetConfiguration(context);
        }

        /// <summary>
        /// Memoized in the Context per profile token, so repeated calls within one context query
        /// the device once per profile.
        /// </summary>
        public PtzSpeed GetContinousPtzSpeed(string profileToken, Context context)
        {
            return context.GetOrCreate(CacheId.GetContinousPtzSpeed(profileToken),
                c => GetContinousPtzSpeedInternal(profileToken, c));
        }

        public Capabilities9 GetDeviceCapabilities(Context context)
        {
            return GetDeviceClient(context).GetCapabilities(context);
        }

        public DeviceInformation GetDeviceInformation(Context context)
        {
            return GetDeviceClient(context).GetDeviceInformation(context);
        }

        /// <summary>
        /// These three device queries go through the bootstrap client. InitializeConfig calls them
        /// while _clientConfig is still null, and going through GetDeviceClient there would
        /// re-enter CreateClient.
        /// </summary>
        public DeviceServiceCapabilities GetDeviceServiceCapabilities(Context context)
        {
            return GetDeviceClient0().GetServiceCapabilities(context);
        }

        public TimeSpan? GetDeviceTimeDifference(Context context)
        {
            return GetDeviceClient0().GetDeviceTimeDifference(context);
        }

        public TimeSpan? GetDeviceTimeOffset(CancellationToken cancellationToken)
        {
            return GetDeviceClient0().GetDeviceTimeOffset(cancellationToken);
        }

        /// <summary>
        /// Yields 0 when there is no DeviceIO client, no capabilities response, or no DigitalInputs
        /// value.
        /// </summary>
        public int GetDigitalInputCount(Context context)
        {
            return GetDeviceIOClient(context)?.GetServiceCapabilities(context)?.DigitalInputs ?? 0;
        }

        public DigitalInput[] GetDigitalInputs(Context context)
        {
            return GetDeviceIOClient(context)?.GetDigitalInputs(context);
        }

        public List<DigitalOutput> GetDigitalOutputs(Context context)
        {
            return context.GetOrCreate(CacheId.GetDigitalOutputs(), GetDigitalOutputsInternal);
        }

        public ImagingConfigurationOptions GetImagingOptions(string videoSourceToken, Context context)
        {
            var imagingClient = GetImagingClient(context);
            if (imagingClient == null)
                return null;

            var options = imagingClient.GetOptions(videoSourceToken, context);
            if (options == null)
                return null;

            return ImagingHelpers.ToImagingOptions(options);
        }

        public ImagingConfiguration GetImagingSettings(string videoSourceToken, Context context)
        {
            var imagingClient = GetImagingClient(context);
            if (imagingClient == null)
                return null;

            var settings = imagingClient.GetImagingSettings(videoSourceToken, context);
            if (settings == null)
                return null;

            return ImagingHelpers.ToImagingSettings(settings);
        }

        public bool GetIsAudioEncoderConfigurationCompatible(string profileToken, Context context)
        {
            return GetMediaClient(context)?.GetIsAudioEncoderConfigurationCompatible(profileToken, context) ?? false;
        }

        public NetworkProtocol[] GetNetworkProtocols(Context context)
        {
            return GetDeviceClient(context)?.GetNetworkProtocols(context);
        }

        /// <summary>
        /// Returns the cached client for T or builds one with CreateClient. The factory receives
        /// the context of the caller that first adds the type. The cast assumes the dictionary
        /// entry for typeof(T) was stored by this method.
        /// </summary>
        public T GetOrCreateClient<T>(Context context) where T : IClient
        {
            return (T) _clients.TryGetOrAdd(typeof(T), x => CreateClient<T>(context));
        }

        public IList<PTZPreset> GetPresets(string profileToken, Context context)
        {
            return GetPtzClient(context)?.GetPresets(profileToken, context);
        }

        public ProfileConfigurationInternal GetProfileConfiguration(string profileToken, Context context)
        {
            return GetMediaClient(context)?.GetProfileConfiguration(profileToken, context);
        }

        /// <summary>
        /// Builds capability flags for a profile from its PTZ configuration, the configuration
        /// options, the PTZ node and the imaging focus range. It returns None when there is no PTZ
        /// client or the profile has no PTZ configuration; otherwise the result always contains
        /// Local.
        /// </summary>
        public PtzCapabilityFlag GetPtzCapabilities(string profileToken, Context context)
        {
            var ptzClient = GetPtzClient(context);
            if (ptzClient == null) return PtzCapabilityFlag.None;

            var profileConfiguration = GetProfileConfiguration(profileToken, context);
            var ptzConfiguration = profileConfiguration?.PtzConfiguration;
            if (ptzConfiguration == null) return PtzCapabilityFlag.None;

            var configurationOptions = GetPtzConfigurationOptions(ptzConfiguration.token, context);
            var capability = PtzCapabilityFlag.None;
            // A positive default speed marks an axis as usable. For example, PanTilt x=0.5, y=0
            // and no Zoom add Pan only.
            if (ptzConfiguration?.DefaultPTZSpeed?.PanTilt?.x > 0) capability |= PtzCapabilityFlag.Pan;
            if (ptzConfiguration?.DefaultPTZSpeed?.PanTilt?.y > 0) capability |= PtzCapabilityFlag.Tilt;
            if (ptzConfiguration?.DefaultPTZSpeed?.Zoom?.x > 0) capability |= PtzCapabilityFlag.Zoom;
            // Declared limit ranges also mark an axis, even if its default speed is zero.
            if (ptzConfiguration?.PanTiltLimits?.Range?.XRange != null) capability |= PtzCapabilityFlag.Pan;
            if (ptzConfiguration?.PanTiltLimits?.Range?.YRange != null) capability |= PtzCapabilityFlag.Tilt;
            if (ptzConfiguration?.ZoomLimits?.Range?.XRange != null) capability |= PtzCapabilityFlag.Zoom;

            // Only the first continuous velocity space and its X range are checked. Both Min and
            // Max must be non-zero for the lambda to be true, and only a true result adds the
            // flags.
            if (ptzConfiguration.DefaultContinuousPanTiltVelocitySpace != null && configurationOptions != null)
            {
                var isNotZero = configurationOptions.Spaces?.ContinuousPanTiltVelocitySpace?.FirstOrDefault()?.XRange
                    ?.Get(a => a.Min != 0 && a.Max != 0);
                if (isNotZero == true)
                    capability |= PtzCapabilityFlag.Pan | PtzCapabilityFlag.Tilt;
            }

            if (ptzConfiguration.DefaultContinuousZoomVelocitySpace != null && configurationOptions != null)
            {
                var isNotZero = configurationOptions.Spaces?.ContinuousZoomVelocitySpace?.FirstOrDefault()?.XRange
                    ?.Get(a => a.Min != 0 && a.Max != 0);
                if (isNotZero == true)
                    capability |= PtzCapabilityFlag.Zoom;
            }

            // Continuous focus is flagged only when the source's focus speed range is
            // non-degenerate, meaning Min and Max differ by more than 1e-6.
            var sourceToken = profileConfiguration.VideoSourceConfiguration?.SourceToken;
            var speedRange = sourceToken == null ? null : GetContinuousFocusSpeed(sourceToken, context);
            if (!ReferenceEquals(speedRange, null) && Math.Abs(speedRange.Min - speedRange.Max) > 1e-6)
                capability |= PtzCapabilityFlag.ContinuousFocus;

            var ptzNode = ptzClient.GetNode(ptzConfiguration.NodeToken, context);

            // A node that reports any non-zero preset count also gets the Continuous flag, along
            // with the preset flags.
            if (ptzNode != null && ptzNode.MaximumNumberOfPresets != 0)
                capability |= PtzCapabilityFlag.Continuous | PtzCapabilityFlag.Presets |
                              PtzCapabilityFlag.PresetMenu;
            if (ptzNode?.HomeSupported == true)
                capability |= PtzCapabilityFlag.Home;
            // Either a Pan or a Tilt flag adds DigitalPan.
            if (capability.HasFlag(PtzCapabilityFlag.Pan))
                capability |= PtzCapabilityFlag.DigitalPan;
            if (capability.HasFlag(PtzCapabilityFlag.Tilt))
                capability |= PtzCapabilityFlag.DigitalPan;

            capability |= PtzCapabilityFlag.Local;

            return capability;
        }

        public PTZConfigurationOptions GetPtzConfigurationOptions(string configurationToken, Context context)
        {
            return GetPtzClient(context)?.GetPtzConfigurationOptions(configurationToken, context);
        }

        /// <summary>
        /// Returns null only without a media client. Otherwise an RtspConfig carrying the requested
        /// stream type is returned even if the device gave no URI.
        /// </summary>
        public RtspConfig GetRtspUrl(string profileToken, RtspStreamType rtspStreamType, Context context)
        {
            var mediaClient = GetMediaClient(context);
            if (mediaClient == null)
                return null;

            var rtspUrl = mediaClient.GetRtspUrl(profileToken, rtspStreamType, context);

            return new RtspConfig {StreamUri = rtspUrl, RtspStreamType = rtspStreamType};
        }

        public Service[] GetServices(Context context)
        {
            return GetDeviceClient(context).GetServices(context);
        }

        /// <summary>
        /// Zero until the shared config has been created.
        /// </summary>
        public TimeSpan GetTimeOffset()
        {
            return _clientConfig?.TimeOffset ?? TimeSpan.Zero;
        }

        public VideoAnalyticsConfiguration[] GetVideoAnalyticsConfigurations(Context context)
        {
            return GetMediaClient(context)?.GetVideoAnalyticsConfigurations(context);
        }

        public IList<VideoSourceConfiguration> GetVideoSourceConfigurations(Context context)
        {
            return GetMediaClient(context)?.GetVideoSourceConfigurations(context);
        }

        public void GotoHomePosition(string profileToken, Context context)
        {
            GetPtzClient(context)?.GotoHomePosition(profileToken, context);
        }

        public void GotoPreset(string profileToken, string presetToken, Context context)
        {
            GetPtzClient(context)?.GotoPreset(profileToken, presetToken, context);
        }

        /// <summary>
        /// Removes the preset at the given position in the device's preset list by that preset's
        /// token. Nothing happens if there is no PTZ client or no preset at that index.
        /// </summary>
        public void RemovePreset(string profileToken, int index, string name, Context context)
        {
            var ptzClient = GetPtzClient(context);
            if (ptzClient == null) return;

            var preset = GetPresets(profileToken, context).GetValueOrDefaultByIndex(index);
            if (preset == null) return;

            ptzClient.RemovePreset(profileToken, preset.token, context);
        }

        /// <summary>
        /// Only the cached clients are dropped. _clientConfig and its authentication flags and time
        /// offset stay, so the next clients are built with the same config.
        /// </summary>
        public void Reset()
        {
            _clients.Clear();
        }

        /// <summary>
        /// Overwrites an existing preset if one has the same name, or else the one at the given
        /// index. If neither is found, SetPreset is called with a null token.
        /// </summary>
        public void SavePreset(string profileToken, int index, string name, Context context)
        {
            var ptzClient = GetPtzClient(context);
            if (ptzClient == null) return;

            var presets = GetPresets(profileToken, context);
            // A match by name wins over a match by index. With presets "A", "B" and name "B",
            // index 0, preset "B" is updated.
            var preset = presets?.FirstOrDefault(x => x.Name == name) ?? presets?.GetValueOrDefaultByIndex(index);
            string token = preset?.token;
            ptzClient.SetPreset(profileToken, name, token, context);
        }

        /// <summary>
        /// Switches the source's focus mode between AUTO and MANUAL. No request is sent when the
        /// device already reports the requested mode, or when the source has no continuous focus
        /// speed range.
        /// </summary>
        public void SetAutoFocus(string profileToken, bool autoFocus, Context context)
        {
            var profileConfiguration = GetProfileConfiguration(profileToken, context);
            if (profileConfiguration?.VideoSourceConfiguration?.SourceToken == null)
                return;

            var imagingClient = GetImagingClient(context);
            if (imagingClient == null)
                return;

            var num = autoFocus ? AutoFocusMode.AUTO : AutoFocusMode.MANUAL;
            var autoFocusMode = imagingClient.GetAutoFocusMode(profileConfiguration.VideoSourceConfiguration.SourceToken,
                context);
            if (num == autoFocusMode)
                return;

            if (ReferenceEquals(GetContinuousFocusSpeed(profileConfiguration.VideoSourceConfiguration.SourceToken, context), null))
                return;

            imagingClient.SetAutoFocusMode(profileConfiguration.VideoSourceConfiguration.SourceToken, num, context);
        }

        public bool SetCompatibleAudioEncoderConfiguration(string profileToken, Context context)
        {
            return GetMediaClient(context)?.SetCompatibleAudioEncoderConfiguration(profileToken, context) ?? false;
        }

        /// <summary>
        /// For each requested output, looks up the relay with the same token and adjusts its mode,
        /// delay time and idle state in the fetched relay object. A settings request is sent only
        /// for relays where something changed. Outputs with no matching relay or no Properties are
        /// skipped.
        /// </summary>
        public void SetDigitalOutputs(DigitalOutputConfig[] outputs, Context context)
        {
            var devIO = GetDeviceIOClientPart(context);

            var relayOutputs = devIO?.GetRelayOutputs(context);
            if (relayOutputs == null) return;

            foreach (var trigger in outputs)
            {
                var updated = false;
                var targetRelayOutput =
                    relayOutputs.FirstOrDefault(x => x.token == ((DigitalOutput) trigger).Token);
                if (targetRelayOutput?.Properties == null) continue;

                // Monostable maps to Monostable, and both normal modes map to Bistable. Any other
                // trigger mode keeps the relay's current mode.
                var lastMode = targetRelayOutput.Properties.Mode;
                if (trigger.Mode == DigitalOutput.OutputMode.Monostable)
                {
                    lastMode = RelayMode.Monostable;
                }
                if ((trigger.Mode == DigitalOutput.OutputMode.NormalClosed) ||
                    (trigger.Mode == DigitalOutput.OutputMode.NormalOpen))
                {
                    lastMode = RelayMode.Bistable;
                }

                // PulseTime is taken in seconds and turned into an XML duration string. The
                // comparison below ignores case.
                var timeOut = XmlUtils.GetXmlDuration(TimeSpan.FromSeconds(trigger.PulseTime));
                // IdleState true maps to open, and false maps to closed.
                var lastState = trigger.IdleState ? RelayIdleState.open : RelayIdleState.closed;
                if (targetRelayOutput.Properties.Mode != lastMode)
                {
                    targetRelayOutput.Properties.Mode = lastMode;
                    updated = true;
                }
                if (
                    !string.Equals(targetRelayOutput.Properties.DelayTime, timeOut,
                        StringComparison.OrdinalIgnoreCase))
                {
                    targetRelayOutput.Properties.DelayTime = timeOut;
                    updated = true;
                }
                if (targetRelayOutput.Properties.IdleState != lastState)
                {
                    targetRelayOutput.Properties.IdleState = lastState;
                    updated = true;
                }

                if (updated)
                {
                    devIO.SetRelayOutputSettings(targetRelayOutput, context);
                }
            }
        }

        /// <summary>
        /// The settings are converted before the client check, so the conversion runs even when no
        /// imaging client exists.
        /// </summary>
        public void SetImagingSettings(string videoSourceToken, ImagingConfiguration imagingConfiguration, bool forcePersistence, Context context)
        {
            var imagingClient = GetImagingClient(context);
            var imagingSettings = ImagingHelpers.ToImagingSettings20(imagingConfiguration);
            if (imagingClient == null)
                return;

            imagingClient.SetImagingSettings(videoSourceToken, imagingSettings, forcePersistence, context);
        }

        /// <summary>
        /// Changes the offset inside the current shared config object. Before InitializeConfig has
        /// run there is no config and the call does nothing. The field is read once into a local so
        /// the null check and the write use the same instance.
        /// </summary>
        public void SetTimeOffset(TimeSpan timeSpan)
        {
            var clientConfig = _clientConfig;
            if (clientConfig != null) clientConfig.TimeOffset = timeSpan;
        }

        public bool SetupAudioDecoder(string profileToken, Context context)
        {
            return GetMediaClient(context)?.SetupAudioDecoder(profileToken, context) ?? false;
        }

        public bool SetupAudioOutput(string profileToken, Context context)
        {
            return GetMediaClient(context)?.SetupAudioOutput(profileToken, context) ?? false;
        }

        public void SetVideoEncoderConfiguration(string profileToken, VideoEncoderConfiguration configuration, Context context)
        {
            GetMediaClient(context)?.SetVideoEncoderConfiguration(profileToken, configuration, context);
        }

        public void StopFocus(string profileToken, Context context)
        {
            var profileConfiguration = GetProfileConfiguration(profileToken, context);
            if (profileConfiguration?.VideoSourceConfiguration?.SourceToken == null)
                return;

            var imagingClient = GetImagingClient(context);
            imagingClient?.Stop(profileConfiguration.VideoSourceConfiguration.SourceToken, context);
        }

        public void StopMove(string profileToken, Context context)
        {
            GetPtzClient(context)?.StopMove(profileToken, true, true, context);
        }

        internal AnalyticsConfiguration GetAnalyticsConfiguration(Context context)
        {
            return context.GetOrCreate(CacheId.GetAnalyticsConfiguration(), GetAnalyticsConfigurationInternal);
        }

        internal DeviceClient10 GetDeviceClient(Context context)
        {
            return GetOrCreateClient<DeviceClient10>(context);
        }

        internal DeviceClient10 GetDeviceClient0()
        {
            return _deviceClient0;
        }

        internal DeviceIOClient10 GetDeviceIOClient(Context context)
        {
            return GetOrCreateClient<DeviceIOClient10>(context);
        }

        internal EventMonitor GetEventMonitor(Context context)
        {
            return GetOrCreateClient<EventMonitor>(context);
        }

        internal IImagingClient GetImagingClient(Context context)
        {
            return GetImagingClient20(context) ?? (IImagingClient) GetImagingClient10(context);
        }

        internal ImagingClient10 GetImagingClient10(Context context)
        {
            return GetOrCreateClient<ImagingClient10>(context);
        }

        internal ImagingClient20 GetImagingClient20(Context context)
        {
            return GetOrCreateClient<ImagingClient20>(context);
        }

        /// <summary>
        /// Reports whether the analytics engine service advertises metadata support. The flag
        /// counts only if it is both specified and true; any exception is logged at debug level and
        /// gives false.
        /// </summary>
        internal bool GetIsSupportedMetadata(Context context)
        {
            try
            {
                var analyticsEngineClient10 = GetOrCreateClient<AnalyticsEngineClient10>(context);
                var serviceCapabilities = analyticsEngineClient10?.GetServiceCapabilities(context);
                return serviceCapabilities?.SupportedMetadataSpecified == true &&
                       serviceCapabilities.SupportedMetadata;
            }
            catch (Exception ex)
            {
                Logger.Default.LogDebug(ex);
            }
            return false;
        }

        /// <summary>
        /// By default media 2.0 is used with 1.0 as the fallback. PreferVersion1Services reverses
        /// this order.
        /// </summary>
        internal IMediaClient GetMediaClient(Context context)
        {
            IMediaClient result;
            if (!_onvifClientOptions.PreferVersion1Services)
            {
                result = GetMediaClient20(context) ?? (IMediaClient) GetMediaClient10(context);
            }
            else
            {
                var mediaClient10 = GetMediaClient10(context);
                result = (mediaClient10 ?? (IMediaClient) GetMediaClient20(context));
            }
            return result;
        }

        /// <summary>
        /// PTZ, imaging and rule engine always try the 2.0 client first, regardless of
        /// PreferVersion1Services.
        /// </summary>
        internal IPtzClient GetPtzClient(Context context)
        {
            return GetPtzClient20(context) ?? (IPtzClient) GetPtzClient10(context);
        }

        internal PtzClient10 GetPtzClient10(Context context)
        {
            return GetOrCreateClient<PtzClient10>(context);
        }

        internal PtzClient20 GetPtzClient20(Context context)
        {
            return GetOrCreateClient<PtzClient20>(context);
        }

        internal RecordingClient10 GetRecordingClient10(Context context)
        {
            return GetOrCreateClient<RecordingClient10>(context);
        }

        internal ReplayClient10 GetReplayClient10(Context context)
        {
            return GetOrCreateClient<ReplayClient10>(context);
        }

        internal IRuleEngineClient GetRuleEngineClient(Context context)
        {
            return GetRuleEngineClient20(context) ?? (IRuleEngineClient) GetRuleEngineClient10(context);
        }

        internal RuleEngineClient10 GetRuleEngineClient10(Context context)
        {
            return GetOrCreateClient<RuleEngineClient10>(context);
        }

        internal RuleEngineClient20 GetRuleEngineClient20(Context context)
        {
            return GetOrCreateClient<RuleEngineClient20>(context);
        }

        internal SearchClient10 GetSearchClient10(Context context)
        {
            return GetOrCreateClient<SearchClient10>(context);
        }

        internal IList<VcaRuleDef> GetVcaRuleDefs(Context context)
        {
            return GetAnalyticsConfiguration(context)?.GetRuleDefs();
        }

        internal void SetRelayOutputState(string token, bool activate, Context context)
        {
            GetDeviceIOClientPart(context)
                ?.SetRelayOutputState(token, activate ? RelayLogicalState.active : RelayLogicalState.inactive,
                    context);
        }

        /// <summary>
        /// Fills the configuration in two stages. First, event configuration descriptions are added
        /// keyed by ParentTopic, with later duplicates overwriting earlier ones. Then each video
        /// analytics configuration is added with its cell layout and rules. Without a rule engine
        /// client or analytics configurations it stops after the first stage.
        /// </summary>
        private void PopulateAnalyticsConfiguration(AnalyticsConfiguration configuration, Context context)
        {
            var eventPortClient = GetOrCreateClient<EventPortServiceClient10>(context);
            if (eventPortClient != null)
            {
                foreach (var config in eventPortClient.GetConfigDescriptionMessages(context))
                {
                    configuration.EventPropertiesConfiguration.ConfigDescriptionMessages[config.ParentTopic] =
                        config;
                }
            }

            var ruleEngineClient = GetRuleEngineClient(context);
            if (ruleEngineClient == null)
                return;

            var videoAnalyticsConfigurations = GetVideoAnalyticsConfigurations(context);
            if (videoAnalyticsConfigurations == null)
                return;

            foreach (var configuration1 in videoAnalyticsConfigurations)
            {
                if (configuration1 == null)
                    continue;

                var vaConfig = new VaConfig(configuration1);
                try
                {
                    if (configuration1.AnalyticsEngineConfiguration?.AnalyticsModule != null)
                    {
                        foreach (var Config in configuration1.AnalyticsEngineConfiguration.AnalyticsModule)
                        {
                            // Only modules whose type name is CellMotionEngine are checked for a
                            // "Layout" parameter, which is deserialized in the ONVIF version 1.0
                            // schema namespace.
                            if (Config.Type.Name == "CellMotionEngine")
                            {
                                var elementItem = Config.Parameters.ElementItem.FirstOrDefault(x => x.Name == "Layout");
                                if (elementItem?.Any != null)
                                {
                                    var cellLayout = XmlUtils.Deserialize<CellLayout>(elementItem.Any,
                                        "http://www.onvif.org/ver10/schema");
                                    if (cellLayout != null)
                                    {
                                        vaConfig.CellLayout = cellLayout;
                                        // Rows or columns that do not parse as an integer become
                                        // 0.
                                        vaConfig.Rows = XmlUtils.ParseAsInt(cellLayout.Rows).GetValueOrDefault();
                                        vaConfig.Columns = XmlUtils.ParseAsInt(cellLayout.Columns).GetValueOrDefault();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading the layout is logged and skipped. The configuration
                    // and its rules are still added below.
                    Logger.Default.LogInformation(ex);
                }
                // Rule descriptions are matched by rule type. A rule with no matching description
                // still gets a VaRule, with a null description.
                var supportedRules = ruleEngineClient.GetSupportedRules(configuration1.token, context);
                if (configuration1.RuleEngineConfiguration?.Rule != null)
                {
                    foreach (var config in configuration1.RuleEngineConfiguration.Rule)
                    {
                        var configDescription =
                            supportedRules?.RuleDescription?.FirstOrDefault(x => x.Name == config.Type);
                        var vaRule = new VaRule(config, configDescription);
                        // Rules are keyed by name, so a later rule with the same name replaces an
                        // earlier one.
                        vaConfig.Rules[config.Name] = vaRule;
                    }
                }
                // Configurations are keyed by token, and a repeated token keeps the last one.
                configuration.AnalyticsRuleConfiguration.VideoAnalyticsConfigs[vaConfig.VideoAnalyticsConfiguration.token] = vaConfig;
            }
        }

        /// <summary>
        /// Builds a service client after making sure the shared config exists, so the factory never
        /// receives a null config for the non-bootstrap clients.
        /// </summary>
        private T CreateClient<T>(Context context) where T : IClient
        {
            InitializeConfig(context);
            // The device client is built straight from the fixed path. The branch below asks the
            // device client for capabilities and services, so building the device client that way
            // would recurse.
            if (typeof(T) == typeof(DeviceClient10))
            {
                return ClientFactory.Default.CreateClient<T>(DeviceServicePath, _networkConfig, _clientConfig);
            }

            // Each new non-device client fetches the capabilities and service list through the
            // configured device client.
            var caps = GetDeviceCapabilities(context);
            var services = GetServices(context);
            return ClientFactory.Default.CreateClient<T>(caps, services, _networkConfig, _clientConfig);
        }

        /// <summary>
        /// Returns null when the device yields no analytics configuration or when building it
        /// throws; the exception is logged.
        /// </summary>
        private AnalyticsConfiguration GetAnalyticsConfigurationInternal(Context context)
        {
            try
            {
                var configuration = new AnalyticsConfiguration();
                PopulateAnalyticsConfiguration(configuration, context);
                configuration.Build();
                return configuration.HasConfiguration() ? configuration : null;
            }
            catch (Exception ex)
            {
                Logger.Default.LogInformation(ex);
                return null;
            }
        }

        /// <summary>
        /// Derives a default continuous PTZ speed for a profile from the node's supported spaces.
        /// It returns PtzSpeed.Empty when the profile, PTZ client, PTZ configuration, node or its
        /// spaces are missing. An axis whose range is absent gets 0.
        /// </summary>
        private PtzSpeed GetContinousPtzSpeedInternal(string profileToken, Context context)
        {
            var profileConfiguration = GetProfileConfiguration(profileToken, context);
            if (profileConfiguration == null)
                return PtzSpeed.Empty;

            var ptzClient = GetPtzClient(context);
            if (ptzClient == null)
                return PtzSpeed.Empty;

            var ptzConfiguration = profileConfiguration.PtzConfiguration;
            if (ptzConfiguration == null)
                return PtzSpeed.Empty;

            var ptzNode = ptzClient.GetNode(ptzConfiguration.NodeToken, context);
            if (ptzNode == null)
                return PtzSpeed.Empty;

            if (ptzNode.SupportedPTZSpaces == null)
                return PtzSpeed.Empty;

            var speed = new PtzSpeed();
            // The space whose URI equals the configuration's default velocity space is used first.
            // If none matches, the generic pan-tilt speed space is used, and its single X range
            // sets both pan and tilt.
            if (ptzConfiguration.DefaultContinuousPanTiltVelocitySpace != null)
            {
                var space1 = ptzNode.SupportedPTZSpaces.ContinuousPanTiltVelocitySpace?.FirstOrDefault(
                        x => x.URI == ptzConfiguration.DefaultContinuousPanTiltVelocitySpace);
                if (space1 != null)
                {
                    speed.Pan = space1.XRange != null ? Helpers.GetSpeedFromRange(space1.XRange) : 0;
                    speed.Tilt = space1.YRange != null ? Helpers.GetSpeedFromRange(space1.YRange) : 0;
                }
                else
                {
                    var panTiltSpeedSpace = ptzNode.SupportedPTZSpaces.PanTiltSpeedSpace?.FirstOrDefault(
                        x => x.URI == "http://www.onvif.org/ver10/tptz/PanTiltSpaces/GenericSpeedSpace");
                    if (panTiltSpeedSpace != null)
                    {
                        speed.Pan = (speed.Tilt = panTiltSpeedSpace.XRange != null
                            ? Helpers.GetSpeedFromRange(panTiltSpeedSpace.XRange)
                            : 0);
                    }
                }
            }
            // Zoom follows the same rule, with the generic zoom speed space as the fallback.
            if (ptzConfiguration.DefaultContinuousZoomVelocitySpace != null)
            {
                var space2 = ptzNode.SupportedPTZSpaces.ContinuousZoomVelocitySpace?.FirstOrDefault(
                        x => x.URI == ptzConfiguration.DefaultContinuousZoomVelocitySpace);
                if (space2 != null)
                {
                    speed.Zoom = space2.XRange != null ? Helpers.GetSpeedFromRange(space2.XRange) : 0;
                }
                else
                {
                    var zoomGenericSpeedSpace = ptzNode.SupportedPTZSpaces.ZoomSpeedSpace?.FirstOrDefault(
                        x => x.URI == "http://www.onvif.org/ver10/tptz/ZoomSpaces/ZoomGenericSpeedSpace");
                    if (zoomGenericSpeedSpace != null)
                    {
                        speed.Zoom = zoomGenericSpeedSpace.XRange != null
                            ? Helpers.GetSpeedFromRange(zoomGenericSpeedSpace.XRange)
                            : 0;
                    }
                }
            }
            return speed;
        }

        /// <summary>
        /// Gives null when there is no imaging client, no move options, or no continuous speed in
        /// them.
        /// </summary>
        private Range<float> GetContinuousFocusSpeed(string videoSourceToken, Context context)
        {
            var imagingClient = GetImagingClient(context);
            var moveOptions = imagingClient?.GetMoveOptions(videoSourceToken, context);

            return moveOptions?.Continuous?.Speed?.ToRangeF();
        }

        /// <summary>
        /// By default the DeviceIO service is used for relays, falling back to the device client.
        /// PreferVersion1Services puts the device client first.
        /// </summary>
        private IDeviceIOClientPart GetDeviceIOClientPart(Context context)
        {
            IDeviceIOClientPart result;
            if (!_onvifClientOptions.PreferVersion1Services)
            {
                result = GetDeviceIOClient(context) ?? (IDeviceIOClientPart) GetDeviceClient(context);
            }
            else
            {
                var version1Client = GetDeviceClient(context);
                result = (version1Client ?? (IDeviceIOClientPart) GetDeviceIOClient(context));
            }
            return result;
        }

        /// <summary>
        /// Lists relay outputs as DigitalOutput entries, merging in per-token options from the
        /// DeviceIO service when available. It returns null when there are no relays or the list
        /// ends up empty.
        /// </summary>
        private List<DigitalOutput> GetDigitalOutputsInternal(Context context)
        {
            var relayOutputs = GetDeviceIOClientPart(context)?.GetRelayOutputs(context);
            if (relayOutputs == null)
                return null;

            // Options come only from the DeviceIO client, even when the relays came from the
            // device client.
            var relayOutputOptions = GetDeviceIOClient(context)?.GetRelayOutputOptions(context);
            var list = new List<DigitalOutput>();
            foreach (var relayOutput in relayOutputs)
            {
                var token = relayOutput.token;
                var matchingOptions = relayOutputOptions?.FirstOrDefault(x => x.token == token);

                var properties = relayOutput.Properties;
                var capability = DigitalOutput.Capability.None;
                var numList = new List<float>();
                if (properties != null)
                {
                    capability |= DigitalOutput.Capability.IdleState;
                    capability |= DigitalOutput.Capability.PulseTime;
                    var relayMode = matchingOptions?.Mode;
                    if (matchingOptions != null)
                    {
                        if (relayMode != null)
                        {
                            if (relayMode.Contains(RelayMode.Monostable))
                                capability |= DigitalOutput.Capability.Monostable;
                            if (relayMode.Contains(RelayMode.Bistable))
                                capability |= DigitalOutput.Capability.Bistable;
                        }
                        // When options exist but Discrete is unspecified or false, the output is
                        // marked NonDiscreteOnly. Without matching options neither discrete flag
                        // is set.
                        if (matchingOptions.DiscreteSpecified && matchingOptions.Discrete)
                        {
                            capability |= DigitalOutput.Capability.DiscreteOnly;
                        }
                        else
                        {
                            capability |= DigitalOutput.Capability.NonDiscreteOnly;
                        }
                        var delayTimes = matchingOptions.DelayTimes;
                        // Delay times form a space-separated list, and entries that do not parse
                        // are dropped. For example, "1 2.5 x" gives [1, 2.5].
                        if (!string.IsNullOrWhiteSpace(delayTimes))
                        {
                            numList = delayTimes.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(XmlUtils.ParseAsFloat).Where(x => x.HasValue).Cast<float>().ToList();
                        }
                    }
                }
                // Both normal modes are added for every relay, with or without properties or
                // options.
                capability |= DigitalOutput.Capability.NormalOpen;
                capability |= DigitalOutput.Capability.NormalClosed;
                var digitalOutput = new DigitalOutput
                {
                    Token = token,
                    Capabilities = capability,
                    PulseTimeList = numList
                };
                list.Add(digitalOutput);
            }
            return list.Count <= 0 ? null : list;
        }

        private MediaClient10 GetMediaClient10(Context context)
        {
            return GetOrCreateClient<MediaClient10>(context);
        }

        private MediaClient20 GetMediaClient20(Context context)
        {
            return GetOrCreateClient<MediaClient20>(context);
        }

        /// <summary>
        /// Creates the shared config once. It reads the device clock offset (zero if unknown)
        /// through the bootstrap client, then forces WS-Security unless the options already request
        /// it or the device advertises HTTP digest.
        /// </summary>
        private void InitializeConfig(Context context)
        {
            if (_clientConfig != null)
                return;

            TimeSpan timeOffset;
            // The offset query uses the bootstrap client and needs no config, so it can run before
            // one exists.
            var timeDifference = GetDeviceTimeOffset(context.CancellationToken);
            timeOffset = timeDifference ?? TimeSpan.Zero;
            var result = new ClientConfig(_onvifClientOptions.AuthentificationOptions, timeOffset);
            if (!_onvifClientOptions.AuthentificationOptions.HasFlag(AuthentificationOptions.Wss))
            {
                var capabilities = GetDeviceServiceCapabilities(context);
                // Digest counts as supported only when HttpDigest is both true and marked
                // specified. A missing capabilities response therefore adds Wss.
                var digestSupported = capabilities?.Security?.HttpDigest == true &&
                                      capabilities.Security?.HttpDigestSpecified == true;
                if (!digestSupported)
                {
                    result.UpdateAuthentificationOptionsFlags(AuthentificationOptions.Wss, true);
                }
            }
            // Several threads may build a config concurrently. Only the first to enter with the
            // field still null publishes its result, and the others are discarded.
            lock (_lock)
            {
                if (_clientConfig == null)
                {
                    _clientConfig = result;
                }
            }
        }

        /// <summary>
        /// Key builders for values memoized in a Context. GetContinousPtzSpeed includes the profile
        /// token, so each profile has its own entry.
        /// </summary>
        public static class CacheId
        {
            public static readonly Func<string> GetAnalyticsConfiguration = () => "OnvifClient.GetAnalyticsConfiguration()";
            public static readonly Func<string> GetAudioSources = () => "OnvifClient.GetAudioSources()";
            public static readonly Func<string, string> GetContinousPtzSpeed =
                profileToken => "OnvifClient.GetContinousPtzSpeed(" + profileToken + ")";
            public static readonly Func<string> GetDigitalOutputs = () => "OnvifClient.GetDigitalOutputs()";
        }
    }
}
