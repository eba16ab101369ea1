/*
 * Implements IDevice for a source that plays video from files, so PTZ, edge recording, digital
 * output, status and command members do nothing or return null, 0 or empty values. The only state
 * is the parsed file configuration and an audio switch. SetConfigData writes both under a lock,
 * and GetTransportConfiguration reads them under the same lock to build the
 * TransportConfigVideoFile that is passed to the event handler. GetConfigurationData reports one
 * fixed audio input when audio inputs are requested.
 */
#region

using System;
using System.Collections.Generic;
using VMSManagedDevices.Serialization;
using VMSManagedDevices.Serialization.Data;

#endregion

namespace VMSManagedDevices.VideoFile
{
    // !!!This class is thread safe!!!
    public class VideoFileDevice : IDevice
    {
        /// <summary>
        /// Element name looked up in the channel data string when the file configuration is parsed.
        /// </summary>
        private const string ChannelVideoFile = "Channel_VideoFile";

        /// <summary>
        /// May be null, in which case SetConfigData sends no transport update.
        /// </summary>
        private readonly IDeviceEventHandler _handler;

        private readonly object _lock = new object();
        private bool _audio;
        private VideoFileConfiguration _configuration;

        public VideoFileDevice(IDeviceEventHandler h, int resourceId, string resourceTitle)
        {
            _handler = h;
        }

        public void ActivateChannel(int channelId, bool activate)
        {
        }

        public void Terminate()
        {
        }

        public TransportType GetTransportType() => TransportType.File;

        public TransportType GetEdgeTransportType() => TransportType.Unavailable;

        public EdgeRecordingData GetEdgeRecordingData(int channelId, DateTime from, DateTime till) => null;

        public void CheckConfiguration(int channelId)
        {
        }

        public void UpdateMonitoringStatus(int channelId, bool activate)
        {
        }

        public void SetDeviceConfig(string deviceTitle, NetworkConfig config,
            List<DigitalOutputConfig> digitalOutputConfigList, string advancedConfig)
        {
        }

        /// <summary>
        /// One configuration is kept for the whole device whatever channelId is passed, and each
        /// call replaces the previous one. Only the handler notification carries the channelId.
        /// </summary>
        public void SetConfigData(int channelId, string data, bool enableAudio, string state)
        {
            // Parsing happens before the lock is taken, so the lock guards only the two
            // assignments.
            var config = ConfigSerializer.Default.GetElement<VideoFileConfiguration>(data, ChannelVideoFile);
            lock (_lock)
            {
                _configuration = config;
                _audio = enableAudio;
            }

            // The transport configuration is built after the lock is released and takes the lock
            // again. If another call runs between the two, it can report that call's values.
            _handler?.OnTransportConfigurationUpdated(channelId, GetTransportConfiguration());
        }

        private ITransportConfiguration GetTransportConfiguration()
        {
            VideoFileConfiguration config;
            bool audio;
            // Both fields are copied in one locked block so the path settings and audio flag come
            // from the same update.
            lock (_lock)
            {
                config = _configuration;
                audio = _audio;
            }

            // Before any SetConfigData call, a default TransportConfigVideoFile is returned.
            if (config == null)
                return new TransportConfigVideoFile();
            // Unset delays default to 40 ms each. For example, DelayMs null gives 40, while 25
            // stays 25.
            return new TransportConfigVideoFile
            {
                Path = config.Path,
                DelayMs = config.DelayMs ?? 40,
                SubstreamPath = config.SubstreamPath,
                SubstreamDelayMs = config.SubstreamDelayMs ?? 40,
                Audio = audio
            };
        }

        /// <summary>
        /// Zero means no PTZ capability flags are set.
        /// </summary>
        public PtzCapabilityFlag GetPtzCapabilityFlags(int channelId) => 0;

        public void PtzReset(int channelId)
        {
        }

        public int GetPtzPresetCount(int channelId) => 0;

        public string GetPtzPresetName(int channelId, int index)
        {
            return null;
        }

        public void ActivatePtzPreset(int channelId, int index)
        {
        }

        public void SavePtzPreset(int channelId, int index, string name, PtzPresetSaveFlags flags)
        {
        }

        public PtzControlPropertyInformation GetPtzPropertyInformation(int channelId, PTZControlProperty property) =>
            null;

        public void SetPtzProperty(int channelId, PTZControlProperty property, PtzPropertySetMode mode, double v1,
            double v2)
        {
        }

        public DeviceConfigurationData GetConfigurationData(DeviceConfigurationFlags flags) => null;

        /// <summary>
        /// Only the AudioInputs flag fills anything. Other requested sections stay unset, and the
        /// audio input is listed even when audio is disabled.
        /// </summary>
        public ConfigurationData GetConfigurationData(int channelId, ConfigurationFlags flags)
        {
            var result = new ConfigurationData();

            if (flags.HasFlag(ConfigurationFlags.AudioInputs))
            {
                result.AudioInputs = new List<AudioInput>();
                result.AudioInputs.Add(new AudioInput
                {
                    Id = "1",
                    Title = "AVI Audio"
                });
            }

            return result;
        }

        public void SetDigitalOutputState(string outputId, bool activate)
        {
        }

        public string GetDeviceLog(string requestData, out bool isCompressed)
        {
            // The log is empty, so it is reported as not compressed.
            isCompressed = false;
            return string.Empty;
        }

        public void UpdateDeviceStatus(int channelId, DeviceStatus status)
        {
        }

        public void SaveToDeviceLog(int channelId, int level, string text)
        {
        }

        public string ExecuteDeviceCommand(int channelId, string text) => string.Empty;
    }
}
