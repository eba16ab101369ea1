/*
 * Media operations grouped around profile tokens, plus device-wide listings of configurations;
 * every call takes a Context.
 */
using System.Collections.Generic;
using VMSManagedDevices.Serialization.Data;
using Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif.Clients
{
  internal interface IMediaClient
  {
    AudioDecoderConfiguration[] GetAudioDecoderConfigurations(Context context);

    AudioOutputConfiguration[] GetAudioOutputConfigurations(Context context);

    DeviceConfigurationInternal GetConfiguration(Context context);

    bool GetIsAudioEncoderConfigurationCompatible(string profileToken, Context context);

    MetadataConfiguration[] GetMetadataConfigurations(Context context);

    /// <summary>
    /// GetProfile and GetProfiles return object, so callers must cast the result to the type they
    /// expect.
    /// </summary>
    object GetProfile(string profileToken, Context context);

    ProfileConfigurationInternal GetProfileConfiguration(string profileToken, Context context);

    object GetProfiles(Context context);

    string GetRtspUrl(string profileToken, RtspStreamType rtspStreamType, Context context);

    VideoAnalyticsConfiguration[] GetVideoAnalyticsConfigurations(Context context);

    IList<VideoSourceConfiguration> GetVideoSourceConfigurations(Context context);

    /// <summary>
    /// Names the Serialization.Data VideoEncoderConfiguration explicitly instead of any same-named
    /// type from the imported Wcf contracts namespace; SetVideoEncoderConfiguration does the same.
    /// </summary>
    bool MatchVideoEncoderConfiguration(string profileToken, VMSManagedDevices.Serialization.Data.VideoEncoderConfiguration configuration, Context context);

    /// <summary>
    /// These bool-returning calls take only a profile token; what each result means is decided by
    /// the implementation.
    /// </summary>
    bool SetCompatibleAudioEncoderConfiguration(string profileToken, Context context);
    
    bool SetupAudioDecoder(string profileToken, Context context);

    bool SetupAudioOutput(string profileToken, Context context);

    void SetVideoEncoderConfiguration(string profileToken, VMSManagedDevices.Serialization.Data.VideoEncoderConfiguration configuration, Context context);
  }
}
