/*
 * Talks to a device's ONVIF Media 1.0 service through the base Client's Execute. It reads
 * profiles, stream URIs and audio and video configurations, and it changes video encoder, audio
 * encoder, audio decoder and audio output settings. Most reads go through Context.GetOrCreate
 * under string keys built by CacheId, so repeated calls within one context reuse a single device
 * response. Each cached entry is registered under either the device scope or the profiles scope.
 * Every write that the device accepts is followed by DeviceOnvif.CacheId.ResetProfiles on the same
 * context. Video encoder settings are translated in both directions between the device's message
 * types and the program's VideoEncoderConfiguration model, and are fitted to the options the
 * device reports for the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using VMSManagedDevices.Logging;

using Wcf.MessageContracts.Onvif;
using Wcf.MessageContracts.Onvif.Ver10.Media;
using Wcf.ServiceContracts.Onvif.Media;

using OnvifVideoEncoderConfiguration = Wcf.MessageContracts.Onvif.VideoEncoderConfiguration;
using OnvifVideoEncoderConfigurationOptions = Wcf.MessageContracts.Onvif.VideoEncoderConfigurationOptions;
using OnvifVideoEncoding = Wcf.MessageContracts.Onvif.VideoEncoding;

namespace VMSManagedDevices.Onvif.Clients
{
    using Serialization.Data;

    /// <summary>
    /// Media client for service version 1.0. Most public reads require a non-null context because
    /// the context carries both the cache and the cancellation token handed to each device call.
    /// </summary>
    internal class MediaClient10 : Client<MediaServiceClient10>, IMediaClient
    {
        /// <summary>
        /// A single shared instance, returned by the Version property and copied into
        /// DeviceConfigurationInternal.MediaVersion when the device configuration is built.
        /// </summary>
        private static readonly Version Version10 = new Version(1, 0);

        /// <summary>
        /// Each member builds a cache key from the class name, the method name and the arguments in
        /// parentheses. For example, GetRtspUrl("p1", RtspStreamType.RtpOverUdpUnicast) yields
        /// "MediaClient10.GetRtspUrl(p1,RtpOverUdpUnicast)". Keys that take no arguments therefore
        /// name one entry per context, and keys that take arguments name one entry per distinct
        /// argument set.
        /// </summary>
        public static class CacheId
        {
            public static readonly Func<string> GetAudioDecoderConfigurations = () => nameof(MediaClient10) + '.' + nameof(GetAudioDecoderConfigurations) + "()";

            public static readonly Func<string> GetAudioOutputConfigurations = () => nameof(MediaClient10) + '.' + nameof(GetAudioOutputConfigurations) + "()";
            public static readonly Func<string> GetAudioOutputs = () => nameof(MediaClient10) + '.' + nameof(GetAudioOutputs) + "()";

            public static readonly Func<string> GetAudioSources = () => nameof(MediaClient10) + '.' + nameof(GetAudioSources) + "()";

            public static readonly Func<string> GetConfiguration = () => nameof(MediaClient10) + '.' + nameof(GetConfiguration) + "()";

            public static readonly Func<string> GetMetadataConfigurations = () => nameof(MediaClient10) + '.' + nameof(GetMetadataConfigurations) + "()";

            public static readonly Func<string, string> GetProfile = (profileToken) => nameof(MediaClient10) + '.' + nameof(GetProfile) + '(' + profileToken + ')';

            public static readonly Func<string> GetProfiles = () => nameof(MediaClient10) + '.' + nameof(GetProfiles) + "()";

            public static readonly Func<string, RtspStreamType, string> GetRtspUrl = (profileToken, rtspStreamType) => nameof(MediaClient10) + '.' + nameof(GetRtspUrl) + '(' + profileToken + ',' + rtspStreamType + ')';

            public static readonly Func<string> GetVideoAnalyticsConfigurations = () => nameof(MediaClient10) + '.' + nameof(GetVideoAnalyticsConfigurations) + "()";

            /// <summary>
            /// Keyed by profile token because the options request below is made per profile, and
            /// different profiles may report different encoder options.
            /// </summary>
            public static readonly Func<string, string> GetVideoEncoderConfigurationOptions = (profileToken) => nameof(MediaClient10) + '.' + nameof(GetVideoEncoderConfigurationOptions) + '(' + profileToken + ')';

            public static readonly Func<string> GetVideoSourceConfigurations = () => nameof(MediaClient10) + '.' + nameof(GetVideoSourceConfigurations) + "()";
        }

        /// <summary>
        /// Fixed at 1.0 for this client, whatever the device itself reports.
        /// </summary>
        public Version Version
        {
            get { return Version10; }
        }

        /// <summary>
        /// The interface exposes the result as object, so these two members only forward to the
        /// private typed methods that the rest of this class uses directly.
        /// </summary>
        object IMediaClient.GetProfiles(Context context)
        {
            return GetProfiles(context);
        }

        object IMediaClient.GetProfile(string profileToken, Context context)
        {
            return GetProfile(profileToken, context);
        }

        /// <summary>
        /// Cached under the device scope rather than the profiles scope, so a profile reset after a
        /// write does not discard this list.
        /// </summary>
        public IList<VideoSourceConfiguration> GetVideoSourceConfigurations(Context context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return context.GetOrCreate(
                CacheId.GetVideoSourceConfigurations(),
                () => Execute(channel => channel.GetVideoSourceConfigurations(new GetVideoSourceConfigurationsRequest(), context.CancellationToken).Configurations, false),
                DeviceOnvif.CacheId.Device());
        }

        /// <summary>
        /// Same caching pattern as the video source read: one request per context, registered under
        /// the device scope.
        /// </summary>
        public VideoAnalyticsConfiguration[] GetVideoAnalyticsConfigurations(Context context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return context.GetOrCreate(
                CacheId.GetVideoAnalyticsConfigurations(),
                () => Execute(channel => channel.GetVideoAnalyticsConfigurations(new GetVideoAnalyticsConfigurationsRequest(), context.CancellationToken).Configurations, false),
                DeviceOnvif.CacheId.Device());
        }

        /// <summary>
        /// Unlike the other reads, no scope key is passed here. The whole device configuration is
        /// computed once per context by GetConfigurationInternal, which the overload receives as a
        /// method group taking the context.
        /// </summary>
        public DeviceConfigurationInternal GetConfiguration(Context context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return context.GetOrCreate(CacheId.GetConfiguration(), GetConfigurationInternal);
        }

        /// <summary>
        /// Read-only counterpart of SetVideoEncoderConfiguration. It runs the same preparation
        /// steps (profile, options, filter) but only reports whether the fitted request already
        /// equals the profile's current encoder, so it sends nothing to the device.
        /// </summary>
        public bool MatchVideoEncoderConfiguration(string profileToken, VideoEncoderConfiguration configuration, Context context)
        {
            if (profileToken == null)
                throw new ArgumentNullException("profileToken");
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            if (context == null)
                throw new ArgumentNullException("context");

            Profile profile = GetProfile(profileToken, context);
            OnvifVideoEncoderConfigurationOptions options = GetVideoEncoderConfigurationOptions(profileToken, context);
            // Converts the device's options into one entry per encoding the device offers. The
            // requested configuration is then passed to ApplyConfigurationOptions with that list
            // before the comparison, so the comparison uses the request after it has been fitted
            // to those options.
            IList<VideoEncoderConfigurationOptions> filter = CreateVideoEncoderConfigurationOptions(options);
            Helpers.ApplyConfigurationOptions(configuration, filter);

            OnvifVideoEncoderConfiguration existingEncoder = profile?.VideoEncoderConfiguration;
            // An unknown profile or one without a video encoder compares against null, which is
            // left to the matcher to decide.
            VideoEncoderConfiguration existingConfiguration = existingEncoder == null ? null : CreateVideoEncoderConfiguration(existingEncoder);

            return Helpers.IsVideoEncoderConfigurationMatched(configuration, existingConfiguration);
        }

        /// <summary>
        /// Fits the requested encoder settings to the device's options and compares them with the
        /// profile's current encoder. Only when they differ does it build a merged device
        /// configuration and send it. A matching request costs no write and no cache reset.
        /// </summary>
        public void SetVideoEncoderConfiguration(string profileToken, VideoEncoderConfiguration configuration, Context context)
        {
            if (profileToken == null)
                throw new ArgumentNullException("profileToken");
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            if (context == null)
                throw new ArgumentNullException("context");

            Profile profile = GetProfile(profileToken, context);
            OnvifVideoEncoderConfigurationOptions options = GetVideoEncoderConfigurationOptions(profileToken, context);
            IList<VideoEncoderConfigurationOptions> filter = CreateVideoEncoderConfigurationOptions(options);
            Helpers.ApplyConfigurationOptions(configuration, filter);

            OnvifVideoEncoderConfiguration existingEncoder = profile.VideoEncoderConfiguration;
            VideoEncoderConfiguration existingConfiguration = existingEncoder == null ? null : CreateVideoEncoderConfiguration(existingEncoder);

            // When nothing would change, the method returns here, before any device write or
            // profile reset.
            if (Helpers.IsVideoEncoderConfigurationMatched(configuration, existingConfiguration))
                return;

            // The merge keeps the existing encoder's token, name, multicast and session timeout,
            // and takes the remaining fields from the request wherever the device's options allow.
            OnvifVideoEncoderConfiguration encoder = CreateVideoEncoderConfiguration(configuration, existingEncoder, options);

            // Cancellation is checked once just before the write. The call itself receives
            // CancellationToken.None, so a write that has started is not cancelled through the
            // context's token.
            context.CancellationToken.ThrowIfCancellationRequested();
            var response = Execute(c => c.SetVideoEncoderConfiguration(new SetVideoEncoderConfigurationRequest(encoder, true), CancellationToken.None), false);

            // A null Value ends the method without resetting profiles, so cached profile data
            // stays as it was before the attempt.
            if (response.Value == null)
                return;

            DeviceOnvif.CacheId.ResetProfiles(context);
        }

        /// <summary>
        /// Builds a standalone profile view from the cached profile and the cached encoder options
        /// for that profile. It returns null when the token matches no profile.
        /// </summary>
        public ProfileConfigurationInternal GetProfileConfiguration(string profileToken, Context context)
        {
            if (profileToken == null)
                throw new ArgumentNullException("profileToken");
            if (context == null)
                throw new ArgumentNullException("context");

            Profile profile = GetProfile(profileToken, context);
            if (profile == null)
                return null;

            ProfileConfigurationInternal configuration = new ProfileConfigurationInternal
            {
                Token = profile.token,
                Name = profile.Name,
                VideoEncoderConfiguration = profile.VideoEncoderConfiguration == null ? null : CreateVideoEncoderConfiguration(profile.VideoEncoderConfiguration),
            };

            OnvifVideoEncoderConfigurationOptions videoEncoderConfigurationoptions = GetVideoEncoderConfigurationOptions(profileToken, context);
            foreach (VideoEncoderConfigurationOptions item in CreateVideoEncoderConfigurationOptions(videoEncoderConfigurationoptions))
                configuration.VideoEncoderConfigurationOptions.Add(item);

            configuration.PtzConfiguration = profile.PTZConfiguration;
            configuration.VideoSourceConfiguration = profile.VideoSourceConfiguration;

            // Normalize runs last, after the encoder, options, PTZ and video source fields have
            // all been filled in.
            configuration.Normalize();

            return configuration;
        }

        /// <summary>
        /// Maps the requested stream type to an ONVIF StreamSetup, then asks the device for the
        /// stream URI of the given profile. The answer is cached per profile token and stream type
        /// pair.
        /// </summary>
        public string GetRtspUrl(string profileToken, RtspStreamType rtspStreamType, Context context)
        {
            if (profileToken == null)
                throw new ArgumentNullException("profileToken");
            if (context == null)
                throw new ArgumentNullException("context");

            StreamSetup streamSetup;

            // RTP over RTSP uses unicast with RTSP transport. UDP unicast uses unicast with UDP
            // transport. UDP multicast uses multicast with UDP transport.
            switch (rtspStreamType)
            {
            case RtspStreamType.RtpOverRtsp:
                streamSetup = new StreamSetup
                {
                    Stream = StreamType.RTPUnicast,
                    Transport = new Transport
                    {
                        Protocol = TransportProtocol.RTSP
                    }
                };
                break;

            case RtspStreamType.RtpOverUdpUnicast:
                streamSetup = new StreamSetup
                {
                    Stream = StreamType.RTPUnicast,
                    Transport = new Transport
                    {
                        Protocol = TransportProtocol.UDP
                    }
                };
                break;

            case RtspStreamType.RtpOverUdpMulticast:
                streamSetup = new StreamSetup
                {
                    Stream = StreamType.RTPMulticast,
                    Transport = new Transport
                    {
                        Protocol = TransportProtocol.UDP
                    }
                };
                break;

            default:
                // An unknown stream type throws here, before any cache lookup or device request.
                throw new ArgumentOutOfRangeException("rtspStreamType", rtspStreamType, null);
            }

            // Registered under the profiles scope, so a URI fetched before a profile change is not
            // reused after ResetProfiles.
            return context.GetOrCreate(
                CacheId.GetRtspUrl(profileToken, rtspStreamType),
                () =>
                {
                    return Execute(temp => temp.GetStreamUri(new GetStreamUriRequest(streamSetup, profileToken), context.CancellationToken).MediaUri.Uri, true);
                },
                DeviceOnvif.CacheId.Profiles());
        }

        /// <summary>
        /// Audio output configurations are cached under the profiles scope, unlike the
        /// device-scoped audio outputs and sources further down.
        /// </summary>
        public AudioOutputConfiguration[] GetAudioOutputConfigurations(Context context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return context.GetOrCreate(
                CacheId.GetAudioOutputConfigurations(),
                () => Execute(channel => channel.GetAudioOutputConfigurations(new GetAudioOutputConfigurationsRequest(), context.CancellationToken).Configurations, false),
                DeviceOnvif.CacheId.Profiles());
        }

        /// <summary>
        /// Used by SetupAudioDecoder as the last fallback list when no compatible decoder can be
        /// attached.
        /// </summary>
        public AudioDecoderConfiguration[] GetAudioDecoderConfigurations(Context context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return context.GetOrCreate(
                CacheId.GetAudioDecoderConfigurations(),
                () => Execute(channel => channel.GetAudioDecoderConfigurations(new GetAudioDecoderConfigurationsRequest(), context.CancellationToken).Configurations, false),
                DeviceOnvif.CacheId.Profiles());
        }

        /// <summary>
        /// Same caching pattern as the audio reads above, under the profiles scope.
        /// </summary>
        public MetadataConfiguration[] GetMetadataConfigurations(Context context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return context.GetOrCreate(
                CacheId.GetMetadataConfigurations(),
                () => Execute(c => c.GetMetadataConfigurations(new GetMetadataConfigurationsRequest(), context.CancellationToken).Configurations, false),
                DeviceOnvif.CacheId.Profiles());
        }

        /// <summary>
        /// Returns false when the profile is unknown, when it has no audio encoder, or when its
        /// encoding is anything other than G711.
        /// </summary>
        public bool GetIsAudioEncoderConfigurationCompatible(string profileToken, Context context)
        {
            if (profileToken == null)
                throw new ArgumentNullException("profileToken");
            if (context == null)
                throw new ArgumentNullException("context");

            return GetProfile(profileToken, context)?.AudioEncoderConfiguration?.Encoding == AudioEncoding.G711;
        }

        /// <summary>
        /// Makes the profile's audio encoder G711. It returns true when the encoder already is G711
        /// or when any attempted setting is accepted. It returns false when the profile or its
        /// encoder is missing, or when no attempt is accepted.
        /// </summary>
        public bool SetCompatibleAudioEncoderConfiguration(string profileToken, Context context)
        {
            if (profileToken == null)
                throw new ArgumentNullException("profileToken");
            if (context == null)
                throw new ArgumentNullException("context");

            Profile profile = GetProfile(profileToken, context);
            if (profile == null)
                return false;

            AudioEncoderConfiguration configuration = profile.AudioEncoderConfiguration;
            if (configuration == null)
                return false;

            if (configuration.Encoding == AudioEncoding.G711)
                return true;

            // A copy made by Helpers.CloneBySerialization is edited, not the profile's own object.
            // Its extension content is cleared, and it is first tried at 8 kHz and 64 kbps, the
            // usual G.711 values in the units ONVIF audio encoder settings use.
            AudioEncoderConfiguration config = Helpers.CloneBySerialization(configuration);
            config.Any = null;
            config.Encoding = AudioEncoding.G711;
            config.SampleRate = 8;
            config.Bitrate = 64;

            if (SetAudioEncoderConfiguration(config, context))
                return true;

            // Only reached when the first attempt is refused. The device is asked which encodings,
            // bitrates and sample rates it accepts for this encoder token on this profile.
            AudioEncoderConfigurationOptions options = Execute(c => c.GetAudioEncoderConfigurationOptions(new GetAudioEncoderConfigurationOptionsRequest(config.token, profileToken), context.CancellationToken).Options, false).Value;
            if (options?.Options == null)
                return false;
            if (options.Options.Length == 0)
                return false;

            // Tries every bitrate and sample rate pair of each G711 option, with bitrates in the
            // outer loop. For example, bitrates [64, 32] and sample rates [8, 16] give the
            // attempts (64,8), (64,16), (32,8) and (32,16), stopping at the first accepted one. An
            // option whose bitrate list or sample rate list is missing or empty is skipped.
            foreach (AudioEncoderConfigurationOption option in options.Options.Where(x => x.Encoding == AudioEncoding.G711))
            {
                if (option.BitrateList?.Length > 0)
                if (option.SampleRateList?.Length > 0)
                {
                    foreach (int bitrate in option.BitrateList)
                    {
                        foreach (int sampleRate in option.SampleRateList)
                        {
                            config.Bitrate = bitrate;
                            config.SampleRate = sampleRate;

                            if (SetAudioEncoderConfiguration(config, context))
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tries, in order: keep the current decoder; replace it with a compatible one; replace it
        /// with any decoder. Argument checks are left to the calls it makes.
        /// </summary>
        public bool SetupAudioDecoder(string profileToken, Context context)
        {
            // The current decoder is kept when the device reports no options for it or reports
            // G711 decoding options.
            if (ForceCurrentAudioDecoder(profileToken, context))
                return true;

            Profile profile = GetProfile(profileToken, context);
            AudioDecoderConfiguration audioDecoderConfiguration = profile?.Extension?.AudioDecoderConfiguration;
            // An existing decoder has to be removed from the profile before another one is added.
            // If the removal fails, the whole setup fails.
            if (audioDecoderConfiguration != null)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                var result = Execute(c => c.RemoveAudioDecoderConfiguration(new RemoveAudioDecoderConfigurationRequest(profileToken), context.CancellationToken), false);
                if (result == null)
                {
                    Logger.Default.LogInformation("Unable to remove the current audio decoder configuration from profile \"" + profileToken + "\"; failed");
                    return false;
                }

                DeviceOnvif.CacheId.ResetProfiles(context);
            }

            AudioDecoderConfiguration[] compatible = GetCompatibleAudioDecoderConfigurations(profileToken, context);
            // A null list counts as success with no decoder attached. An empty array instead falls
            // through to the full decoder list below.
            if (compatible == null)
            {
                Logger.Default.LogInformation("No compatible audio decoders found; success");
                return true;
            }

            foreach (AudioDecoderConfiguration addecoderDecoderConfiguration in compatible)
            {
                if (AddAudioDecoderConfiguration(profileToken, addecoderDecoderConfiguration.token, context))
                    return true;
            }

            Logger.Default.LogInformation("No compatible audio decoders found");

            // Fallback: any decoder the device lists, tried in device order until one can be added
            // to the profile.
            AudioDecoderConfiguration[] decoders = GetAudioDecoderConfigurations(context);
            if (decoders == null)
            {
                Logger.Default.LogInformation("No audio decoders found; success");
                return true;
            }

            foreach (AudioDecoderConfiguration decoder in decoders)
            {
                if (AddAudioDecoderConfiguration(profileToken, decoder.token, context))
                    return true;
            }

            Logger.Default.LogInformation("No audio decoders found; failed");
            return false;
        }

        /// <summary>
        /// Tries to keep the current output (first with the Client fallback value, then with the
        /// Auto fallback). Otherwise it replaces the output with a compatible one, then with any
        /// listed output. After each successful add, the send primacy is forced again.
        /// </summary>
        public bool SetupAudioOutput(string profileToken, Context context)
        {
            // ForceCurrentAudioOutput returns false only when the profile has no audio output
            // configuration, so these two calls succeed whenever one is attached.
            if (ForceCurrentAudioOutput(profileToken, false, context))
                return true;

            if (ForceCurrentAudioOutput(profileToken, true, context))
                return true;

            Profile profile = GetProfile(profileToken, context);
            // As with decoders, the current output is removed before another is added, and a
            // failed removal ends the setup with false.
            if (profile?.Extension?.AudioOutputConfiguration != null)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                var result = Execute(c => c.RemoveAudioOutputConfiguration(new RemoveAudioOutputConfigurationRequest(profileToken), context.CancellationToken), false);
                if (result == null)
                {
                    Logger.Default.LogInformation("Unable to remove the current audio output configuration from profile \"" + profileToken + "\"; failed");
                    return false;
                }

                DeviceOnvif.CacheId.ResetProfiles(context);
            }

            AudioOutputConfiguration[] compatible = GetCompatibleAudioOutputConfigurations(profileToken, context);
            if (compatible != null)
            {
                foreach (AudioOutputConfiguration audioOutputConfiguration in compatible)
                {
                    // An added output only ends the search once ForceCurrentAudioOutput succeeds
                    // on the refreshed profile. Otherwise the loop moves on to the next candidate.
                    if (AddAudioOutputConfiguration(profileToken, audioOutputConfiguration.token, context))
                    {
                        if (ForceCurrentAudioOutput(profileToken, false, context))
                            return true;
                        if (ForceCurrentAudioOutput(profileToken, true, context))
                            return true;
                    }
                }
            }

            Logger.Default.LogInformation("No compatible audio outputs found");

            // Fallback to every output configuration the device lists, used when the compatible
            // list is null or none of its entries succeeds.
            AudioOutputConfiguration[] outputs = GetAudioOutputConfigurations(context);
            if (outputs != null)
            {
                foreach (AudioOutputConfiguration output in outputs)
                {
                    if (AddAudioOutputConfiguration(profileToken, output.token, context))
                    {
                        if (ForceCurrentAudioOutput(profileToken, false, context))
                            return true;
                        if (ForceCurrentAudioOutput(profileToken, true, context))
                            return true;
                    }
                }
            }

            Logger.Default.LogInformation("No audio outputs found; failed");
            return false;
        }

        /// <summary>
        /// Audio outputs and sources are cached under the device scope, so profile resets do not
        /// discard them.
        /// </summary>
        public AudioOutput[] GetAudioOutputs(Context context)
        {
            return context.GetOrCreate(
                CacheId.GetAudioOutputs(),
                () => Execute(c => c.GetAudioOutputs(new GetAudioOutputsRequest(), context.CancellationToken).AudioOutputs, false),
                DeviceOnvif.CacheId.Device());
        }

        public AudioSource[] GetAudioSources(Context context)
        {
            return context.GetOrCreate(
                CacheId.GetAudioSources(),
                () => Execute(c => c.GetAudioSources(new GetAudioSourcesRequest(), context.CancellationToken).AudioSources, false),
                DeviceOnvif.CacheId.Device());
        }

        /// <summary>
        /// Attaches one decoder configuration to the profile. A null Execute result counts as
        /// refusal. On success, profiles are reset so the next GetProfile reflects the new decoder.
        /// </summary>
        private bool AddAudioDecoderConfiguration(string profileToken, string configurationToken, Context context)
        {
            context.CancellationToken.ThrowIfCancellationRequested();
            if (Execute(c => c.AddAudioDecoderConfiguration(new AddAudioDecoderConfigurationRequest(profileToken, configurationToken), context.CancellationToken), false) == null)
                return false;

            DeviceOnvif.CacheId.ResetProfiles(context);
            return true;
        }

        /// <summary>
        /// Same pattern as AddAudioDecoderConfiguration, for audio output configurations.
        /// </summary>
        private bool AddAudioOutputConfiguration(string profileToken, string configurationToken, Context context)
        {
            context.CancellationToken.ThrowIfCancellationRequested();
            if (Execute(c => c.AddAudioOutputConfiguration(new AddAudioOutputConfigurationRequest(profileToken, configurationToken), context.CancellationToken), false) == null)
                return false;

            DeviceOnvif.CacheId.ResetProfiles(context);
            return true;
        }

        /// <summary>
        /// Merges the fitted request with the profile's current device encoder into a configuration
        /// the device can accept. Each field comes from the request when it is set and allowed by
        /// the options; otherwise it comes from the existing encoder, and after a change of
        /// encoding it comes from a value derived from the option ranges.
        /// </summary>
        private OnvifVideoEncoderConfiguration CreateVideoEncoderConfiguration(VideoEncoderConfiguration configuration, OnvifVideoEncoderConfiguration existingEncoder, OnvifVideoEncoderConfigurationOptions options)
        {
            OnvifVideoEncoderConfiguration encoder = new OnvifVideoEncoderConfiguration
            {
                token = existingEncoder.token,
                Name = existingEncoder.Name,
                Encoding = (configuration.Encoding.HasValue ? Helpers.Media10VideoEncodingFromVideoEncoding(configuration.Encoding.Value) : null) ?? existingEncoder.Encoding,
                Multicast = existingEncoder.Multicast,
                SessionTimeout = existingEncoder.SessionTimeout,
            };
            // Whether the encoding differs from the current one. It decides below whether
            // out-of-range quality, bitrate and frame rate values fall back to the old values or
            // to values derived from the new encoding's ranges.
            bool encodingChanged = encoder.Encoding != existingEncoder.Encoding;

            // A request without a resolution keeps the current resolution, which is then still
            // snapped to the resolutions the chosen encoding offers.
            Resolution resolution = configuration.Resolution ?? Helpers.ToResolution(existingEncoder.Resolution);

            Range<int> bitrateLimitRange = null;
            Range<float> frameRateLimitRange = null;

            // Only JPEG, MPEG4 and H264 are handled; any other encoding throws. JPEG sets only the
            // resolution and leaves the bitrate and frame rate ranges null.
            switch (encoder.Encoding)
            {
            case OnvifVideoEncoding.JPEG:
                encoder.Resolution = Helpers.ToVideoResolution(GetResolution(resolution, options?.JPEG?.ResolutionsAvailable));
                break;

            case OnvifVideoEncoding.MPEG4:
                encoder.Resolution = Helpers.ToVideoResolution(GetResolution(resolution, options?.MPEG4?.ResolutionsAvailable));
                encoder.MPEG4 = new Mpeg4Configuration();

                // Picks the requested profile, else the current one, else the first supported one,
                // else the enum default. The pick is then kept only if the supported list contains
                // it. For example, requesting a profile the list lacks while the list is [Simple,
                // AdvancedSimple] gives Simple. When no supported list exists, the default value
                // is used.
                var mpeg4Profile = (configuration.Profile.HasValue ? Helpers.Mpeg4ProfileFromVideoProfile(configuration.Profile.Value) : null) ?? existingEncoder.MPEG4?.Mpeg4Profile ?? options?.MPEG4?.Mpeg4ProfilesSupported?.FirstOrDefault() ?? default(Mpeg4Profile);
                encoder.MPEG4.Mpeg4Profile = (options?.MPEG4?.Mpeg4ProfilesSupported?.Contains(mpeg4Profile) ?? false) ? mpeg4Profile : (options?.MPEG4?.Mpeg4ProfilesSupported?.FirstOrDefault() ?? default(Mpeg4Profile));

                // The GOP length starts from the current value, else the range minimum, else 0. A
                // requested length replaces it only when the device reports a range and the length
                // lies inside it, so an out-of-range request is ignored rather than clamped.
                encoder.MPEG4.GovLength = existingEncoder.MPEG4?.GovLength ?? options?.MPEG4?.GovLengthRange?.Min ?? 0;

                Range<int> govLengthRange4 = options?.MPEG4?.GovLengthRange?.ToRange();
                if (configuration.GovLength != null && govLengthRange4 != null)
                    if (govLengthRange4.Contains(configuration.GovLength.Value))
                        encoder.MPEG4.GovLength = configuration.GovLength.Value;

                // Bitrate limits live in the options' Extension element, while frame rate ranges
                // come from the per-encoding options. Both are only read further down, when the
                // request sets some rate control field.
                bitrateLimitRange = options?.Extension?.MPEG4?.BitrateRange?.ToRange();

                frameRateLimitRange = options.MPEG4?.FrameRateRange.ToRangeF();
                break;

            case OnvifVideoEncoding.H264:
                encoder.Resolution = Helpers.ToVideoResolution(GetResolution(resolution, options?.H264?.ResolutionsAvailable));
                encoder.H264 = new H264Configuration();

                // Same selection rule as for MPEG4: requested, then current, then first supported,
                // then default, validated against the supported H264 profiles.
                var h264Profile = (configuration.Profile.HasValue ? Helpers.H264ProfileFromVideoProfile(configuration.Profile.Value) : null) ?? existingEncoder.H264?.H264Profile ?? options?.H264?.H264ProfilesSupported?.FirstOrDefault() ?? default(H264Profile);
                encoder.H264.H264Profile = (options?.H264?.H264ProfilesSupported?.Contains(h264Profile) ?? false) ? h264Profile : (options?.H264?.H264ProfilesSupported?.FirstOrDefault() ?? default(H264Profile));

                encoder.H264.GovLength = existingEncoder.H264?.GovLength ?? options?.H264?.GovLengthRange?.Min ?? 0;

                Range<int> govLengthRange5 = options?.H264?.GovLengthRange?.ToRange();
                if (configuration.GovLength != null && govLengthRange5 != null)
                    if (govLengthRange5.Contains(configuration.GovLength.Value))
                        encoder.H264.GovLength = configuration.GovLength.Value;

                bitrateLimitRange = options?.Extension?.H264?.BitrateRange?.ToRange();

                frameRateLimitRange = options.H264?.FrameRateRange.ToRangeF();
                break;

            default:
                throw new ArgumentOutOfRangeException();
            }

            // The quality is the requested value or the current one. Out of range with the same
            // encoding, the current quality is kept. After an encoding change, the range midpoint
            // is used. For example, a range of 1 to 10 and a request of 20 with a new encoding
            // gives 5.5. Without a range, the current quality is kept.
            float quality = configuration.Quality ?? existingEncoder.Quality;
            Range<float> qualityRange = options?.QualityRange.ToRangeF();
            encoder.Quality = existingEncoder.Quality;
            if (qualityRange != null)
            {
                if (qualityRange.Contains(quality))
                    encoder.Quality = quality;
                else if (encodingChanged)
                    encoder.Quality = (qualityRange.Min + qualityRange.Max) / 2;
            }

            // Rate control is rebuilt only when the request sets a bitrate limit, a frame rate
            // limit or a bitrate mode. Otherwise RateControl is left unset on the new encoder.
            if (configuration.BitrateLimit != null || configuration.FrameRateLimit != null || configuration.BitrateMode != null)
            {
                // The value is the request's, else the current one, else the range maximum. For
                // example, a request of 20000 against a 64 to 8000 range becomes 8000 after an
                // encoding change; without a change it stays at the current limit. When no range
                // is known, the value is used as given.
                int? bitrateLimit = configuration.BitrateLimit ?? existingEncoder.RateControl?.BitrateLimit;
                if (bitrateLimit == null)
                    bitrateLimit = bitrateLimitRange?.Max;
                else
                {
                    if (bitrateLimitRange?.Contains(bitrateLimit.Value) == false)
                    {
                        if (encodingChanged)
                            bitrateLimit = bitrateLimitRange?.Max;
                        else
                            bitrateLimit = existingEncoder.RateControl?.BitrateLimit;
                    }
                }

                // Same rule for the frame rate limit: requested, else current, else range maximum,
                // with out-of-range values replaced as for the bitrate.
                float? frameRateLimit = configuration.FrameRateLimit ?? existingEncoder.RateControl?.FrameRateLimit;
                if (frameRateLimit == null)
                    frameRateLimit = frameRateLimitRange?.Max;
                else
                {
                    if (frameRateLimitRange?.Contains(frameRateLimit.Value) == false)
                    {
                        if (encodingChanged)
                            frameRateLimit = frameRateLimitRange?.Max;
                        else
                            frameRateLimit = existingEncoder.RateControl?.FrameRateLimit;
                    }
                }
                // Rate control is sent only when both limits are known. The frame rate is cast to
                // int, which truncates, so 12.5 becomes 12.
                if (bitrateLimit != null && frameRateLimit != null)
                    encoder.RateControl = new VideoRateControl
                    {
                        BitrateLimit = bitrateLimit.Value,
                        FrameRateLimit = (int)frameRateLimit,
                    };
            }

            return encoder;
        }

        /// <summary>
        /// Converts a device encoder into the program's model. The bitrate mode is always Cbr, and
        /// GOP length and profile are filled only for MPEG4 and H264. JPEG leaves both null.
        /// </summary>
        private VideoEncoderConfiguration CreateVideoEncoderConfiguration(OnvifVideoEncoderConfiguration videoEncoder)
        {
            VideoEncoderConfiguration configuration = new VideoEncoderConfiguration
            {
                Encoding = Helpers.VideoEncodingFromMedia10Encoding(videoEncoder.Encoding),
                Resolution = new Resolution(videoEncoder.Resolution.Width, videoEncoder.Resolution.Height),
                Quality = videoEncoder.Quality,
                BitrateMode = BitrateMode.Cbr,
                BitrateLimit = videoEncoder.RateControl?.BitrateLimit,
                FrameRateLimit = videoEncoder.RateControl?.FrameRateLimit,
            };

            if (videoEncoder.Encoding == OnvifVideoEncoding.MPEG4)
            {
                configuration.GovLength = videoEncoder.MPEG4?.GovLength;
                configuration.Profile = Helpers.VideoProfileFromMpeg4Profile(videoEncoder.MPEG4?.Mpeg4Profile);
            }
            else if (videoEncoder.Encoding == OnvifVideoEncoding.H264)
            {
                configuration.GovLength = videoEncoder.H264.GovLength;
                configuration.Profile = Helpers.VideoProfileFromH264Profile(videoEncoder.H264.H264Profile);
            }

            return configuration;
        }

        /// <summary>
        /// Produces one option entry per encoding present, in the order H264, JPEG, MPEG4. Null
        /// options produce an empty list, so callers can enumerate the result without checking.
        /// </summary>
        private IList<VideoEncoderConfigurationOptions> CreateVideoEncoderConfigurationOptions(OnvifVideoEncoderConfigurationOptions sources)
        {
            List<VideoEncoderConfigurationOptions> configurations = new List<VideoEncoderConfigurationOptions>();
            if (sources == null)
                return configurations;

            if (sources?.H264 != null)
            {
                H264Options options = sources.H264;
                // Frame rate limits list every integer from the range minimum to the maximum,
                // highest first. For example, 1 to 30 gives 30, 29, and so on down to 1. Profiles
                // the mapping helper cannot translate are dropped, and only Cbr is offered as a
                // bitrate mode.
                VideoEncoderConfigurationOptions configuration = new VideoEncoderConfigurationOptions
                {
                    Encoding = VideoEncoding.H264,
                    Resolutions =
                        options?.ResolutionsAvailable?.Select(x => new Resolution(x.Width, x.Height)).ToList(),
                    Profiles =
                        options?.H264ProfilesSupported?.Select(Helpers.VideoProfileFromH264Profile)
                            .Where(x => x.HasValue)
                            .Select(x => x.Value)
                            .ToList(),
                    BitrateLimitRange = sources?.Extension?.H264?.BitrateRange?.ToRange(),
                    BitrateModes = new List<BitrateMode> { BitrateMode.Cbr },
                    FrameRateLimits =
                        options?.FrameRateRange?.Get((Range) =>
                                                     Enumerable.Range(Range.Min, Range.Max - Range.Min + 1)
                                                               .Select(x => (float)x)
                                                               .OrderByDescending(x => x)
                                                               .ToList()),
                    GovLengths = options?.GovLengthRange?.ToRange(),
                    QualityRange = sources?.QualityRange?.ToRangeF(),
                };
                configurations.Add(configuration);
            }

            // JPEG entries carry no profiles and no GOP lengths; otherwise they are built the same
            // way as the H264 entry.
            if (sources?.JPEG != null)
            {
                JpegOptions options = sources.JPEG;
                VideoEncoderConfigurationOptions configuration = new VideoEncoderConfigurationOptions
                {
                    Encoding = VideoEncoding.JPEG,
                    Resolutions =
                        options?.ResolutionsAvailable?.Select(x => new Resolution(x.Width, x.Height)).ToList(),
                    BitrateLimitRange = sources?.Extension?.JPEG?.BitrateRange?.ToRange(),
                    BitrateModes = new List<BitrateMode> { BitrateMode.Cbr },
                    FrameRateLimits =
                        options?.FrameRateRange?.Get((Range) =>
                                                     Enumerable.Range(Range.Min, Range.Max - Range.Min + 1)
                                                               .Select(x => (float)x)
                                                               .OrderByDescending(x => x)
                                                               .ToList()),
                    QualityRange = sources?.QualityRange?.ToRangeF(),
                };
                configurations.Add(configuration);
            }

            if (sources?.MPEG4 != null)
            {
                Mpeg4Options options = sources.MPEG4;
                VideoEncoderConfigurationOptions configuration = new VideoEncoderConfigurationOptions
                {
                    Encoding = VideoEncoding.MPEG4,
                    Resolutions =
                        options?.ResolutionsAvailable?.Select(x => new Resolution(x.Width, x.Height)).ToList(),
                    Profiles =
                        options?.Mpeg4ProfilesSupported?.Select(x => Helpers.VideoProfileFromMpeg4Profile(x))
                                .Where(x => x.HasValue)
                                .Select(x => x.Value)
                                .ToList(),
                    BitrateLimitRange = sources?.Extension?.MPEG4?.BitrateRange?.ToRange(),
                    BitrateModes = new List<BitrateMode> { BitrateMode.Cbr },
                    FrameRateLimits =
                        options?.FrameRateRange?.Get((Range) =>
                                                     Enumerable.Range(Range.Min, Range.Max - Range.Min + 1)
                                                               .Select(x => (float)x)
                                                               .OrderByDescending(x => x)
                                                               .ToList()),
                    GovLengths = options?.GovLengthRange?.ToRange(),
                    QualityRange = sources?.QualityRange?.ToRangeF(),
                };
                configurations.Add(configuration);
            }

            return configurations;
        }

        /// <summary>
        /// Returns true only when the profile already has a decoder and that decoder is acceptable,
        /// meaning the device reports no options for it or reports G711 decoding options. A missing
        /// decoder, or options without G711, gives false.
        /// </summary>
        private bool ForceCurrentAudioDecoder(string profileToken, Context context)
        {
            AudioDecoderConfiguration audioDecoderConfiguration = GetProfile(profileToken, context)?.Extension?.AudioDecoderConfiguration;
            if (audioDecoderConfiguration == null)
                return false;

            AudioDecoderConfigurationOptions decoderConfigurationOptions = GetAudioDecoderConfigurationOptions(audioDecoderConfiguration.token, profileToken, context);
            if (decoderConfigurationOptions == null)
            {
                Logger.Default.LogInformation("No audio decoder options found; success");
                return true;
            }

            if (decoderConfigurationOptions.G711DecOptions != null)
            {
                Logger.Default.LogInformation("G711 audio decoder option found; success");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ensures the profile's audio output does not hold the half-duplex Server send primacy. An
        /// empty value or any other value is accepted as it is. Otherwise the value is switched to
        /// Client or Auto and written back. Only a missing output configuration gives false.
        /// </summary>
        private bool ForceCurrentAudioOutput(string profileToken, bool auto, Context context)
        {
            Profile profile = GetProfile(profileToken, context);
            AudioOutputConfiguration audioOutputConfiguration = profile?.Extension?.AudioOutputConfiguration;
            if (audioOutputConfiguration == null)
                return false;

            if (string.IsNullOrEmpty(audioOutputConfiguration.SendPrimacy))
            {
                Logger.Default.LogInformation("No \"send-primacy\" found; success");
                return true;
            }

            if (!string.Equals(audioOutputConfiguration.SendPrimacy, "www.onvif.org/ver20/HalfDuplex/Server", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Default.LogInformation("Valid \"send-primacy\" found \"" + audioOutputConfiguration.SendPrimacy + "\"; success");
                return true;
            }

            // The supported values are consulted first, preferring Client over Auto. The auto
            // argument only chooses the value used when the device lists neither or returns no
            // list.
            string[] supported = Execute(c => c.GetAudioOutputConfigurationOptions(new GetAudioOutputConfigurationOptionsRequest(audioOutputConfiguration.token, profileToken), context.CancellationToken), false).Value?.Options?.SendPrimacyOptions;
            string forced = auto ? "www.onvif.org/ver20/HalfDuplex/Auto" : "www.onvif.org/ver20/HalfDuplex/Client";
            if (supported != null)
            {
                string found = supported.FirstOrDefault(x => string.Equals(x, "www.onvif.org/ver20/HalfDuplex/Client", StringComparison.OrdinalIgnoreCase))
                               ?? supported.FirstOrDefault(x => string.Equals(x, "www.onvif.org/ver20/HalfDuplex/Auto", StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    forced = found;
            }
            
            // The new value is set on the configuration taken from the profile, and that same
            // object is then sent back to the device.
            audioOutputConfiguration.SendPrimacy = forced;

            context.CancellationToken.ThrowIfCancellationRequested();
            var result = Execute(c => c.SetAudioOutputConfiguration(new SetAudioOutputConfigurationRequest(audioOutputConfiguration, true), context.CancellationToken), false);

            // A refused write is still reported as success. Profiles are reset only when the write
            // returns a result.
            if (result == null)
            {
                Logger.Default.LogInformation("No valid \"send-primacy\" found, but this is ignored; success");
                return true;
            }

            DeviceOnvif.CacheId.ResetProfiles(context);
            Logger.Default.LogInformation("Valid \"send-primacy\" of audio output has been forced to \"{0}\"; success", forced);
            return true;
        }

        /// <summary>
        /// These three lookups go straight to the device on every call; nothing is cached, unlike
        /// the public reads.
        /// </summary>
        private AudioDecoderConfigurationOptions GetAudioDecoderConfigurationOptions(string configurationToken, string profileToken, Context context)
        {
            return Execute(c => c.GetAudioDecoderConfigurationOptions(new GetAudioDecoderConfigurationOptionsRequest(configurationToken, profileToken), context.CancellationToken).Options, false);
        }

        private AudioDecoderConfiguration[] GetCompatibleAudioDecoderConfigurations(string profileToken, Context context)
        {
            return Execute(c => c.GetCompatibleAudioDecoderConfigurations(new GetCompatibleAudioDecoderConfigurationsRequest(profileToken), context.CancellationToken).Configurations, false);
        }

        private AudioOutputConfiguration[] GetCompatibleAudioOutputConfigurations(string profileToken, Context context)
        {
            return Execute(c => c.GetCompatibleAudioOutputConfigurations(new GetCompatibleAudioOutputConfigurationsRequest(profileToken), context.CancellationToken).Configurations, false);
        }

        /// <summary>
        /// Builds the device model in two passes. First it lists the video source configurations,
        /// once per token. Then it hangs each profile that has a video source under the entry with
        /// the matching token, together with its encoder, options, PTZ and source data.
        /// </summary>
        private DeviceConfigurationInternal GetConfigurationInternal(Context context)
        {
            IList<VideoSourceConfiguration> videoSource = GetVideoSourceConfigurations(context);
            Profile[] profiles = GetProfiles(context);

            var configuration = new DeviceConfigurationInternal
            {
                MediaVersion = Version,
            };

            foreach (VideoSourceConfiguration videoSourceConfigurtion in videoSource ?? new VideoSourceConfiguration[0])
            {
                // Devices may report the same configuration token more than once; only the first
                // entry is kept.
                if (configuration.VideoSourceConfigurations.Any(x => x.Token == videoSourceConfigurtion.token))
                    continue;

                VideoSourceConfigurationInternal configurationInternal = new VideoSourceConfigurationInternal
                {
                    Name = videoSourceConfigurtion.Name,
                    Token = videoSourceConfigurtion.token,

                    SourceToken = videoSourceConfigurtion.SourceToken,
                };
                configuration.VideoSourceConfigurations.Add(configurationInternal);
            }

            foreach (Profile profile in profiles ?? new Profile[0])
            {
                // Profiles without a video source are skipped, because they cannot be placed under
                // any source entry.
                if (profile.VideoSourceConfiguration == null)
                    continue;

                ProfileConfigurationInternal profileConfiguration = new ProfileConfigurationInternal
                {
                    Token = profile.token,
                    Name = profile.Name,
                    VideoEncoderConfiguration = profile?.VideoEncoderConfiguration?.Get(CreateVideoEncoderConfiguration),
                };

                // Encoder options are fetched per profile, through the cache keyed by the profile
                // token.
                OnvifVideoEncoderConfigurationOptions videoEncoderConfigurationoptions = GetVideoEncoderConfigurationOptions(profile.token, context);
                foreach (VideoEncoderConfigurationOptions item in CreateVideoEncoderConfigurationOptions(videoEncoderConfigurationoptions))
                    profileConfiguration.VideoEncoderConfigurationOptions.Add(item);

                string videoSourceConfigurationToken = profile.VideoSourceConfiguration?.token;

                // A profile whose source token matches no listed configuration is dropped from the
                // result.
                VideoSourceConfigurationInternal internalConfiguration = configuration.VideoSourceConfigurations.FirstOrDefault(x => x.Token == videoSourceConfigurationToken);
                if (internalConfiguration != null)
                {
                    profileConfiguration.PtzConfiguration = profile.PTZConfiguration;
                    profileConfiguration.VideoSourceConfiguration = profile.VideoSourceConfiguration;
                    profileConfiguration.SourceObject = profile;

                    profileConfiguration.Normalize();

                    internalConfiguration.ProfileConfigurations.Add(profileConfiguration);
                }
            }

            return configuration;
        }

        /// <summary>
        /// Returns null when the profile list is unavailable or the token matches no profile;
        /// SetVideoEncoderConfiguration then dereferences the result.
        /// </summary>
        private Profile GetProfile(string profileToken, Context context)
        {
            Profile[] profiles = GetProfiles(context);
            if (profiles == null)
                return null;

            // The token comparison is exact and case-sensitive, and the first match wins when
            // tokens repeat.
            return profiles.FirstOrDefault(x => x.token == profileToken);
        }

        /// <summary>
        /// The profile list that every profile-based method in this class starts from. It is cached
        /// under the profiles scope, so each ResetProfiles after a write makes the next call fetch
        /// it again.
        /// </summary>
        private Profile[] GetProfiles(Context context)
        {
            return context.GetOrCreate(
                CacheId.GetProfiles(),
                () => Execute(c => c.GetProfiles(new GetProfilesRequest(), context.CancellationToken).Profiles, true),
                DeviceOnvif.CacheId.Profiles());
        }

        /// <summary>
        /// Returns the requested resolution when the device lists it, otherwise the closest listed
        /// one as chosen by Helpers.SelectClosestResolution. It throws when the encoding has no
        /// resolution list or when no closest resolution is returned.
        /// </summary>
        private Resolution GetResolution(Resolution resolution, VideoResolution[] resolutionsAvailable)
        {
            if (resolutionsAvailable == null)
                throw new InvalidOperationException();

            List<Resolution> available = resolutionsAvailable.Select(x => Helpers.ToResolution(x)).ToList();
            if (available.Contains(resolution))
                return resolution;

            Resolution? closest = Helpers.SelectClosestResolution(resolution, available);
            if (closest.HasValue)
                return closest.Value;

            throw new InvalidOperationException();
        }

        /// <summary>
        /// The configuration token is passed as null, so the options are requested by profile token
        /// alone. Results are cached per profile under the profiles scope.
        /// </summary>
        private OnvifVideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string profileToken, Context context)
        {
            return context.GetOrCreate(
                CacheId.GetVideoEncoderConfigurationOptions(profileToken),
                () => Execute(c => c.GetVideoEncoderConfigurationOptions(new GetVideoEncoderConfigurationOptionsRequest(null, profileToken), context.CancellationToken).Options, false),
                DeviceOnvif.CacheId.Profiles());
        }

        /// <summary>
        /// A null Execute result means the device refused the setting, which lets
        /// SetCompatibleAudioEncoderConfiguration move on to its next candidate. Profiles are reset
        /// only after an accepted write.
        /// </summary>
        private bool SetAudioEncoderConfiguration(AudioEncoderConfiguration config, Context context)
        {
            context.CancellationToken.ThrowIfCancellationRequested();
            var result = Execute(c => c.SetAudioEncoderConfiguration(new SetAudioEncoderConfigurationRequest(config, false), context.CancellationToken), false);

            if (result == null)
                return false;

            DeviceOnvif.CacheId.ResetProfiles(context);
            return true;
        }
    }
}
