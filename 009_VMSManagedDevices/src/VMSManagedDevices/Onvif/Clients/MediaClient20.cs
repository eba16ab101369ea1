/*
 * Drives a device's ONVIF Media 2 service: it reads profiles, video source, analytics, audio and
 * metadata configurations and stream URIs, and it changes a profile's audio decoder, audio output,
 * audio encoder and video encoder settings. Reads go through Context.GetOrCreate under string keys
 * built by the nested CacheId class, mostly with the profiles dependency key. Every successful
 * write calls DeviceOnvif.CacheId.ResetProfiles. GetProfile and GetProfiles are the shared
 * starting point for most methods. Video encoder requests are converted between the internal
 * VideoEncoderConfiguration model and the Media 2 wire type, and requested values are fitted into
 * the options the device advertises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Wcf.MessageContracts.Onvif;
using Wcf.MessageContracts.Onvif.Ver20.Media;
using VMSManagedDevices.Serialization.Data;

namespace VMSManagedDevices.Onvif.Clients
{
  using VideoEncoderConfiguration = Serialization.Data.VideoEncoderConfiguration;
  using VideoEncoderConfigurationOptions = Serialization.Data.VideoEncoderConfigurationOptions;

  /// <summary>
  /// Every device request is a lambda passed to the inherited Execute. Where the code checks the
  /// outcome, a null result counts as a failed request.
  /// </summary>
  internal class MediaClient20 : Client<MediaServiceClient20>, IMediaClient
  {
    #region Fields

    /// <summary>
    /// Shared by all instances. It is reported through Version and copied into
    /// DeviceConfigurationInternal.MediaVersion by GetConfigurationInternal.
    /// </summary>
    private static readonly Version Version20 = new Version(2, 0);

    #endregion Fields

    #region Properties

    public Version Version => Version20;

    #endregion Properties

    #region Methods

    /// <summary>
    /// Makes sure the profile ends with an audio decoder, in up to three stages. First it keeps the
    /// current decoder if ForceCurrentAudioDecoder accepts it. Otherwise it removes that decoder
    /// and adds the first configuration the device lists for this profile. Failing that, it adds
    /// the first of all decoder configurations that the device accepts. It returns false when the
    /// removal fails or when no add succeeds.
    /// </summary>
    public bool SetupAudioDecoder(string profileToken, Context context)
    {
      /* [ONVIF Media 2 Service Specification +ver_19.12 2019-11-04] 4.4.2
       * The device SHALL support forcing a specific codec configuration by listing only this configuration under the AudioDecoderConfigurations element in the profile referenced when calling GetAudioDecoderConfigurationOptions.
       */
      if (ForceCurrentAudioDecoder(profileToken, context)) return true;

      {
        /* If there's no audio decoder currently selected and not so much as suggested, there's nothing to do here than to attempt to select one for listed ones and return the outcome of this operation.
         *
         * Specification doesn't say a thing about this regard.
         */
        var selectedAudioDecoder = GetProfile(profileToken, context)?.Configurations?.AudioDecoder;
        // Only a decoder that is present but was rejected above reaches this point. Passing a null
        // configuration token sends only the type "AudioDecoder" in the reference.
        if (selectedAudioDecoder != null)
        {
          // Stops before the device is modified if the operation was cancelled.
          context.CancellationToken.ThrowIfCancellationRequested();
          if (!RemoveAudioDecoderConfiguration(profileToken: profileToken, configurationToken: null, context: context))
          {
            Logger.Default.LogInformation($"Unable to remove the current audio decoder configuration from profile \"{profileToken}\"; failed");
            return false;
          }

          DeviceOnvif.CacheId.ResetProfiles(context);
        }
      }

      {
        // Asks the device for decoder configurations filtered by this profile token. A null answer
        // ends the method with success, and the all-configurations fallback below is then not
        // tried.
        var compatibleAudioDecoderConfigurations = GetCompatibleAudioDecoderConfigurations(profileToken, context);
        if (compatibleAudioDecoderConfigurations is null)
        {
          Logger.Default.LogInformation("No compatible audio decoders found; success");
          return true;
        }

        // The first configuration whose AddConfiguration call does not return null wins, and later
        // ones are not tried. The added decoder's codec is not checked against
        // IsAudioEncoderSupported.
        foreach (var x in compatibleAudioDecoderConfigurations)
          if (AddAudioDecoderConfiguration(profileToken, x.token, context))
            return true;
      }

      {
        Logger.Default.LogInformation("No compatible audio decoders found");
        // Fallback when every filtered entry failed to add or the filtered list was empty. It
        // tries each configuration from the cached, unfiltered GetAudioDecoderConfigurations.
        var configurations = GetAudioDecoderConfigurations(context);
        if (configurations is null)
        {
          Logger.Default.LogInformation("No audio decoders found; success");
          return true;
        }

        foreach (var x in configurations)
          if (AddAudioDecoderConfiguration(profileToken, x.token, context))
            return true;
      }

      Logger.Default.LogInformation("No audio decoders found; failed");
      return false;
    }

    /// <summary>
    /// Same staged approach as SetupAudioDecoder, applied to the audio output. Each added output
    /// must also pass ForceCurrentAudioOutput before it counts. That check returns false only when
    /// the profile has no audio output, so once an add succeeds and the profile shows an output,
    /// the check passes. Unlike the decoder path, a null list here falls through to the next stage
    /// instead of returning success.
    /// </summary>
    public bool SetupAudioOutput(string profileToken, Context context)
    {
      /* [ONVIF Media2 Service Specification +ver_19.12 2019-11-04] 4.4.2
       * The device SHALL support forcing a specific send-primacy value.
       * If the `GetAudioOutputConfigurationOptionsResponse.Options.SendPrimacy` element is present, the device shall send the media on all audio outputs, independent of the value of the `AudioOutputConfiguration.SendPrimacy` element.
       * The device SHALL support forcing a specific codec configuration by listing only this configuration under the AudioOutputConfiguration element in the profile referenced when calling GetAudioOutputConfigurationOptions.
       */
      if (ForceCurrentAudioOutput(profileToken: profileToken, auto: false, context: context)) return true;
      if (ForceCurrentAudioOutput(profileToken: profileToken, auto: true, context: context)) return true;

      {
        /* If there's no audio output currently selected and not so much as suggested, there's nothing to do here than to attempt to select one for listed ones and return the outcome of this operation.
         *
         * Specification doesn't say a thing about this regard.
         */
        var selectedAudioOutput = GetProfile(profileToken, context)?.Configurations?.AudioOutput;
        if (selectedAudioOutput != null)
        {
          context.CancellationToken.ThrowIfCancellationRequested();
          if (!RemoveAudioOutputConfiguration(profileToken: profileToken, configurationToken: null, context: context))
          {
            Logger.Default.LogInformation($"Unable to remove the current audio output configuration from profile \"{profileToken}\"; failed");
            return false;
          }

          DeviceOnvif.CacheId.ResetProfiles(context);
        }
      }

      {
        // The filtered list is tried first, then the full list. After each successful add,
        // send-primacy is checked again, first with Client and then with Auto as the default
        // suggestion.
        var compatibleAudioOutputConfigurations = GetCompatibleAudioOutputConfigurations(profileToken, context);
        if (compatibleAudioOutputConfigurations != null)
          foreach (var x in compatibleAudioOutputConfigurations)
            if (AddAudioOutputConfiguration(profileToken, x.token, context) &&
                (
                  ForceCurrentAudioOutput(profileToken: profileToken, auto: false, context: context) ||
                  ForceCurrentAudioOutput(profileToken: profileToken, auto: true, context: context)
                  ))
              return true;
      }

      {
        Logger.Default.LogInformation("No compatible audio outputs found");
        var configurations = GetAudioOutputConfigurations(context);
        if (configurations != null)
          foreach (var x in configurations)
            if (AddAudioOutputConfiguration(profileToken, x.token, context) &&
                (
                  ForceCurrentAudioOutput(profileToken: profileToken, auto: false, context: context) ||
                  ForceCurrentAudioOutput(profileToken: profileToken, auto: true, context: context)
                  ))
              return true;
      }

      Logger.Default.LogInformation("No audio outputs found; failed");
      return false;
    }

    /// <summary>
    /// Reads the profile's current audio encoder encoding, trimmed, and tests it with
    /// IsAudioEncoderSupported. An unknown profile, or a profile without an audio encoder, yields a
    /// null encoding and therefore false.
    /// </summary>
    public bool GetIsAudioEncoderConfigurationCompatible(string profileToken, Context context)
    {
      if (profileToken == null)
        throw new ArgumentNullException(nameof(profileToken));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      var encoding = (GetProfile(profileToken, context)?.Configurations?.AudioEncoder?.Encoding)?.Trim();
      return IsAudioEncoderSupported(encoding);
    }

    /// <summary>
    /// Makes the profile's existing audio encoder use PCMU or a G711 encoding. A missing encoder
    /// returns false without trying anything. Otherwise the method first tries PCMU with fixed
    /// sample rate and bitrate values. It then walks the device's options for this configuration
    /// and tries bitrate and sample-rate pairs until the device accepts one.
    /// </summary>
    public bool SetCompatibleAudioEncoderConfiguration(string profileToken, Context context)
    {
      if (profileToken == null)
        throw new ArgumentNullException(nameof(profileToken));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      var currentAudioEncoderConfiguration = GetProfile(profileToken, context)?.Configurations?.AudioEncoder;
      if (currentAudioEncoderConfiguration == null)
        return false;

      /* If it's already compatible, return it. */
      var encoding = currentAudioEncoderConfiguration.Encoding?.Trim();
      if (IsAudioEncoderSupported(encoding)) return true;

      {
        // config comes from CloneBySerialization of the current encoder and is edited in place for
        // every attempt below. Any is nulled so that no Any content from the read configuration
        // goes into the requests.
        var config = currentAudioEncoderConfiguration.CloneBySerialization();
        config.Any = null;

        /* That's the default for most of downstream audio streams on the Internet */
        config.Encoding = "PCMU";
        config.SampleRate = 8;
        config.Bitrate = 64;
        if (SetAudioEncoderConfiguration(config, context)) return true;

        // Options are requested for this configuration token within the profile, and a null or
        // empty array ends the method with false. Only entries whose Encoding passes
        // IsAudioEncoderSupported are used.
        var options = Execute(c => c.GetAudioEncoderConfigurationOptions(new GetAudioEncoderConfigurationOptionsRequest(config.token, profileToken), context.CancellationToken).Options, false).Value;
        if (options == null) return false;
        if (options.Length == 0) return false;

        foreach (var item in options.Where(x => IsAudioEncoderSupported(x.Encoding)))
        {
          // An entry needs non-empty bitrate and sample-rate lists. With BitrateList [32, 64] and
          // SampleRateList [8, 16], the attempts run (32, 8), (32, 16), (64, 8), (64, 16). Each is
          // a separate write, and the loop stops at the first one accepted.
          if (item.BitrateList is { Length: > 0 })
            if (item.SampleRateList is { Length: > 0 })
            {
              /* Try each candidate. ONVIF doesn't prioritizes them. */
              foreach (var bitrate in item.BitrateList)
                foreach (var sampleRate in item.SampleRateList)
                {
                  config.Bitrate = bitrate;
                  config.SampleRate = sampleRate;
                  if (SetAudioEncoderConfiguration(config, context)) return true;
                }
            }
        }
      }

      return false;
    }

    /// <summary>
    /// The explicit interface members expose the typed MediaProfile results as object.
    /// </summary>
    object IMediaClient.GetProfile(string profileToken, Context context) => GetProfile(profileToken, context);

    /// <summary>
    /// Fetched once per context with no filter tokens. Unlike most reads here, the dependency
    /// passed is DeviceOnvif.CacheId.Device() rather than Profiles().
    /// </summary>
    public IList<VideoSourceConfiguration> GetVideoSourceConfigurations(Context context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      return context.GetOrCreate(
        CacheId.GetVideoSourceConfigurations(),
        () => Execute(channel => channel.GetVideoSourceConfigurations(new GetVideoSourceConfigurationsRequest(null, null), context.CancellationToken).Configurations, false),
        new[] { DeviceOnvif.CacheId.Device() });
    }

    /// <summary>
    /// Same caching pattern as GetVideoSourceConfigurations, applied to the analytics
    /// configurations.
    /// </summary>
    public VideoAnalyticsConfiguration[] GetVideoAnalyticsConfigurations(Context context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      return context.GetOrCreate(
        CacheId.GetVideoAnalyticsConfigurations(),
        () => Execute(channel => channel.GetAnalyticsConfigurations(new GetAnalyticsConfigurationsRequest(null, null), context.CancellationToken).Configurations, false),
        new[] { DeviceOnvif.CacheId.Device() });
    }

    /// <summary>
    /// The whole device configuration is cached under one key with no dependency list. Building it
    /// pulls profiles, video sources and per-profile encoder options through their own cached
    /// reads.
    /// </summary>
    public DeviceConfigurationInternal GetConfiguration(Context context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      return context.GetOrCreate(CacheId.GetConfiguration(), GetConfigurationInternal);
    }

    /// <summary>
    /// Compares a requested encoder configuration with the profile's current one without writing
    /// anything. The request is first passed through ApplyConfigurationOptions with the options the
    /// device reports for this profile. It is then compared against the current encoder converted
    /// back to the internal model.
    /// </summary>
    public bool MatchVideoEncoderConfiguration(string profileToken, VideoEncoderConfiguration configuration, Context context)
    {
      if (profileToken == null)
        throw new ArgumentNullException(nameof(profileToken));

      if (configuration == null)
        throw new ArgumentNullException(nameof(configuration));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      var profile = GetProfile(profileToken, context);
      // An unknown profile token or a profile without a video encoder compares against null.
      var existingEncoder = profile?.Configurations?.VideoEncoder;
      var configurationOptions = GetVideoEncoderConfigurationOptions(profileToken, context);
      var options = CreateVideoEncoderConfigurationOptions(configurationOptions);
      configuration.ApplyConfigurationOptions(options);
      return configuration.IsVideoEncoderConfigurationMatched(existingEncoder?.Get(CreateVideoEncoderConfiguration));
    }

    /// <summary>
    /// Writes the video encoder only when the request, after ApplyConfigurationOptions, does not
    /// match what the profile already has, so a repeated call with the same settings sends nothing.
    /// The new encoder is built by CreateVideoEncoderConfiguration from the request, the current
    /// encoder and the raw options.
    /// </summary>
    public void SetVideoEncoderConfiguration(string profileToken, VideoEncoderConfiguration configuration, Context context)
    {
      if (profileToken == null)
        throw new ArgumentNullException(nameof(profileToken));

      if (configuration == null)
        throw new ArgumentNullException(nameof(configuration));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      var profile = GetProfile(profileToken, context);
      var existingEncoder = profile.Configurations.VideoEncoder;
      var configurationOptions = GetVideoEncoderConfigurationOptions(profileToken, context);
      var options = CreateVideoEncoderConfigurationOptions(configurationOptions);
      configuration.ApplyConfigurationOptions(options);
      if (configuration.IsVideoEncoderConfigurationMatched(existingEncoder.Get(CreateVideoEncoderConfiguration)))
        return;

      var encoder = CreateVideoEncoderConfiguration(configuration, existingEncoder, configurationOptions);
      // This is the last point where cancellation stops the method before the device is changed.
      context.CancellationToken.ThrowIfCancellationRequested();
      Execute(c => c.SetVideoEncoderConfiguration(new SetVideoEncoderConfigurationRequest(encoder), context.CancellationToken), false);
      DeviceOnvif.CacheId.ResetProfiles(context);
    }

    object IMediaClient.GetProfiles(Context context) => GetProfiles(context);

    /// <summary>
    /// Builds the view of one profile: its identity, the current video encoder in the internal
    /// model, the converted encoder options, and the PTZ and video source configurations, then
    /// calls Normalize. Returns null for an unknown token.
    /// </summary>
    public ProfileConfigurationInternal GetProfileConfiguration(string profileToken, Context context)
    {
      if (profileToken == null)
        throw new ArgumentNullException(nameof(profileToken));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      var profile = GetProfile(profileToken, context);
      if (profile == null)
        return null;
      var result = new ProfileConfigurationInternal
      {
        Token = profile.token,
        Name = profile.Name,
        VideoEncoderConfiguration = profile.Configurations?.VideoEncoder?.Get(CreateVideoEncoderConfiguration)
      };

      // Options come from the cached per-profile read. Entries whose encoding the converter does
      // not recognise are dropped.
      var configurationOptions = GetVideoEncoderConfigurationOptions(profileToken, context);
      foreach (var x in CreateVideoEncoderConfigurationOptions(configurationOptions))
        result.VideoEncoderConfigurationOptions.Add(x);

      result.PtzConfiguration = profile.Configurations?.PTZ;

      result.VideoSourceConfiguration = profile.Configurations?.VideoSource;

      result.Normalize();
      return result;
    }

    /// <summary>
    /// Cached per profile token and stream type. The value is built by GetRtspUrlInternal and tied
    /// to the profiles dependency.
    /// </summary>
    public string GetRtspUrl(string profileToken, RtspStreamType rtspStreamType, Context context)
    {
      if (profileToken == null)
        throw new ArgumentNullException(nameof(profileToken));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      return context.GetOrCreate(CacheId.GetRtspUrl(profileToken, rtspStreamType), () => GetRtspUrlInternal(profileToken, rtspStreamType, context),
        new[] { DeviceOnvif.CacheId.Profiles() });
    }

    /// <summary>
    /// This list and the two that follow share one pattern: an unfiltered request, one cached
    /// result per context, and the profiles dependency.
    /// </summary>
    public AudioOutputConfiguration[] GetAudioOutputConfigurations(Context context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      return context.GetOrCreate(
        CacheId.GetAudioOutputConfigurations(),
        () => Execute(c => c.GetAudioOutputConfigurations(new GetAudioOutputConfigurationsRequest(), context.CancellationToken).Configurations, false),
        new[] { DeviceOnvif.CacheId.Profiles() });
    }

    public AudioDecoderConfiguration[] GetAudioDecoderConfigurations(Context context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      return context.GetOrCreate(
        CacheId.GetAudioDecoderConfigurations(),
        () => Execute(c => c.GetAudioDecoderConfigurations(new GetAudioDecoderConfigurationsRequest(), context.CancellationToken).Configurations, false),
        new[] { DeviceOnvif.CacheId.Profiles() });
    }

    public MetadataConfiguration[] GetMetadataConfigurations(Context context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      return context.GetOrCreate(
        CacheId.GetMetadataConfigurations(),
        () => Execute(c => c.GetMetadataConfigurations(new GetMetadataConfigurationsRequest(), context.CancellationToken).Configurations, false),
        new[] { DeviceOnvif.CacheId.Profiles() });
    }

    /// <summary>
    /// Thin wrappers that fix the Media 2 configuration type string passed to AddConfiguration.
    /// </summary>
    private bool AddAudioDecoderConfiguration(string profileToken, string configurationToken, Context context) => AddConfiguration(profileToken, configurationToken, "AudioDecoder", context);

    private bool AddAudioOutputConfiguration(string profileToken, string configurationToken, Context context) => AddConfiguration(profileToken, configurationToken, "AudioOutput", context);

    /// <summary> <see cref="AddAudioDecoderConfiguration"/> OR <see cref="AddAudioOutputConfiguration"/>. </summary>
    private bool AddConfiguration(string profileToken, string configurationToken, string configurationType, Context context)
    {
      // Cancellation is checked before the add request, and the optional name argument is left
      // null. A null Execute result means the add failed, and the cache is then left untouched.
      context.CancellationToken.ThrowIfCancellationRequested();
      if (Execute(c => c.AddConfiguration(
          new AddConfigurationRequest(
            profileToken,
            null,
            new[] { new ConfigurationRef { Token = configurationToken, Type = configurationType } }),
          context.CancellationToken), false) == null)
        return false;
      DeviceOnvif.CacheId.ResetProfiles(context);
      return true;
    }

    /// <summary>
    /// Builds the Media 2 encoder to send. Token and name come from the current encoder, and each
    /// other setting takes the requested value when the device options allow it. The flag changed
    /// is true when the encoding differs from the current one. It decides whether an out-of-range
    /// value falls back to a device default or keeps the current setting.
    /// </summary>
    private VideoEncoder2Configuration CreateVideoEncoderConfiguration(
      VideoEncoderConfiguration configuration, VideoEncoder2Configuration existingEncoder,
      IList<VideoEncoder2ConfigurationOptions> videoEncoder2ConfigurationOptions)
    {
      var encoder = new VideoEncoder2Configuration
      {
        token = existingEncoder.token,
        Name = existingEncoder.Name,
        Encoding = configuration.Encoding != null ? configuration.Encoding.Value.VideoEncodingToMedia2String() : existingEncoder.Encoding
      };

      bool changed;
      // A null here means that neither the request nor the current encoder names an encoding.
      if (encoder.Encoding == null) throw new InvalidOperationException();
      changed = encoder.Encoding != existingEncoder.Encoding;

      // First throws InvalidOperationException when the device lists no options for the chosen
      // encoding, so no write happens with unknown limits.
      var optionsForEncoding = videoEncoder2ConfigurationOptions.First(x => x.Encoding == encoder.Encoding);

      /* Configure resolution. */
      {
        // Without a requested resolution, the current one is used. If that resolution is not
        // offered, SelectClosestResolution picks a replacement. When it finds none, for example
        // with an empty offered list, the method throws.
        var configurationResolution = configuration.Resolution ?? existingEncoder.Resolution.ToResolution();
        var availableResolutions = optionsForEncoding.ResolutionsAvailable?.Select(x => x.ToResolution()).ToList() ?? new List<Resolution>();

        if (!availableResolutions.Contains(configurationResolution))
        {
          var closestResolution = configurationResolution.SelectClosestResolution(availableResolutions);
          if (closestResolution.HasValue)
            encoder.Resolution = closestResolution.Value.ToVideoResolution2();
          else throw new InvalidOperationException();
        }
        else
          encoder.Resolution = configurationResolution.ToVideoResolution2();
      }

      /* Configure profile. */
      {
        // An unsupported profile falls back to the first supported one when the encoding changed,
        // or to null if none are listed. With an unchanged encoding, the current profile is kept
        // as is.
        string configurationProfile = configuration.Profile != null ? configuration.Profile.Value.VideoProfileToMedia2String() : existingEncoder.Profile;

        if (optionsForEncoding.ProfilesSupported?.Contains(configurationProfile) == true)
          encoder.Profile = configurationProfile;
        else
          encoder.Profile = changed ? optionsForEncoding.ProfilesSupported?.FirstOrDefault() : existingEncoder.Profile;
      }

      {
        // Quality example with a range of 0 to 10 and a request of 12: the value is outside the
        // range, so a changed encoding gets the midpoint 5 while an unchanged one keeps the
        // current quality. Without a range, the current quality is kept.
        float configurationQuality = configuration.Quality ?? existingEncoder.Quality;
        var qualityRange = optionsForEncoding.QualityRange.ToRangeF();

        var newQuality = existingEncoder.Quality;
        if (qualityRange != null)
        {
          if (qualityRange.Contains(configurationQuality))
            newQuality = configurationQuality;
          else if (changed)
            newQuality = (qualityRange.Min + qualityRange.Max) / 2;
        }

        encoder.Quality = newQuality;
      }

      /* Configure GOV length. */
      {
        // The range array is read either as one fixed value, so [25] gives 25 to 25, or as min and
        // max, as in [10, 60]. Any other length gives no range.
        var govLengthRange = optionsForEncoding.GovLengthRange?.Get(a =>
        {
          switch (a.Length)
          {
            case 1:
              return Range<int>.FromValues(a[0], a[0]);

            case 2:
              return Range<int>.FromValues(a[0], a[1]);

            default:
              return null;
          }
        });

        // A requested GOV length is used only when it lies inside the range. Otherwise an
        // unchanged encoding keeps the current value and its specified flag, while a changed one
        // leaves GovLength unset.
        if ((configuration.GovLength != null) &&
            (govLengthRange != null) &&
            (govLengthRange.Contains(configuration.GovLength.Value)))
        {
          encoder.GovLength = configuration.GovLength.Value;
          encoder.GovLengthSpecified = true;
        }
        else
        {
          if (!changed)
          {
            encoder.GovLength = existingEncoder.GovLength;
            encoder.GovLengthSpecified = existingEncoder.GovLengthSpecified;
          }
        }
      }

      /* Configure rate control. */
      if ((configuration.BitrateLimit != null) || (configuration.FrameRateLimit != null) || (configuration.BitrateMode != null))
      {
        // Rate control is rebuilt only when at least one of bitrate limit, frame rate limit or
        // bitrate mode is requested; otherwise RateControl stays unset. A missing bitrate falls
        // back to the current limit, then to the range maximum. An out-of-range bitrate becomes
        // the maximum for a changed encoding, or the current limit otherwise.
        var bitrateLimit = configuration.BitrateLimit ?? existingEncoder?.RateControl?.BitrateLimit;
        var bitrateRange = optionsForEncoding.BitrateRange?.ToRange();
        if (bitrateLimit == null)
          bitrateLimit = bitrateRange?.Max;
        else if ((bitrateRange?.Contains(bitrateLimit.Value) == false))
          bitrateLimit = changed ? bitrateRange?.Max : existingEncoder?.RateControl?.BitrateLimit;

        var frameRateLimitInitial = configuration.FrameRateLimit ?? existingEncoder?.RateControl?.FrameRateLimit;
        // Frame rates are sorted ascending, and a missing value takes the highest listed rate (0
        // for an empty list). An unlisted value takes the first rate at or above it. With [15, 25,
        // 30], 20 gives 25, and 60 gives 30 through the last-index fallback. With an empty list
        // the index stays -1, so a changed encoding gets null and an unchanged one keeps the
        // current limit.
        var frameRateLimits = optionsForEncoding.FrameRatesSupported?.OrderBy(x => x).ToList();
        float? frameRateLimit = frameRateLimitInitial;
        if (frameRateLimitInitial == null)
          frameRateLimit = frameRateLimits?.LastOrDefault();
        else
        {
          var value = frameRateLimitInitial.Value;
          if (frameRateLimits != null)
          {
            if (!frameRateLimits.Contains(value))
            {
              var searchResult = frameRateLimits.FindIndex(x => x >= value);
              if (searchResult < 0)
                searchResult = frameRateLimits.Count - 1;
              if (searchResult >= 0)
                frameRateLimit = frameRateLimits[searchResult];
              else
                frameRateLimit = changed ? null : existingEncoder?.RateControl?.FrameRateLimit;
            }
          }
          else
            frameRateLimit = changed ? null : existingEncoder?.RateControl?.FrameRateLimit;
        }

        // Constant bitrate is sent only when the options both specify and allow it. Otherwise the
        // mode is dropped and ConstantBitRateSpecified ends up false.
        var isConstantBitrateSupported =
          (optionsForEncoding.ConstantBitRateSupported == true) &&
          (optionsForEncoding.ConstantBitRateSupportedSpecified == true);
        bool? constantBitRate = configuration.BitrateMode != null
          ? configuration.BitrateMode == BitrateMode.Constant
          : (bool?)null;
        if (!isConstantBitrateSupported)
          constantBitRate = null;

        // If either limit is still null after the fallbacks, no RateControl is sent at all.
        if (bitrateLimit != null && frameRateLimit != null)
          encoder.RateControl = new VideoRateControl2
          {
            BitrateLimit = bitrateLimit.Value,
            FrameRateLimit = frameRateLimit.Value,
            ConstantBitRate = constantBitRate ?? false,
            ConstantBitRateSpecified = constantBitRate != null
          };
      }

      // Multicast settings are carried over from the current encoder through CloneBySerialization,
      // whatever the request says.
      encoder.Multicast = existingEncoder.Multicast?.CloneBySerialization();
      return encoder;
    }

    /// <summary>
    /// Reverse mapping to the internal model. BitrateMode is Constant only when constant bitrate is
    /// both specified and true, Variable otherwise, and null without rate control. GovLength is
    /// null when not specified.
    /// </summary>
    private VideoEncoderConfiguration CreateVideoEncoderConfiguration(VideoEncoder2Configuration videoEncoder)
    {
      var configuration = new VideoEncoderConfiguration
      {
        Profile = videoEncoder.Profile.VideoProfileFromMedia2String(),
        Encoding = videoEncoder.Encoding.VideoEncodingFromMedia2String(),
        Resolution = new Serialization.Data.Resolution(videoEncoder.Resolution.Width, videoEncoder.Resolution.Height),
        Quality = videoEncoder.Quality,
        GovLength = !videoEncoder.GovLengthSpecified ? (int?)null : videoEncoder.GovLength,
        BitrateMode = videoEncoder.RateControl != null ? (videoEncoder.RateControl.ConstantBitRateSpecified && videoEncoder.RateControl.ConstantBitRate ? (BitrateMode?)BitrateMode.Constant : BitrateMode.Variable) : default(BitrateMode?),
        BitrateLimit = videoEncoder.RateControl?.BitrateLimit,
        FrameRateLimit = videoEncoder.RateControl?.FrameRateLimit,
      };

      return configuration;
    }

    private IEnumerable<VideoEncoderConfigurationOptions> CreateVideoEncoderConfigurationOptions(IEnumerable<VideoEncoder2ConfigurationOptions> configurationOptions)
    {
      // A null options array yields an empty sequence, and entries that the single-item overload
      // rejects are filtered out.
      return configurationOptions?.Select(CreateVideoEncoderConfigurationOptions).Where(options => options != null) ?? Enumerable.Empty<VideoEncoderConfigurationOptions>();
    }

    private VideoEncoderConfigurationOptions CreateVideoEncoderConfigurationOptions(VideoEncoder2ConfigurationOptions source)
    {
      // Returns null for an encoding string the converter does not recognise, which removes that
      // entry from the list built above.
      var encoding = source.Encoding.VideoEncodingFromMedia2String();
      if (encoding == null) return null;

      // Variable is always listed, and Constant is added only when ConstantBitRateSupported is
      // both specified and true. Profile strings that do not convert are dropped. GovLengths
      // follows the same one-or-two-value rule used when writing.
      var result = new VideoEncoderConfigurationOptions
      {
        Encoding = encoding.Value,
        Resolutions = source?.ResolutionsAvailable?.Select(x => new Serialization.Data.Resolution(x.Width, x.Height)).ToList(),
        Profiles = source?.ProfilesSupported?.Select(Helpers.VideoProfileFromMedia2String).Where(x => x != null).Select(x => x.Value).ToList(),
        BitrateLimitRange = source?.BitrateRange?.ToRange(),
        BitrateModes = new List<BitrateMode>(
          source.ConstantBitRateSupportedSpecified && source.ConstantBitRateSupported ?
            new[] { BitrateMode.Variable, BitrateMode.Constant } :
            new[] { BitrateMode.Variable }),
        FrameRateLimits = source.FrameRatesSupported?.ToList(),
        GovLengths =
          source?.GovLengthRange?.Get(a =>
          {
            switch (a.Length)
            {
              case 1:
                return Range<int>.FromValues(a[0], a[0]);

              case 2:
                return Range<int>.FromValues(a[0], a[1]);

              default:
                return null;
            }
          }),
        QualityRange = source?.QualityRange?.ToRangeF(),
      };

      return result;
    }

    /// <summary> Forces current audio decoder, returns <value>true</value> on success. </summary>
    private bool ForceCurrentAudioDecoder(string profileToken, Context context)
    {
      // Accepts the current decoder when the device returns no options for it, or when any
      // option's encoding passes IsAudioEncoderSupported. Returns false when the profile has no
      // decoder or when no option qualifies.
      var selectedAudioDecoder = GetProfile(profileToken, context)?.Configurations?.AudioDecoder;
      if (selectedAudioDecoder == null) return false;

      var audioDecoderOptions = GetAudioDecoderConfigurationOptions(selectedAudioDecoder.token, profileToken, context);
      if (audioDecoderOptions == null)
      {
        Logger.Default.LogInformation("No audio decoder options found; success");
        return true;
      }

      foreach (var x in audioDecoderOptions)
        if (IsAudioEncoderSupported(x.Encoding))
        {
          Logger.Default.LogInformation("{0} audio decoder option found; success", x.Encoding);
          return true;
        }

      return false;
    }

    /// <summary>
    ///   Forces current audio output, returns <value>true</value> on success.
    /// </summary>
    /// <param name="auto">
    ///   If set and the device support it, the device will enable automatic stop of
    ///   sending audio to the device (For example in case of HDMI). If cleared, the device
    ///   sends audio to all audio outputs (i.e. Speaker and HDMI) simultaneously.
    /// </param>
    private bool ForceCurrentAudioOutput(string profileToken, bool auto, Context context)
    {
      // Returns false only when the profile has no audio output; every other path returns true,
      // including a failed write. An empty send-primacy, or any value other than the HalfDuplex
      // Server URI, is accepted unchanged.
      var profile = GetProfile(profileToken, context);
      var audioOutputConfiguration = profile?.Configurations?.AudioOutput;
      if (audioOutputConfiguration == null) return false;

      if (string.IsNullOrEmpty(audioOutputConfiguration.SendPrimacy))
      {
        Logger.Default.LogInformation("No \"send-primacy\" found; success");
        return true;
      }

      if (!audioOutputConfiguration.SendPrimacy.Equals(
            "www.onvif.org/ver20/HalfDuplex/Server", StringComparison.OrdinalIgnoreCase))
      {
        Logger.Default.LogInformation($"Valid \"send-primacy\" found \"{audioOutputConfiguration.SendPrimacy}\"; success");
        return true;
      }

      // Only the Server value is rewritten. A Client entry in the device's SendPrimacyOptions is
      // preferred, then Auto, whatever the auto flag says. The flag decides the value only when
      // neither entry is listed.
      var configurationOptions = Execute(c =>
        c.GetAudioOutputConfigurationOptions(new GetAudioOutputConfigurationOptionsRequest(audioOutputConfiguration.token, profileToken), context.CancellationToken),
        false).Value?.Options;
      var configOptions = configurationOptions?.SendPrimacyOptions;

      var suggestedSendPrimacy = auto ?
        "www.onvif.org/ver20/HalfDuplex/Auto" :
        "www.onvif.org/ver20/HalfDuplex/Client";

      if (configOptions != null)
      {
        var newSendPrimacy =
          configOptions.FirstOrDefault(x => x.Equals("www.onvif.org/ver20/HalfDuplex/Client", StringComparison.OrdinalIgnoreCase)) ??
          configOptions.FirstOrDefault(x => x.Equals("www.onvif.org/ver20/HalfDuplex/Auto", StringComparison.OrdinalIgnoreCase));

        if (newSendPrimacy != null) suggestedSendPrimacy = newSendPrimacy;
      }

      audioOutputConfiguration.SendPrimacy = suggestedSendPrimacy;
      context.CancellationToken.ThrowIfCancellationRequested();

      // A failed write is logged and still reported as success, and the profile cache is not reset
      // in that case.
      if (Execute(c => c.SetAudioOutputConfiguration(new SetAudioOutputConfigurationRequest(audioOutputConfiguration), context.CancellationToken), false) == null)
      {
        Logger.Default.LogInformation($"No valid \"send-primacy\" found, but this is ignored; success");
        return true;
      }

      DeviceOnvif.CacheId.ResetProfiles(context);
      Logger.Default.LogInformation($"Valid \"send-primacy\" of audio output has been forced to \"{suggestedSendPrimacy}\"; success");
      return true;
    }

    private AudioEncoder2ConfigurationOptions[] GetAudioDecoderConfigurationOptions(string configurationToken, string profileToken, Context context)
      => Execute(c => c.GetAudioDecoderConfigurationOptions(new GetAudioDecoderConfigurationOptionsRequest(configurationToken, profileToken), context.CancellationToken).Options, false);

    /// <summary>
    /// Unlike the cached GetAudioDecoderConfigurations, this list is filtered by profile token and
    /// fetched on every call.
    /// </summary>
    private AudioDecoderConfiguration[] GetCompatibleAudioDecoderConfigurations(string profileToken, Context context)
    {
      var compatibleAudioDecoderConfigurations = Execute(c =>
        c.GetAudioDecoderConfigurations(
          new GetAudioDecoderConfigurationsRequest(null, profileToken),
          context.CancellationToken).Configurations, false);
      return compatibleAudioDecoderConfigurations;
    }

    /// <summary>
    /// Same as the decoder variant: filtered by profile token and not cached.
    /// </summary>
    private AudioOutputConfiguration[] GetCompatibleAudioOutputConfigurations(string profileToken, Context context)
    {
      var compatibleAudioOutputConfigurations = Execute(c =>
        c.GetAudioOutputConfigurations(
          new GetAudioOutputConfigurationsRequest(null, profileToken),
          context.CancellationToken).Configurations, false);
      return compatibleAudioOutputConfigurations;
    }

    /// <summary>
    /// Builds the device view. Video sources are added once per token, and each profile is attached
    /// to the source whose token matches its VideoSource configuration. Profiles with no video
    /// source, or whose source token is not in the list, are skipped entirely.
    /// </summary>
    private DeviceConfigurationInternal GetConfigurationInternal(Context context)
    {
      var videoSourceConfigurations = GetVideoSourceConfigurations(context);
      var profiles = GetProfiles(context);
      var configuration = new DeviceConfigurationInternal
      {
        MediaVersion = Version
      };

      // A null list is treated as empty, and for a repeated token only the first entry is kept.
      foreach (var x in videoSourceConfigurations ?? new VideoSourceConfiguration[0])
      {
        if (configuration.VideoSourceConfigurations.Any(y => (y.Token == x.token)))
          continue;

        var videoSourceConfiguration = new VideoSourceConfigurationInternal
        {
          Name = x.Name,
          Token = x.token,
          SourceToken = x.SourceToken
        };

        configuration.VideoSourceConfigurations.Add(videoSourceConfiguration);
      }

      foreach (var profile in profiles ?? new MediaProfile[0])
      {
        var profileConfiguration = new ProfileConfigurationInternal
        {
          Token = profile.token,
          Name = profile.Name,
          VideoEncoderConfiguration = profile.Configurations?.VideoEncoder?.Get(CreateVideoEncoderConfiguration)
        };

        var videoSourceToken = profile.Configurations?.VideoSource?.token;
        if (videoSourceToken == null)
          continue;

        var videoSourceConfiguration = configuration.VideoSourceConfigurations.FirstOrDefault(x => (x.Token == videoSourceToken));
        if (videoSourceConfiguration == null)
          continue;

        // Encoder options are fetched only for profiles that passed the source checks above.
        var configurationOptions = GetVideoEncoderConfigurationOptions(profile.token, context);
        if (configurationOptions != null)
          foreach (var x in CreateVideoEncoderConfigurationOptions(configurationOptions))
            profileConfiguration.VideoEncoderConfigurationOptions.Add(x);

        profileConfiguration.PtzConfiguration = profile.Configurations?.PTZ;

        profileConfiguration.VideoSourceConfiguration = profile.Configurations?.VideoSource;

        // The raw MediaProfile is kept alongside the converted data.
        profileConfiguration.SourceObject = profile;

        profileConfiguration.Normalize();

        videoSourceConfiguration.ProfileConfigurations.Add(profileConfiguration);
      }

      return configuration;
    }

    /// <summary>
    /// Linear search over the cached profile list with an exact, case-sensitive token comparison.
    /// Returns null when the list is null or no profile matches.
    /// </summary>
    private MediaProfile GetProfile(string profileToken, Context context)
    {
      var profiles = GetProfiles(context);
      return profiles?.FirstOrDefault(x => x.token == profileToken);
    }

    /// <summary>
    /// Requests the profiles with the "All" type so that each one carries its configurations, which
    /// callers of GetProfile read through Configurations.
    /// </summary>
    private MediaProfile[] GetProfiles(Context context)
      => context.GetOrCreate(
        CacheId.GetProfiles(),
        () =>
          Execute(c => c.GetProfiles(new GetProfilesRequest(null, new[] { "All" }), context.CancellationToken).Profiles, true),
        new[] { DeviceOnvif.CacheId.Profiles() });

    /// <summary>
    /// Maps the stream type to the protocol string of the stream URI request: RTSP for Unicast,
    /// RtspUnicast for UnicastSetup and RtspMulticast for Multicast. Any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private ICacheableValue<string> GetRtspUrlInternal(string profileToken, RtspStreamType rtspStreamType, Context context)
    {
      switch (rtspStreamType)
      {
        case RtspStreamType.Unicast:
          return Execute(channel =>
            channel.GetStreamUri(new GetStreamUriRequest("RTSP", profileToken), context.CancellationToken).Uri, true);

        case RtspStreamType.UnicastSetup:
          return Execute(channel =>
            channel.GetStreamUri(new GetStreamUriRequest("RtspUnicast", profileToken), context.CancellationToken).Uri, true);

        case RtspStreamType.Multicast:
          return Execute(channel =>
            channel.GetStreamUri(new GetStreamUriRequest("RtspMulticast", profileToken), context.CancellationToken).Uri, true);

        default:
          throw new ArgumentOutOfRangeException(nameof(rtspStreamType), rtspStreamType, null);
      }
    }

    /// <summary>
    /// Cached per profile token. The request sends only the profile token, with the configuration
    /// token left null.
    /// </summary>
    private VideoEncoder2ConfigurationOptions[] GetVideoEncoderConfigurationOptions(string profileToken, Context context)
      => context.GetOrCreate(CacheId.GetVideoEncoderConfigurationOptions(profileToken),
        () => Execute(c => c.GetVideoEncoderConfigurationOptions(new GetVideoEncoderConfigurationOptionsRequest(null, profileToken), context.CancellationToken).Options, false),
        new[] { DeviceOnvif.CacheId.Profiles() });

    /// <summary>
    /// Accepts PCMU in any letter case, or any name starting with G711. "pcmu" and "G711" pass;
    /// "AAC" and null do not.
    /// </summary>
    private bool IsAudioEncoderSupported(string encoder)
    {
      if (encoder == null) return false;
      return
        string.Equals(encoder, "PCMU", StringComparison.OrdinalIgnoreCase) ||
        encoder.StartsWith("G711", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Wrappers that fix the configuration type string for RemoveConfiguration.
    /// </summary>
    private bool RemoveAudioDecoderConfiguration(string profileToken, string configurationToken, Context context) =>
      RemoveConfiguration(profileToken: profileToken, configurationToken: configurationToken, configurationType: "AudioDecoder", context: context);

    private bool RemoveAudioOutputConfiguration(string profileToken, string configurationToken, Context context) =>
      RemoveConfiguration(profileToken: profileToken, configurationToken: configurationToken, configurationType: "AudioOutput", context: context);

    /// <summary> <see cref="RemoveAudioDecoderConfiguration"/> OR <see cref="RemoveAudioOutputConfiguration"/>. </summary>
    private bool RemoveConfiguration(string profileToken, string configurationToken, string configurationType, Context context)
    {
      // Same pattern as AddConfiguration: a cancellation check, a null result treated as failure,
      // and a profile cache reset only after success.
      context.CancellationToken.ThrowIfCancellationRequested();
      if (Execute(c => c.RemoveConfiguration(
          new RemoveConfigurationRequest(
            profileToken,
            new[] { new ConfigurationRef { Token = configurationToken, Type = configurationType } }),
          context.CancellationToken), false) == null)
        return false;

      DeviceOnvif.CacheId.ResetProfiles(context);
      return true;
    }

    /// <summary>
    /// Used for each attempt in SetCompatibleAudioEncoderConfiguration. It returns false on a null
    /// result so the caller moves on to the next candidate.
    /// </summary>
    private bool SetAudioEncoderConfiguration(AudioEncoder2Configuration config, Context context)
    {
      context.CancellationToken.ThrowIfCancellationRequested();
      if (Execute(c => c.SetAudioEncoderConfiguration(new SetAudioEncoderConfigurationRequest(config), context.CancellationToken), false) == null)
        return false;
      DeviceOnvif.CacheId.ResetProfiles(context);
      return true;
    }

    #endregion Methods

    #region Nested types

    /// <summary>
    /// Builds the string keys passed to Context.GetOrCreate. Keys that take a token include it, so
    /// each profile gets its own entry. For example, GetRtspUrl("p1", RtspStreamType.Multicast)
    /// gives "MediaClient20.GetRtspUrl(p1,Multicast)". Changing a format string changes which
    /// cached entries are found.
    /// </summary>
    public static class CacheId
    {
      #region Fields

      public static readonly Func<string> GetAudioDecoderConfigurations =
        () => nameof(MediaClient20) + "." + nameof(GetAudioDecoderConfigurations) + "()";

      public static readonly Func<string> GetAudioOutputConfigurations =
        () => nameof(MediaClient20) + "." + nameof(GetAudioOutputConfigurations) + "()";

      public static readonly Func<string> GetConfiguration =
        () => nameof(MediaClient20) + "." + nameof(GetConfiguration) + "()";

      public static readonly Func<string> GetMetadataConfigurations =
        () => nameof(MediaClient20) + "." + nameof(GetMetadataConfigurations) + "()";

      public static readonly Func<string, string> GetProfile =
        profileToken => $"{nameof(MediaClient20)}.{nameof(GetProfile)}({profileToken})";

      public static readonly Func<string> GetProfiles =
        () => $"{nameof(MediaClient20)}.{nameof(GetProfiles)}()";

      public static readonly Func<string, RtspStreamType, string> GetRtspUrl =
        (profileToken, rtspStreamType) => $"{nameof(MediaClient20)}.{nameof(GetRtspUrl)}({profileToken},{rtspStreamType})";

      public static readonly Func<string> GetVideoAnalyticsConfigurations =
        () => nameof(MediaClient20) + "." + nameof(GetVideoAnalyticsConfigurations) + "()";

      public static readonly Func<string, string> GetVideoEncoderConfigurationOptions =
        profileToken => $"{nameof(MediaClient20)}.{nameof(GetVideoEncoderConfigurationOptions)}({profileToken})";

      public static readonly Func<string> GetVideoSourceConfigurations =
        () => nameof(MediaClient20) + "." + nameof(GetVideoSourceConfigurations) + "()";

      #endregion Fields
    }

    #endregion Nested types
  }
}
