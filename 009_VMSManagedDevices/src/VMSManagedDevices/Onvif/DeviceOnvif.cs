/*
 * Drives one ONVIF device for a host that calls the IDevice members and receives results through
 * IDeviceEventHandler. Setters record device settings, channel data and activation flags in
 * _channelConfigSources under _configLock, then wake a dedicated worker thread through _event. The
 * worker turns each flagged channel into a configured Channel, applies encoder and audio settings,
 * reports RTSP transport settings, and publishes a Config snapshot in _currentConfig. PTZ,
 * imaging, digital output and edge-recording calls read that snapshot without the lock. Failed
 * channel setups are retried with a growing delay, and a hashed ChannelState lets later runs skip
 * finished steps or replay a cached transport at once. Terminate must be the last call: it cancels
 * all work and joins the worker, and later calls that run CheckTerminated throw.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;

using Logging;

using VMSManagedDevices.Onvif.Clients;
using VMSManagedDevices.Serialization;
using VMSManagedDevices.Serialization.Data;

using Wcf.MessageContracts.Onvif;


#endregion

namespace VMSManagedDevices.Onvif
{
	/// <summary>
	/// Instance state is guarded by _configLock, except the two volatile fields, which are swapped
	/// whole, and the worker's own local variables.
	/// </summary>
	public class DeviceOnvif : IDevice
	{
		#region Static Fields and Constants

		/// <summary>
		/// Upper bound for a failing channel's retry delay. Delay grows by DelayStep per failure
		/// and stops at this 30 s cap, which is reached after 60 consecutive failures.
		/// </summary>
		private static readonly TimeSpan DelayMax = new TimeSpan(0, 0, 0, 30);

		/// <summary>
		/// Back-off increment: the first retry comes 0.5 s after a failure, the second 1 s after
		/// the next failure, and so on.
		/// </summary>
		private static readonly TimeSpan DelayStep = new TimeSpan(0, 0, 0, 0, 500);

		/// <summary>
		/// Interval between device clock checks in CalculateWaitTime. The worker also wakes when
		/// this 5-minute deadline passes, even when no channel work is pending.
		/// </summary>
		private static readonly TimeSpan TimeCheckDelay = new TimeSpan(0, 0, 5, 0);

		#endregion

		#region Fields

		/// <summary>
		/// Per-channel requests from the host, keyed by channel id and created the first time any
		/// setter names the channel. The worker copies the IsUpdateRequested and Reset flags into
		/// work items and clears them, always under _configLock.
		/// </summary>
		private readonly Dictionary<int, ChannelConfigSource> _channelConfigSources = new Dictionary<int, ChannelConfigSource>();

		/// <summary>
		/// Runs ConfigurationThreadWorker from the constructor until Terminate cancels _cts and
		/// joins the thread.
		/// </summary>
		private readonly Thread _configurationThread;

		private readonly object _configLock = new object();

		/// <summary>
		/// Ends the worker loop. Execute links it into every device call, so Terminate also aborts
		/// calls that are in progress.
		/// </summary>
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();

		private readonly int _deviceId;

		private readonly IDeviceEventHandler _eventHandler;

		/// <summary>
		/// Wakes the configuration worker. Setters Set it after queueing a request so the worker
		/// scans the sources now instead of sleeping until its next deadline. Several Sets before
		/// one wake cost a single pass, and that pass still sees every flagged source.
		/// </summary>
		private readonly AutoResetEvent _event = new AutoResetEvent(false);

		/// <summary>
		/// One-second tolerance with two uses: how far the device clock offset may drift before it
		/// is stored again, and how much the edge-recording time window is widened on each side.
		/// </summary>
		private readonly TimeSpan _timeError = new TimeSpan(0, 0, 0, 1, 0);

		/// <summary>
		/// Starts with no device, no channels and id -1, so every Execute before the worker's first
		/// publish fails with "No device". After that it is replaced whole by SetCurrentConfig and
		/// read without the lock.
		/// </summary>
		private volatile Config _currentConfig = new Config(null, null, -1);

		/// <summary>
		/// Device built by SetDeviceConfig; it is null before the first call and after Terminate.
		/// The worker compares it by reference with the snapshot's device to detect a device
		/// change.
		/// </summary>
		private Device _device;

		/// <summary>
		/// Token source whose token the current Device receives. It is cancelled when the device is
		/// replaced or terminated, which aborts calls still running against the old device.
		/// </summary>
		private CancellationTokenSource _deviceCancellationTokenSource;

		/// <summary>
		/// Event source for the current device. Its DeviceEventProcessed handler is attached when
		/// the monitor is created and detached before the monitor is replaced or stopped.
		/// </summary>
		private DeviceEventMonitor _deviceEventMonitor;

		private bool _isTerminated;

		/// <summary>
		/// Set of channels whose device events are forwarded, rebuilt by UpdateMonitoring. The
		/// event handler copies the reference once, so one event batch is filtered against a single
		/// set.
		/// </summary>
		private volatile ICollection<int> _monitoredChannels;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Runs once, before the first instance is created, so OnvifLogger is initialized before
		/// any constructor calls StartLog.
		/// </summary>
		static DeviceOnvif()
		{
			// Ignore certification errors
			ServicePointManager.ServerCertificateValidationCallback = (sender, certification, chain, sslPolicyErrors) => true;
			OnvifLogger.Initialize();
		}

		/// <summary>
		/// Starts the per-device log and the worker at once. Until SetDeviceConfig supplies a
		/// device, the worker has no deadline and waits only for _event.
		/// </summary>
		public DeviceOnvif(IDeviceEventHandler h, int resourceId = 0, string resourceTitle = null)
		{
			_eventHandler = h;
			_deviceId = resourceId;

			OnvifLogger.StartLog(_deviceId);

			// The token is captured here so the worker never reads _cts, which Terminate disposes
			// after the join.
			var cancellationToken = _cts.Token;
			_configurationThread = new Thread(() => ConfigurationThreadWorker(cancellationToken));
			_configurationThread.Start();
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Records whether the host wants a channel streamed. With both a device and channel data,
		/// activation creates a fresh token source and queues an update. Deactivation clears the
		/// token source and cancels the old one, so the worker drops any pending item and the
		/// published Channel. Without a device or data, only the flag is stored and no work is
		/// queued.
		/// </summary>
		public void ActivateChannel(int channelId, bool activate)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {activate}");

				CancellationTokenSource cts;
				List<int> monitoredChannels;
				DeviceEventMonitor monitor;
				lock (_configLock)
				{
					CheckTerminated();

					var cfg = _channelConfigSources.GetOrAdd(channelId, new ChannelConfigSource());
					// Repeating the current state returns here, so duplicate calls queue nothing
					// and leave monitoring untouched.
					if (cfg.IsActive == activate)
					{
						return;
					}

					cfg.IsActive = activate;
					if (_device == null)
					{
						return;
					}

					if (cfg.ChannelConfig == null)
					{
						return;
					}

					// The previous token source is taken out under the lock but cancelled below,
					// after the lock is released, so no cancellation callback runs while
					// _configLock is held.
					cts = cfg.CancellationTokenSource;
					cfg.IsUpdateRequested = activate;
					cfg.CancellationTokenSource = !activate ? null : new CancellationTokenSource();
					monitor = _deviceEventMonitor;
					// The list is built inside the lock so it matches the flag just written. Only
					// channels that are both active and monitored get events.
					monitoredChannels = _channelConfigSources
						.Where(x => x.Value.IsActive && x.Value.IsMonitored)
						.Select(x => x.Key)
						.ToList();
				}

				cts?.Cancel();
				cts?.Dispose();
				_event.Set();
				UpdateMonitoring(monitor, monitoredChannels);
			}
		}

		/// <summary>
		/// Shuts the instance down: it marks itself terminated and detaches everything under the
		/// lock, then cancels and releases resources outside it.
		/// </summary>
		public void Terminate()
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"");
				Device device;
				DeviceEventMonitor deviceEventMonitor;
				List<CancellationTokenSource> ctsToCancel = new List<CancellationTokenSource>();
				lock (_configLock)
				{
					// A second Terminate throws here, because the flag below is already set.
					CheckTerminated();
					_isTerminated = true;

					device = _device;
					_device = null;

					if (_deviceEventMonitor != null)
					{
						_deviceEventMonitor.DeviceEventProcessed -= DeviceEventMonitor_DeviceEventProcessed;
					}

					deviceEventMonitor = _deviceEventMonitor;
					_deviceEventMonitor = null;

					if (_deviceCancellationTokenSource != null)
					{
						ctsToCancel.Add(_deviceCancellationTokenSource);
					}

					_deviceCancellationTokenSource = null;

					// Every live channel source is cancelled and its pending request cleared, so
					// the worker finds nothing new before its own token is cancelled.
					foreach (var channelConfigSource in _channelConfigSources.Values.Where(channelConfigSource => channelConfigSource.CancellationTokenSource != null))
					{
						ctsToCancel.Add(channelConfigSource.CancellationTokenSource);
						channelConfigSource.IsUpdateRequested = false;
					}
				}

				foreach (var cts in ctsToCancel)
				{
					cts.Cancel();
					cts.Dispose();
				}

				// Device-level work is stopped and disposed first, then the worker token is
				// cancelled. The thread is joined before _cts and _event are disposed, so the
				// worker never waits on a disposed handle.
				deviceEventMonitor?.Stop();
				device?.Dispose();
				_cts.Cancel();
				_configurationThread.Join();
				_cts.Dispose();
				_event.Dispose();
				OnvifLogger.RemoveLog(_deviceId, new TimeSpan(0, 1, 0));
			}
		}

		/// <summary>
		/// Fixed answer; the device is not contacted.
		/// </summary>
		public TransportType GetTransportType()
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"");
				return TransportType.Rtsp;
			}
		}

		/// <summary>
		/// Fixed answer for edge replay; it does not depend on channel or device state.
		/// </summary>
		public TransportType GetEdgeTransportType()
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"");
				return TransportType.Edge;
			}
		}

		/// <summary>
		/// Sets whether a channel's device events are forwarded. The flag is stored even before a
		/// device exists. The monitor is started or stopped only when one exists, and only channels
		/// that are also active count.
		/// </summary>
		public void UpdateMonitoringStatus(int channelId, bool activate)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId}, {activate}");

				ChannelConfigSource cfg = new ChannelConfigSource();
				List<int> monitoredChannels;
				DeviceEventMonitor monitor;
				lock (_configLock)
				{
					CheckTerminated();

					cfg = _channelConfigSources.GetOrAdd(channelId, cfg);
					if (cfg.IsMonitored == activate)
					{
						return;
					}

					cfg.IsMonitored = activate;
					monitor = _deviceEventMonitor;
					if (monitor == null)
					{
						return;
					}

					monitoredChannels = _channelConfigSources
						.Where(x => x.Value.IsActive && x.Value.IsMonitored)
						.Select(x => x.Key)
						.ToList();
				}

				UpdateMonitoring(monitor, monitoredChannels);
			}
		}

		/// <summary>
		/// Replaces the device connection. A new Device and event monitor are built under the lock,
		/// and every live channel is re-queued with a reset so it is rebuilt on the new device. The
		/// old device token and old channel token sources are cancelled, and the old device and
		/// monitor disposed or stopped, outside the lock and after the new ones are in place.
		/// </summary>
		public void SetDeviceConfig(string deviceTitle, VMSManagedDevices.NetworkConfig config, List<DigitalOutputConfig> digitalOutputConfigList, string advancedConfig)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{deviceTitle}, {config?.User}@{config?.Host}:{config?.Port}");

				var networkConfig = Helpers.ToNetworkConfig(config);
				Device oldDevice;
				DeviceEventMonitor deviceEventMonitor;
				DeviceEventMonitor newMonitor;
				List<CancellationTokenSource> ctsToCancel = new List<CancellationTokenSource>();
				var monitoredChannels = new List<int>();
				lock (_configLock)
				{
					CheckTerminated();
					oldDevice = _device;
					// This can add null on the first call; the cancel loop below uses
					// null-conditional calls for that case.
					ctsToCancel.Add(_deviceCancellationTokenSource);

					if (_deviceEventMonitor != null)
					{
						_deviceEventMonitor.DeviceEventProcessed -= DeviceEventMonitor_DeviceEventProcessed;
					}

					deviceEventMonitor = _deviceEventMonitor;
					// The DeviceOnvif element of the advanced configuration string supplies the
					// client options for the new device.
					var config1 = (ConfigSerializer.Default.GetElement<DeviceOnvifConfiguration>(advancedConfig, DeviceModelFeature.DeviceOnvif));
					_deviceCancellationTokenSource = new CancellationTokenSource();
					_device = new Device(networkConfig, digitalOutputConfigList, _deviceId, OnvifClientOptions.CreateClientOptions(config1), _deviceCancellationTokenSource.Token);
					newMonitor = new DeviceEventMonitor(_device);
					newMonitor.DeviceEventProcessed += DeviceEventMonitor_DeviceEventProcessed;
					_deviceEventMonitor = newMonitor;
					// Only sources that hold a token source are restarted; ActivateChannel sets
					// one only when a device and data existed. Each gets a new token source, which
					// makes the worker drop the old Channel, and Reset makes the next attempt
					// clear device state first.
					foreach (var src in _channelConfigSources.Values)
					{
						if (src.CancellationTokenSource != null)
						{
							if (src.IsActive && src.IsMonitored)
							{
								monitoredChannels.Add(src.ChannelConfig.Id);
							}

							ctsToCancel.Add(src.CancellationTokenSource);
							src.CancellationTokenSource = new CancellationTokenSource();
							src.IsUpdateRequested = true;
							src.Reset = true;
						}
					}
				}

				foreach (var cts in ctsToCancel)
				{
					cts?.Cancel();
					cts?.Dispose();
				}

				// The worker is woken and the new monitor updated before the old device is
				// disposed and the old monitor stopped.
				_event.Set();
				UpdateMonitoring(newMonitor, monitoredChannels);
				oldDevice?.Dispose();
				deviceEventMonitor?.Stop();
			}
		}

		/// <summary>
		/// Stores new data for a channel. A live channel gets a new token source plus a reset
		/// request, so its current Channel is discarded and rebuilt. An inactive channel only keeps
		/// the data for a later activation. With a device present, QuickStart may report a cached
		/// transport ahead of the worker.
		/// </summary>
		public void SetConfigData(int channelId, string data, bool enableAudio, string state)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId}");

				CancellationTokenSource cancellationTokenSource;
				Device oldDevice;
				// The state string is read as a serialized ChannelState, the same format the
				// worker passes to OnChannelStateUpdated.
				ChannelConfig newChannelConfig = new ChannelConfig(channelId, data, enableAudio, state);

				lock (_configLock)
				{
					CheckTerminated();
					// QuickStart compares its network settings against the device captured here,
					// under the lock.
					oldDevice = _device;

					var cfg = _channelConfigSources.GetOrAdd(channelId, new ChannelConfigSource());
					cfg.ChannelConfig = newChannelConfig;
					cancellationTokenSource = cfg.CancellationTokenSource;
					if (cancellationTokenSource != null)
					{
						cfg.CancellationTokenSource = new CancellationTokenSource();
						cfg.IsUpdateRequested = true;
						cfg.Reset = true;
					}
				}

				cancellationTokenSource?.Cancel();
				cancellationTokenSource?.Dispose();
				_event.Set();

				if (oldDevice != null)
				{
					QuickStart(oldDevice, newChannelConfig);
				}
			}
		}

		/// <summary>
		/// The PTZ members below all act on the main-stream profile of the published channel. They
		/// throw OnvifException until the worker has configured that channel.
		/// </summary>
		public PtzCapabilityFlag GetPtzCapabilityFlags(int channelId)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId}");
				CheckTerminated();
				return Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
					device.Client.GetPtzCapabilities(channel.GetProfileToken(StreamKind.MainStream), context));
			}
		}

		public void PtzReset(int channelId)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId}");
				CheckTerminated();
				Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
					device.Client.GotoHomePosition(channel.GetProfileToken(StreamKind.MainStream), context));
			}
		}

		public int GetPtzPresetCount(int channelId)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId}");
				CheckTerminated();
				// A null preset list counts as zero presets.
				return Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
						device.Client.GetPresets(channel.GetProfileToken(StreamKind.MainStream), context)
							?.Count ?? 0)
					;
			}
		}

		/// <summary>
		/// The index is a position in the device's preset list. An index past the end, or a preset
		/// without a token, gives null instead of an error.
		/// </summary>
		public string GetPtzPresetName(int channelId, int index)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {index}");
				CheckTerminated();
				return Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
				{
					var presets = device.Client.GetPresets(channel.GetProfileToken(StreamKind.MainStream), context);
					if (presets == null)
					{
						return null;
					}

					if (presets.Count <= index)
					{
						return null;
					}

					var preset = presets[index];
					if (preset?.token == null)
					{
						return null;
					}

					return preset.Name;
				});
			}
		}

		/// <summary>
		/// Uses the same lookup as GetPtzPresetName. A missing list, an index past the end or a
		/// preset without a token makes the call do nothing.
		/// </summary>
		public void ActivatePtzPreset(int channelId, int index)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {index}");
				CheckTerminated();
				Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
				{
					var presets = device.Client.GetPresets(channel.GetProfileToken(StreamKind.MainStream), context);
					if (presets == null)
					{
						return;
					}

					if (presets.Count <= index)
					{
						return;
					}

					var preset = presets[index];
					if (preset?.token == null)
					{
						return;
					}

					device.Client.GotoPreset(channel.GetProfileToken(StreamKind.MainStream), preset.token, context);
				});
			}
		}

		/// <summary>
		/// Only Save and Remove reach the device. Any other flag value returns without a call, and
		/// index and name are passed on unchanged.
		/// </summary>
		public void SavePtzPreset(int channelId, int index, string name, PtzPresetSaveFlags flags)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {index} {name} {flags}");
				CheckTerminated();
				switch (flags)
				{
					case PtzPresetSaveFlags.Save:
						Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
							device.Client.SavePreset(channel.GetProfileToken(StreamKind.MainStream), index, name, context));
						break;
					case PtzPresetSaveFlags.Remove:
						Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
							device.Client.RemovePreset(channel.GetProfileToken(StreamKind.MainStream), index, name, context));
						break;
				}
			}
		}

		/// <summary>
		/// Static answer that never contacts the device. The five motion properties report manual
		/// and continuous control with step 1 and suggested step 2, and only Focus also reports
		/// automatic control. Every other property gets a default object.
		/// </summary>
		public PtzControlPropertyInformation GetPtzPropertyInformation(int channelId, PTZControlProperty property)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {property}");
				CheckTerminated();
				switch (property)
				{
					case PTZControlProperty.Pan:
					case PTZControlProperty.Tilt:
					case PTZControlProperty.Zoom:
					case PTZControlProperty.Focus:
					case PTZControlProperty.PanTilt:
						return new PtzControlPropertyInformation
						{
							ManualControl = true,
							ContinuousMode = true,
							AutoControl = property == PTZControlProperty.Focus,
							SteppingDelta = 1,
							SuggestedStepping = 2
						};
					default: return new PtzControlPropertyInformation();
				}
			}
		}

		public void SetPtzProperty(int channelId, PTZControlProperty property, PtzPropertySetMode mode, double v1, double v2)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {property} {mode} {v1} {v2}");
				CheckTerminated();
				Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
					SetPtzProperty(device, channel, context, property, mode, v1, v2));
			}
		}

		/// <summary>
		/// Needs only a device, not a configured channel. The channel count is the number of video
		/// source configurations, or -1 if that query throws.
		/// </summary>
		public DeviceConfigurationData GetConfigurationData(DeviceConfigurationFlags flags)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{flags}");
				CheckTerminated();
				return Execute(GetCurrentConfig(), (device, context) => { return GetConfigurationData(device, context, flags); });
			}
		}

		/// <summary>
		/// Passes createFallbackChannel so options can be read for a channel the worker has not
		/// configured yet; such a channel is built on the fly from its stored data.
		/// </summary>
		public ConfigurationData GetConfigurationData(int channelId, VMSManagedDevices.ConfigurationFlags flags)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {flags}");
				CheckTerminated();
				return Execute(GetCurrentConfig(), channelId, (device, channel, context) => { return GetConfigurationData(device, channel, context, flags); }, true);
			}
		}

		/// <summary>
		/// For an output whose configured mode includes Bistable, the requested state is inverted
		/// before it is sent. For example, activate=true sends false. Outputs with no matching
		/// config are sent as requested.
		/// </summary>
		public void SetDigitalOutputState(string outputId, bool activate)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{outputId} {activate}");
				CheckTerminated();
				Execute(GetCurrentConfig(), (device, context) =>
				{
					var digitalOutputcfg = device.DigitalOutputConfigs?.FirstOrDefault(x => x.Token == outputId);
					if (digitalOutputcfg?.Mode.HasFlag(DigitalOutput.OutputMode.Bistable) == true)
					{
						activate = !activate;
					}

					device.Client.SetRelayOutputState(outputId, activate, context);
				});
			}
		}

		public EdgeRecordingData GetEdgeRecordingData(int channelId, DateTime from, DateTime till)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {from} {till}");
				CheckTerminated();

				// The range is normalized in two steps. Example: from = tomorrow, till =
				// yesterday. The first step sets till to now, which is still before from, so the
				// second sets till to from plus one day.
				if (till < from)
				{
					till = DateTime.UtcNow;
				}

				if (till < from)
				{
					till = from + TimeSpan.FromDays(1);
				}

				EdgeRecordingData edgeRecordingData =
					Execute(GetCurrentConfig(), channelId, (device, channel, context) => GetEdgeRecordingDataInternal(device, channel, context, from, till));
				// A null result covers a missing search or replay service and an empty recording
				// summary. It becomes an empty event list over the requested window.
				if (edgeRecordingData == null)
				{
					edgeRecordingData = new EdgeRecordingData
					{
						FromUtc = @from,
						UntilUtc = till,
						Events = new List<EdgeRecordingEvent>()
					};
				}

				return edgeRecordingData;
			}
		}

		/// <summary>
		/// Asks the worker to re-check a live channel with a reset. Channels without a token source
		/// are ignored, and a request is not duplicated when an update with reset is already
		/// pending.
		/// </summary>
		public void CheckConfiguration(int channelId)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId}");
				lock (_configLock)
				{
					CheckTerminated();

					ChannelConfigSource configSource = _channelConfigSources.GetValueOrDefault(channelId);
					if (configSource?.CancellationTokenSource == null)
					{
						return;
					}

					if (configSource.IsUpdateRequested && configSource.Reset)
					{
						return;
					}

					configSource.IsUpdateRequested = true;
					configSource.Reset = true;
				}

				_event.Set();
			}
		}

		/// <summary>
		/// A missing or unparsable request falls back to a default LogRequest. The reply is always
		/// compressed and isCompressed is always true.
		/// </summary>
		public string GetDeviceLog(string requestData, out bool isCompressed)
		{
			LogRequest logRequest;
			try
			{
				logRequest = Serializer.Default.Deserialize<LogRequest>(requestData ?? string.Empty) ?? new LogRequest();
			}
			catch
			{
				logRequest = new LogRequest();
			}

			var response = OnvifLogger.GetLog(_deviceId, logRequest);
			var result = VMSManagedDevices.Serialization.Helpers.Compress(Serializer.Default.Serialize(response));
			isCompressed = true;
			return result;
		}

		/// <summary>
		/// Only traces the call; the status is not stored.
		/// </summary>
		public void UpdateDeviceStatus(int channelId, DeviceStatus status)
		{
			using (Logger.Default.BeginScope(GetLogScope()))
			{
				Logger.Default.LogTrace($"{channelId} {status}");
			}
		}

		#endregion

		#region Methods

		public void SaveToDeviceLog(int channelId, int level, string text)
		{
			// A level that is not defined in LogLevel is written as Warning.
			LogLevel logLevel = Enum.IsDefined(typeof(LogLevel), level) ? (LogLevel) level : LogLevel.Warning;
			using (Logger.Default.BeginScope(GetLogScope(channelId)))
			{
				Logger.Default.Log(logLevel, text);
			}
		}

		/// <summary>
		/// Parses a command from text and runs it against the channel's video source. Any
		/// exception, including an unknown command from the default branch, is caught, logged and
		/// returned as Success = false with its message, so the caller still gets a serialized
		/// response.
		/// </summary>
		public string ExecuteDeviceCommand(int channelId, string text)
		{
			using (Logger.Default.BeginScope(GetLogScope(channelId)))
			{
				DeviceCommandResponse response = new DeviceCommandResponse();
				try
				{
					DeviceCommand deviceCommand = DeviceCommandRequest.ParseDeviceCommand(text);
					response.DeviceCommand = deviceCommand;
					switch (deviceCommand)
					{
						case DeviceCommand.GetImagingConfiguration:
						{
							var r = Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
							{
								var profileToken = channel.GetProfileToken(StreamKind.MainStream);
								// The video source token comes from the main-stream profile. If
								// that profile has no video source configuration, a null token is
								// passed on as it is.
								var sourceToken = device.Client.GetProfileConfiguration(profileToken, context)?.VideoSourceConfiguration?.SourceToken;
								var imagingConfiguration = device.Client.GetImagingSettings(sourceToken, context);
								var imagingConfigurationOptions = device.Client.GetImagingOptions(sourceToken, context);
								return new DeviceCommandResponse.SetImagingConfigurationResponse
								{
									ImagingConfiguration = imagingConfiguration,
									ImagingConfigurationOptions = imagingConfigurationOptions
								};
							});
							response.Response = r;
							response.Success = true;
							break;
						}
						case DeviceCommand.SetImagingConfiguration:
						{
							var r = DeviceCommandRequest.ParseRequest<DeviceCommandRequest.SetImagingConfigurationRequest>(text);
							var imagingConfiguration = r.ImagingConfiguration;
							var response1 = Execute(GetCurrentConfig(), channelId, (device, channel, context) =>
							{
								var profileToken = channel.GetProfileToken(StreamKind.MainStream);
								var sourceToken = device.Client.GetProfileConfiguration(profileToken, context)?.VideoSourceConfiguration?.SourceToken;
								// Settings are written first, then read back from the device with
								// their options, and the response carries what was read back.
								device.Client.SetImagingSettings(sourceToken, imagingConfiguration, true, context);
								var iconfiguration = device.Client.GetImagingSettings(sourceToken, context);
								var imagingConfigurationOptions = device.Client.GetImagingOptions(sourceToken, context);
								return new DeviceCommandResponse.SetImagingConfigurationResponse
								{
									ImagingConfiguration = iconfiguration,
									ImagingConfigurationOptions = imagingConfigurationOptions
								};
							});
							response.Response = response1;
							response.Success = true;
							break;
						}
						default:
							throw new ArgumentOutOfRangeException(nameof(DeviceCommand), $"{deviceCommand}");
					}
				}
				catch (Exception e)
				{
					Logger.Default.LogWarning(e);
					response.Success = false;
					response.Message = e.Message;
				}

				return response.Serialize();
			}
		}

		/// <summary>
		/// Builds a Channel from the device's options at this channel index plus the host's data
		/// string. The data string holds separate ONVIF, RTSP and edge sections, and missing parts
		/// are filled with device defaults. Throws OnvifException when the device has no video
		/// source at this index.
		/// </summary>
		internal static Channel CreateChannel(Device device, int channelId, string data, CancellationToken cancellationToken, Context context)
		{
			var configOptions = GetChannelConfigurationOptions(device, channelId, context);
			if (configOptions == null || configOptions.OnvifConfigurationOptions?.VideoSourceConfiguration?.Token == null)
			{
				throw new OnvifException("Video source is not found");
			}

			var configuration = new ChannelConfiguration(
				ConfigSerializer.Default.GetElement<OnvifConfiguration>(data, DeviceModelFeature.ChannelOnvif),
				ConfigSerializer.Default.GetElement<RtspConfiguration>(data, DeviceModelFeature.ChannelRtsp),
				ConfigSerializer.Default.GetElement<EdgeConfiguration>(data, DeviceModelFeature.ChannelEdge));
			var effectiveConfiguration = CreateEffectiveChannelConfiguration(configuration, configOptions);
			return new Channel(channelId, configOptions.OnvifConfigurationOptions.VideoSourceConfiguration.Token, effectiveConfiguration, data, cancellationToken);
		}

		internal Device GetDevice()
		{
			lock (_configLock)
			{
				return _device;
			}
		}

		/// <summary>
		/// A channel counts as ready once the worker has published it in the current snapshot.
		/// </summary>
		internal bool GetIsChannelReady(int channelId)
		{
			Config cCurrentConfig = GetCurrentConfig();
			return cCurrentConfig != null && cCurrentConfig.Channels?.ContainsKey(channelId) == true;
		}

		private void ApplyAudioEncoderConfiguration(Device device, Channel channel, Context context)
		{
			Logger.Default.LogTrace("");
			var profileToken = channel.GetProfileToken(StreamKind.MainStream);
			// A channel without a main-stream profile token gets no audio encoder change.
			if (profileToken == null)
			{
				return;
			}

			device.Client.SetCompatibleAudioEncoderConfiguration(profileToken, context);
		}

		/// <summary>
		/// Tries to set up audio output and decoder on the main-stream profile, then on the
		/// substream profile, and returns true with the profile that succeeded. It returns false
		/// when there is no main token, the device lists no audio outputs, or both attempts fail.
		/// Any exception gives false with a null token.
		/// </summary>
		private bool ApplyAudioOutputConfiguration(Device device, Channel channel, Context context, out string profileToken)
		{
			Logger.Default.LogTrace("");
			try
			{
				// first searching for audio output device
				var audioOutputs = device.Client.GetAudioOuptus(context);

				// Main stream
				profileToken = channel.GetProfileToken(StreamKind.MainStream);
				if (profileToken == null)
				{
					return false;
				}

				if (audioOutputs == null)
				{
					return false;
				}

				if (audioOutputs.Length == 0)
				{
					return false;
				}

				// Trying with main stream
				if (device.Client.SetupAudioOutput(profileToken, context) && device.Client.SetupAudioDecoder(profileToken, context))
				{
					return true;
				}

				// Sub stream
				var subStreamProfileToken = channel.GetProfileToken(StreamKind.SubStream);
				if (subStreamProfileToken == null)
				{
					return false;
				}

				if (device.Client.SetupAudioOutput(subStreamProfileToken, context) && device.Client.SetupAudioDecoder(subStreamProfileToken, context))
				{
					profileToken = subStreamProfileToken;
					return true;
				}

				// Everything failed
				return false;
			}
			catch (Exception)
			{
				profileToken = null;
				return false;
			}
		}

		/// <summary>
		/// Runs only the requested steps not yet marked in channel.ConfigurationFlags, so steps
		/// restored from a saved state are skipped. Example: request
		/// VideoEncoder|AudioEncoder|AudioOutput with VideoEncoder already set, and only the two
		/// audio steps run. Each flag is set once its step returns, whatever the device accepted.
		/// </summary>
		private void ApplyConfiguration(Device device, Channel channel, Context context, ConfigurationFlags configurationFlags)
		{
			Logger.Default.LogTrace($"ApplyConfiguration channelId={channel.Id} configurationFlags={configurationFlags} channel.ConfigurationFlags={channel.ConfigurationFlags}");
			if (channel.ConfigurationFlags.HasFlag(configurationFlags))
			{
				Logger.Default.LogDebug($"ApplyConfiguration channelId={channel.Id}, configurationFlags={configurationFlags}. All configuration flags are already set. No changes required.");
				return;
			}

			if (configurationFlags.HasFlag(ConfigurationFlags.VideoEncoder) && !channel.ConfigurationFlags.HasFlag(ConfigurationFlags.VideoEncoder))
			{
				Logger.Default.LogDebug($"ApplyConfiguration channelId={channel.Id}. VideoEncoder configuration update required.");
				ApplyVideoEncoderConfiguration(device, channel, context);
				channel.SetConfigurationFlag(ConfigurationFlags.VideoEncoder, true);
			}

			if (configurationFlags.HasFlag(ConfigurationFlags.AudioEncoder) && !channel.ConfigurationFlags.HasFlag(ConfigurationFlags.AudioEncoder))
			{
				Logger.Default.LogDebug($"ApplyConfiguration channelId={channel.Id}. AudioEncoder configuration update required.");
				ApplyAudioEncoderConfiguration(device, channel, context);
				channel.SetConfigurationFlag(ConfigurationFlags.AudioEncoder, true);
			}

			if (configurationFlags.HasFlag(ConfigurationFlags.AudioOutput) && !channel.ConfigurationFlags.HasFlag(ConfigurationFlags.AudioOutput))
			{
				Logger.Default.LogDebug($"ApplyConfiguration channelId={channel.Id}. AudioOutput configuration update required.");
				string audioOutputProfileToken;
				ApplyAudioOutputConfiguration(device, channel, context, out audioOutputProfileToken);
				channel.SetConfigurationFlag(ConfigurationFlags.AudioOutput, true);
				// The token found by ApplyAudioOutputConfiguration is stored even on failure, so a
				// null here means no usable audio output profile.
				channel.AudioOutputProfileToken = audioOutputProfileToken;
			}
		}

		private void ApplyDigitalOutputConfiguration(Device device, Context context)
		{
            if(device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// All configured outputs go to the device in one call. Nothing is sent when the device
			// has no digital output configs.
			var relayOutputConfigs = device.DigitalOutputConfigs?.ToArray();
			if (relayOutputConfigs == null)
			{
				return;
			}

			device.Client.SetDigitalOutputs(relayOutputConfigs, context);
		}

		private void ApplyVideoEncoderConfiguration(Device device, Channel channel, Context context)
		{
			Logger.Default.LogTrace("");
			// Main stream first, then substream. Cancellation is checked before each stream and
			// propagates. A device error on one stream is only logged, so the other stream is
			// still tried.
			foreach (StreamKind kind in new[] {StreamKind.MainStream, StreamKind.SubStream})
			{
				context.CancellationToken.ThrowIfCancellationRequested();
				try
				{
					VideoStreamConfiguration videoStreamConfiguration = channel.GetVideoStreamConfiguration(kind);
					// A stream without a profile token or encoder settings is skipped.
					if (videoStreamConfiguration?.ProfileToken == null || videoStreamConfiguration.VideoEncoderConfiguration == null)
					{
						continue;
					}

					device.Client.SetVideoEncoderConfiguration(videoStreamConfiguration.ProfileToken, videoStreamConfiguration.VideoEncoderConfiguration, context);
				}
				catch (Exception e)
				{
					Logger.Default.LogWarning(e);
				}
			}
		}

		/// <summary>
		/// Returns how long the worker may sleep before the next device clock check, and runs that
		/// check when it is due. It returns -1, meaning no deadline, when there is no device.
		/// </summary>
		private int CalculateWaitTime(Device currentDevice, Config config, ConfigWorkItem workItem, ref TimeSpan timeCheckTimeStamp, CancellationToken cancellationToken)
		{
			int waitTime;
			if (currentDevice != null)
			{
				if (ReferenceEquals(config.Device, currentDevice))
				{
					// The check is due when the work item asks for a reset or the 5-minute
					// timestamp has passed.
					if (workItem?.Reset == true || timeCheckTimeStamp < TimeStamp.GetTimeStamp())
					{
						var time = currentDevice.Client.GetDeviceTimeOffset(cancellationToken);

						if (time != null)
						{
							var time2 = currentDevice.Client.GetTimeOffset();
							// Example: the device reports 2.5 s, the client holds 1.0 s, the gap
							// is 1500 ms > 1000 ms, so 2.5 s is stored. A 0.4 s gap is left alone.
							if (Math.Abs(time.Value.TotalMilliseconds - time2.TotalMilliseconds) > _timeError.TotalMilliseconds)
							{
								Logger.Default.LogDebug($"SetTimeOffset {time}");
								currentDevice.Client.SetTimeOffset(time.Value);
							}
						}

						timeCheckTimeStamp = TimeStamp.GetTimeStamp() + TimeCheckDelay;
					}
				}
				else
				{
                    // The config passed in still holds the previous device right after a device
                    // change, because the worker refreshes it after this call. So the first check
                    // on a new device is postponed by a full interval.
                    timeCheckTimeStamp = TimeStamp.GetTimeStamp() + TimeCheckDelay;
				}

				waitTime = GetWaitTime(timeCheckTimeStamp - TimeStamp.GetTimeStamp());
			}
			else
			{
				waitTime = -1;
			}

			return waitTime;
		}

		/// <summary>
		/// Takes _configLock itself so it can be called with or without the lock held; Monitor
		/// locks are reentrant.
		/// </summary>
		private void CheckTerminated()
		{
			lock (_configLock)
			{
				if (_isTerminated)
				{
					throw new OnvifException("Device terminated");
				}
			}
		}

		/// <summary>
		/// Returns the lowercase hex SHA-256 of the UTF-8 text, always 64 characters. Null in gives
		/// null out, so two null inputs compare equal.
		/// </summary>
		private static string ComputeSha256Hash(string text)
		{
			if (text == null)
			{
				return null;
			}
			using (SHA256Managed sha256Hash = new SHA256Managed())
			{
				var hexBytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(text));
				var hash = new StringBuilder();
				foreach (var b in hexBytes)
				{
					hash.Append(b.ToString("x2"));
				}

				return hash.ToString();
			}
		}

		/// <summary>
		/// Re-enters ConfigurationWorker after any failure until the token is cancelled. Each
		/// re-entry starts with empty work items and channels and reloads the last published
		/// snapshot. Cancellation exceptions end a pass silently, and other exceptions are logged.
		/// </summary>
		private void ConfigurationThreadWorker(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					ConfigurationWorker(cancellationToken);
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception e)
				{
					Logger.Default.LogError(e, "Configuration worker failed");
				}
			}
		}

		/// <summary>
		/// Main worker loop. It sleeps until the nearest deadline or a Set, then repeatedly
		/// collects requests, drops cancelled work and channels, republishes the snapshot when
		/// needed, and configures one due channel per inner pass. It leaves the inner loop only
		/// when nothing is due.
		/// </summary>
		private void ConfigurationWorker(CancellationToken cancellationToken)
		{
			var config = GetCurrentConfig();
			// Pending work keyed by channel id. A new request for a channel overwrites the pending
			// one, which restarts its back-off at zero.
			Dictionary<int, ConfigWorkItem> configWorkItems = new Dictionary<int, ConfigWorkItem>();
			var channels = new Dictionary<int, Channel>();
			var previousTimeCheckTimeStamp = TimeStamp.GetTimeStamp();

			int waitTimeDevice = -1;
			int waitTimeItem = -1;
			Device currentDevice = null;
			while (true)
			{
				using (Logger.Default.BeginScope(GetLogScope()))
				{
					// The smaller non-negative wait of item and device wins. For example, {-1,
					// 300} gives 300, and {-1, -1} gives -1 when there is no deadline at all.
					int waitTime = GetLeastWaitTime(new[] {waitTimeItem, waitTimeDevice});
					Logger.Default.LogDebug($"Wait {waitTime}");
					_event.Wait(cancellationToken, waitTime);
					while (true)
					{
						cancellationToken.ThrowIfCancellationRequested();
						Device device;
						int deviceId;
						lock (_configLock)
						{
							device = _device;
							deviceId = _deviceId;
							foreach (var source in _channelConfigSources.Values)
							{
								if (source.IsUpdateRequested)
								{
									// Every path that sets IsUpdateRequested has already stored
									// ChannelConfig, so the Id read here is available.
									configWorkItems[source.ChannelConfig.Id] = new ConfigWorkItem
									{
										CancellationToken = source.CancellationToken,
										ChannelConfig = source.ChannelConfig,
										Delay = new Delay(TimeSpan.Zero, DelayStep, DelayMax),
										Reset = source.Reset,
										TimeStamp = TimeStamp.GetTimeStamp()
									};
									source.IsUpdateRequested = false;
									source.Reset = false;
								}
							}
						}

						// Items whose channel was deactivated or given new data were cancelled by
						// the setters and are dropped here.
						configWorkItems = configWorkItems
							.Where(x => !x.Value.CancellationToken.IsCancellationRequested)
							.ToDictionary(x => x.Key, x => x.Value);

						var nextItem = GetNextItem(configWorkItems.Values);
						// An item counts as due if its timestamp is at most 15 ms ahead of now.
						// Otherwise waitTimeItem is the remaining time; for example, 1200 ms ahead
						// gives about 1201.
						var item = nextItem != null && nextItem.TimeStamp <= TimeStamp.GetTimeStamp() + TimeSpan.FromMilliseconds(15) ? nextItem : null;
						waitTimeItem = item != null ? 0 : nextItem == null ? -1 : GetWaitTime(nextItem.TimeStamp - TimeStamp.GetTimeStamp());

						waitTimeDevice = CalculateWaitTime(device, config, item, ref previousTimeCheckTimeStamp, cancellationToken);

						// Channels whose token was cancelled are dropped. The snapshot is
						// republished only when the device changed or something was dropped.
						var newChannels = channels
							.Where(x => !x.Value.CancellationToken.IsCancellationRequested)
							.ToDictionary(x => x.Key, x => x.Value);

						if (!ReferenceEquals(config.Device, device) || newChannels.Count != channels.Count)
						{
							channels = newChannels;
							config = new Config(device, channels, deviceId);
							SetCurrentConfig(config);
						}

						using (Logger.Default.BeginScope(new Dictionary<string, object>
						{
							["DeviceId"] = config.DeviceId,
							["Host"] = config.Device?.NetworkConfig.GetHostLogString()
						}))
						{
							// Runs once per device change: digital outputs are pushed and
							// device.Reset is called before any channel is configured against the
							// new device.
							if (!ReferenceEquals(currentDevice, device))
							{
								ConfigureDevice(config);
								currentDevice = device;

								if (device != null)
								{
									device.Reset();
								}
							}
						}

						// Nothing is due, so the worker leaves the inner loop and sleeps until the
						// nearest deadline or the next Set.
						if (item == null)
						{
							break;
						}

						using (Logger.Default.BeginScope(new Dictionary<string, object>
						{
							["DeviceId"] = config.DeviceId,
							["Host"] = config.Device?.NetworkConfig.GetHostLogString(),
							["Channel"] = item.ChannelConfig?.Id
						}))
						{
							Logger.Default.LogInformation($"Check configuration channelId={item.ChannelConfig.Id} reset={item.Reset} step={item.Delay.Step}");
							var channelConfig = item.ChannelConfig;
							try
							{
								if (item.Reset)
								{
									config?.Device?.Reset();
								}

								// The Channel is bound to the work item's token, so a later cancel
								// of this channel's source also retires it from the published
								// snapshot.
								var channel = CreateChannel(config.Device, channelConfig.Id, channelConfig.Data, item.CancellationToken, config.Device.GetContext());

								// Execute looks channels up in a Config. A temporary one-channel
								// Config lets ConfigureChannel run before the channel is
								// published.
								var tempConfig = new Config(config.Device, new Dictionary<int, Channel> {[channel.Id] = channel}, config.DeviceId);
								var channelState = ConfigureChannel(tempConfig, channelConfig, false);
								// A cancel that arrived during configuration discards the result
								// instead of publishing a channel that is already out of date.
								item.CancellationToken.ThrowIfCancellationRequested();

								channels[channelConfig.Id] = channel;
								config = new Config(device, channels, deviceId);
								SetCurrentConfig(config);
								configWorkItems.Remove(channelConfig.Id);

								var csr = ChannelState.Serialize(channelState);
								var newConfig = new ChannelConfig(channelConfig.Id, channelConfig.Data, channelConfig.IsAudioEnabled, csr);
								// The host is told about the new state only when the serialized
								// state differs from the one it supplied.
								if (channelConfig.State != csr)
								{
									// Update config
									bool cfgUpdated = false;
									lock (_configLock)
									{
										var src = _channelConfigSources.GetValueOrDefault(channelConfig.Id);
										// The state is written back only if the source still holds
										// this same ChannelConfig object. If the host sent new
										// data in the meantime, that newer config is kept.
										if (src?.ChannelConfig == channelConfig)
										{
											src.ChannelConfig = newConfig;
											cfgUpdated = true;
										}
									}

									if (cfgUpdated)
									{
										Logger.Default.LogTrace("Channel config source updated");
									}

									Logger.Default.LogDebug($"Notify OnChannelStateUpdated {channelConfig.Id}");
									_eventHandler?.OnChannelStateUpdated(channelConfig.Id, csr);
								}

								Logger.Default.LogDebug($"Notify OnTransportConfigurationUpdated {channelConfig.Id}");
								_eventHandler?.OnTransportConfigurationUpdated(channelConfig.Id, channelState.Result.Transport);
								Logger.Default.LogInformation($"Channel {channelConfig.Id} Mainstream = {channelState.Result.Transport?.GetRtspDebugString(StreamKind.MainStream)}");
								Logger.Default.LogInformation($"Channel {channelConfig.Id} Substream  = {channelState.Result.Transport?.GetRtspDebugString(StreamKind.SubStream)}");
							}
							catch (OperationCanceledException)
							{
							}
							catch (Exception e)
							{
								Logger.Default.LogError(e);
								// Unauthorized web and SOAP faults become UnauthorizedException,
								// so the host sees the HResult of that exception.
								var exc = ProcessException(e);
								Logger.Default.LogInformation(exc.Message);

								Logger.Default.LogDebug($"Notify OnTransportConfigurationUpdated {channelConfig.Id}, Transport=null");
								_eventHandler?.OnTransportConfigurationUpdated(channelConfig.Id, null);
								Logger.Default.LogDebug($"Notify OnChannelError {channelConfig.Id} {exc.HResult}");
								_eventHandler?.OnChannelError(channelConfig.Id, exc.HResult, exc.Message);

								item.Delay.Increment();
								item.TimeStamp = TimeStamp.GetTimeStamp() + item.Delay.Value;
								item.Reset = true;
								Logger.Default.LogInformation($"Channel {channelConfig.Id} configuration failed: {e.HResult}. Channel configuration will be retried after {item.Delay.Value}.");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Configures one channel through Execute. It hashes the sorted profiles and the channel
		/// data, reuses flags from a saved state whose hashes both match, applies the remaining
		/// steps, re-hashes the profiles and returns a ChannelState with the transport settings.
		/// </summary>
		private ChannelState ConfigureChannel(Config tempConfig, ChannelConfig channelConfig, bool reset)
		{
			return Execute(tempConfig, channelConfig.Id, (device, channel, context) =>
			{
				if (reset)
				{
					device.Reset();
				}

				// Profiles are fetched in token order so the serialized list, and therefore its
				// hash, does not depend on the order in which the channel lists tokens.
				object[] profiles = channel
					.GetProfileTokens()
					.OrderBy(x => x)
					.Select(x => device.Client.GetMediaClient(context).GetProfile(x, context))
					.ToArray();

				var stateHash = ComputeSha256Hash(Serializer.Default.Serialize(profiles));
				var dataHash = ComputeSha256Hash(channel.Data);
				var state = ChannelState.Deserialize(channelConfig.State);
				// A saved state counts only if both the data hash and the live profile hash match
				// it. Otherwise every step is applied again.
				if (state?.StateHash != null && state.Result != null)
				{
					Logger.Default.LogDebug("Saved state exists");
					if (state.DataHash == dataHash && state.StateHash == stateHash)
					{
						Logger.Default.LogDebug("Apply saved state");
						channel.AudioOutputProfileToken = state.Result.AudioOutputProfileToken;
						channel.SetConfigurationFlag(state.Result.ConfigurationFlags, true);
					}
					else
					{
                        Logger.Default.LogDebug("Ignore saved state");
					}
				}

				// Video encoder settings are always applied. The two audio steps are added only
				// when audio is enabled.
				var onvifConfigurationFlags = ConfigurationFlags.VideoEncoder;
				if (channelConfig.IsAudioEnabled)
				{
					onvifConfigurationFlags |= ConfigurationFlags.AudioEncoder | ConfigurationFlags.AudioOutput;
				}
                
                ApplyConfiguration(device, channel, context, onvifConfigurationFlags);

				// The profile hash is recomputed after applying, because the applied settings
				// change the profiles. The next run can then match this saved state.
				profiles = channel
					.GetProfileTokens()
					.OrderBy(x => x)
					.Select(x => device.Client.GetMediaClient(context).GetProfile(x, context))
					.ToArray();
				stateHash = ComputeSha256Hash(Serializer.Default.Serialize(profiles));

				var transportConfiguration = GetTransportConfigurationInternal(device, channel, context, channelConfig.IsAudioEnabled);
				return new ChannelState
				{
					DataHash = dataHash,
					Network = device.NetworkConfig,
					Options = new ChannelStateRequestOptions
					{
						AudioEnabled = channelConfig.IsAudioEnabled
					},
					Result = new ChannelStateResult
					{
						Transport = transportConfiguration,
						AudioOutputProfileToken = channel.AudioOutputProfileToken,
						ConfigurationFlags = channel.ConfigurationFlags
					},
					StateHash = stateHash
				};
			});
		}

		/// <summary>
		/// Failures here are logged and swallowed, so a device that rejects its digital outputs
		/// still gets its channels configured.
		/// </summary>
		private void ConfigureDevice(Config config)
		{
			Logger.Default.LogDebug("Configuring device");
			try
			{
				if (config?.Device?.DigitalOutputConfigs != null)
				{
					Execute(config, ApplyDigitalOutputConfiguration);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception e)
			{
				Logger.Default.LogTrace(e);
				Logger.Default.LogInformation($"ApplyDigitalOutputConfiguration failed: {e.HResult}.");
			}
		}

		private void ContinuousFocus(Device device, Channel channel, double direction, Context context)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			if (channel == null)
			{
				throw new ArgumentNullException(nameof(channel));
			}

			if (channel.Configuration == null)
			{
				return;
			}

			// Autofocus is switched off before the continuous focus move starts.
			device.Client.SetAutoFocus(channel.GetProfileToken(StreamKind.MainStream), false, context);
			device.Client.ContinousFocus(channel.GetProfileToken(StreamKind.MainStream), direction, context);
		}

		private void ContinuousMove(Device device, Channel channel, PtzSpeed ptzSpeed, Context context)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			if (channel == null)
			{
				throw new ArgumentNullException(nameof(channel));
			}

			if (channel.Configuration == null)
			{
				return;
			}

			if (ptzSpeed.IsEmpty)
			{
				return;
			}

			// The requested speed is multiplied by the device's maximum continuous speed. An empty
			// request or an empty maximum sends nothing.
			var maxPtzSpeed = device.Client.GetContinousPtzSpeed(channel.GetProfileToken(StreamKind.MainStream), context);
			if (maxPtzSpeed.IsEmpty)
			{
				return;
			}

			device.Client.ContinousMove(channel.GetProfileToken(StreamKind.MainStream), maxPtzSpeed * ptzSpeed, context);
		}

		private static EdgeConfiguration CreateDefaultEdgeConfiguration(EdgeConfigurationOptions edgeConfigurationOptions)
		{
			return new EdgeConfiguration
			{
				AdjustTime = edgeConfigurationOptions.DefaultEdgeConfiguration.AdjustTime,
                TrustTimestamp = edgeConfigurationOptions.DefaultEdgeConfiguration.TrustTimestamp,
				RateControl = edgeConfigurationOptions.DefaultEdgeConfiguration.RateControl
			};
		}

		/// <summary>
		/// Default RTSP settings carry no values, so the transport code later falls back to UDP and
		/// to the URI's port.
		/// </summary>
		private static RtspConfiguration CreateDefaultRtspConfiguration(RtspConfigurationOptions rtspConfigurationOptions)
		{
			return new RtspConfiguration()
			{

			};
		}

		/// <summary>
		/// With no options, the host configuration is returned unchanged. Otherwise each of the
		/// three sections is replaced by its effective form, with defaults where the host gave
		/// none.
		/// </summary>
		private static ChannelConfiguration CreateEffectiveChannelConfiguration(ChannelConfiguration channelConfiguration, ChannelConfigurationOptions channelConfigurationOptions)
		{
			if (channelConfigurationOptions == null)
			{
				return channelConfiguration;
			}

			var onvifConfiguration = GetEffectiveOnvifConfiguration(channelConfiguration?.OnvifConfiguration, channelConfigurationOptions.OnvifConfigurationOptions);
			var rtspConfiguration = GetEffectiveRtspConfiguration(channelConfiguration?.RtspConfiguration, channelConfigurationOptions.RtspConfigurationOptions);
			var edgeConfiguration = GetEffectiveEdgeConfiguration(channelConfiguration?.EdgeConfiguration, channelConfigurationOptions.EdgeConfigurationOptions);
			return new ChannelConfiguration(onvifConfiguration, rtspConfiguration, edgeConfiguration);
		}

		private static VideoStreamConfiguration CreateVideoStreamConfiguration(string profileToken)
		{
			return new VideoStreamConfiguration
			{
				ProfileToken = profileToken,
				VideoEncoderConfiguration = new VideoEncoderConfiguration()
			};
		}

		/// <summary>
		/// Forwards only events whose key is in the monitored set. The set also holds -1, added by
		/// UpdateMonitoring, so events keyed -1 pass whenever any channel is monitored.
		/// </summary>
		private void DeviceEventMonitor_DeviceEventProcessed(object sender, DeviceEventMonitor.DeviceEventsArgs e)
		{
			if (_eventHandler == null)
			{
				return;
			}

			Logger.Default.LogTrace("");

			var monitoredChannels = _monitoredChannels;
			if (monitoredChannels == null)
			{
				return;
			}

			foreach (var pair in e.DeviceEvents)
			{
				if (monitoredChannels.Contains(pair.Key))
				{
					_eventHandler.OnDeviceEvent(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// Device-level call wrapper. It fails with OnvifException when there is no device, runs
		/// func with a context whose token is linked to both termination and device replacement,
		/// and maps unauthorized errors.
		/// </summary>
		private T Execute<T>(Config config, Func<Device, Context, T> func, [CallerMemberName] string caller = null)
		{
			if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}
			try
			{
				var device = config.Device;
				if (device == null)
				{
					throw new OnvifException("No device");
				}

				device.CancellationToken.ThrowIfCancellationRequested();

				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, device.CancellationToken))
				{
					var context = device.GetContext(cts.Token);
					return func(device, context);
				}
			}
			catch (Exception e)
			{
				Logger.Default.LogTrace(e);
				var exc = ProcessException(e);
				// An unmapped exception is rethrown with throw; so its stack trace is kept.
				if (ReferenceEquals(exc, e))
				{
					throw;
				}

				throw exc;
			}
		}

		private void Execute(Config config, Action<Device, Context> func, [CallerMemberName] string caller = null)
		{
			if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}
			Execute(config, (client, context) =>
			{
				func(client, context);
				return (object) null;
			}, caller);
		}

		/// <summary>
		/// Channel-level call wrapper. It finds the channel in the given snapshot or, if asked,
		/// builds a fallback from stored data. It links termination, device and channel tokens and
		/// logs the elapsed time with success or failure.
		/// </summary>
		private T Execute<T>(Config config, int channelId, Func<Device, Channel, Context, T> func, bool createFallbackChannel = false, [CallerMemberName] string caller = null)
		{
            if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}

			var sw = Stopwatch.StartNew();
			Logger.Default.LogDebug("{0} executing...", caller);
			Exception exc = null;
			try
			{
				var device = config.Device;
				if (device == null)
				{
					throw new OnvifException("No device");
				}

				device.CancellationToken.ThrowIfCancellationRequested();
				var channel = config.Channels?.GetValueOrDefault(channelId);

				if (channel == null && createFallbackChannel)
				{
					channel = GetFallbackChannel(config, channelId);
				}

				if (channel == null)
				{
					throw new OnvifException($"No channel {channelId}");
				}

				var channelToken = channel.CancellationToken;
				// A channel already retired by a setter fails here, before any device call.
				channelToken.ThrowIfCancellationRequested();
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, device.CancellationToken, channelToken))
				{
					var context = device.GetContext(cts.Token);
					return func(device, channel, context);
				}
			}
			catch (Exception e)
			{
				Logger.Default.LogTrace(e);
				exc = ProcessException(e);
				if (ReferenceEquals(exc, e))
				{
					throw;
				}

				throw exc;
			}
			finally
			{
				if (exc == null)
				{
					Logger.Default.LogDebug("{0} completed {1}", caller, sw.Elapsed);
				}
				else
				{
					Logger.Default.LogDebug("{0} failed {1} with {2}", caller, sw.Elapsed, exc.GetType());
				}
			}
		}

		private void Execute(Config config, int channelId, Action<Device, Channel, Context> func, bool createFallbackChannel = false, [CallerMemberName] string caller = null)
		{
			if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}
			Execute(config, channelId, (device, channel, context) =>
			{
				func(device, channel, context);
				return (object)null;
			}, createFallbackChannel, caller);
		}

		/// <summary>
		/// Assembles the options for one channel. The ONVIF options come from the device's video
		/// source at position channelId. The RTSP options list UDP, TCP and HTTP with the device's
		/// RTSP port as the default. The edge options are fixed.
		/// </summary>
		private static ChannelConfigurationOptions GetChannelConfigurationOptions(Device device, int channelId, Context context)
		{
			var deviceConfiguration = device.GetDeviceConfiguration(context);
			var videoSourceConfiguration = deviceConfiguration?.VideoSourceConfigurations.GetValueOrDefaultByIndex(channelId)?.GetVideoSourceConfiguration();
			var onvifConfigurationOptions = new OnvifConfigurationOptions
			{
				VideoSourceConfiguration = videoSourceConfiguration
			};
			// The default ONVIF configuration is what GetEffectiveOnvifConfiguration derives from
			// no host settings, that is, the device-chosen main and sub profiles.
			onvifConfigurationOptions.DefaultOnvifConfiguration = GetEffectiveOnvifConfiguration(null, onvifConfigurationOptions);

			var networkProtocol = device.Client.GetNetworkProtocols(context)?.FirstOrDefault(x => x.Name == NetworkProtocolType.RTSP);
			// The default port is the first port of the device's RTSP protocol entry, or null when
			// the device reports none.
			int? defaultPort = networkProtocol?.Port?.FirstOrDefault();

			var rtspConfigurationOptions = new RtspConfigurationOptions
			{
				SupportedRtspStreamTypes = new List<RtspStreamType>
				{
					RtspStreamType.UDP,
					RtspStreamType.TCP,
					RtspStreamType.HTTP
				},
				DefaultPort = defaultPort
			};

			EdgeConfigurationOptions universalServerConfigurationOptions = new EdgeConfigurationOptions()
			{
				HasAdjustTime = true,
				HasRateControl = true,
				HasTrustTimestamp = true,
				DefaultEdgeConfiguration = new EdgeConfiguration()
				{
					TrustTimestamp = true,
					AdjustTime = true,
					RateControl = false
				}
			};

			var channelConfigurationOptions = new ChannelConfigurationOptions
			{
				OnvifConfigurationOptions = onvifConfigurationOptions,
				RtspConfigurationOptions = rtspConfigurationOptions,
				EdgeConfigurationOptions = universalServerConfigurationOptions
			};
            return channelConfigurationOptions;
		}

		private DeviceConfigurationData GetConfigurationData(Device device, Context context, DeviceConfigurationFlags flags)
        {
			DeviceConfigurationData deviceConfigurationData = new DeviceConfigurationData();
			if (flags.HasFlag(DeviceConfigurationFlags.VideoChannels))
			{
				try
				{
					// Any failure of this query is reported as a count of -1 instead of an error.
					deviceConfigurationData.ChannelCount = device.Client.GetVideoSourceConfigurations(context).Count;
				}
				catch
				{
					deviceConfigurationData.ChannelCount = -1;
				}
			}

			return deviceConfigurationData;
        }

		private ConfigurationData GetConfigurationData(Device device, Channel channel, Context context, VMSManagedDevices.ConfigurationFlags flags)
		{
			ConfigurationData result = new ConfigurationData();
			if (flags.HasFlag(VMSManagedDevices.ConfigurationFlags.Configuration))
			{
				var channelConfigurationOptions = GetChannelConfigurationOptions(device, channel.Id, context);
				result.Configuration = GetConfigurationJson(channelConfigurationOptions);
			}

			if (flags.HasFlag(VMSManagedDevices.ConfigurationFlags.DigitalOutput))
			{
				result.DigitalOutputs = device.Client.GetDigitalOutputs(context);
			}

			// The digital input list is requested only when the device reports at least one input.
			if (flags.HasFlag(VMSManagedDevices.ConfigurationFlags.DigitalInput) && device.Client.GetDigitalInputCount(context) > 0)
			{
				var digitalInputs = device.Client.GetDigitalInputs(context)?.Select(digitalInput => new DigitalInput
				{
					Token = digitalInput.token,
					IsStateSupported = true
				}).ToList();

				result.DigitalInputs = digitalInputs;
			}

			if (flags.HasFlag(VMSManagedDevices.ConfigurationFlags.AudioInput))
			{
				var audioInputs = device.Client.GetAudioSources(context);
				if (audioInputs != null)
				{
					result.AudioInputs = audioInputs.Select(x => new AudioInput { Id = x}).ToList();
				}
			}

			if (flags.HasFlag(VMSManagedDevices.ConfigurationFlags.VcaRuleDefs))
			{
				result.VcaRuleDefs = device.Client.GetVcaRuleDefs(context)?.ToList();
			}

			return result;
		}

		/// <summary>
		/// Keys are the same feature names CreateChannel reads back from the channel data string.
		/// </summary>
		private static string GetConfigurationJson(ChannelConfigurationOptions options)
		{
			Dictionary<string, object> configDictionary = new Dictionary<string, object>
			{
				[DeviceModelFeature.ChannelOnvif] = options.OnvifConfigurationOptions,
				[DeviceModelFeature.ChannelRtsp] = options.RtspConfigurationOptions,
				[DeviceModelFeature.ChannelEdge] = options.EdgeConfigurationOptions
			};
			return ConfigSerializer.Default.Serialize(configDictionary);
		}

		private Config GetCurrentConfig()
		{
			return _currentConfig;
		}

		/// <summary>
		/// Lists edge recordings for the channel's profiles that overlap the requested window, each
		/// with a replay URI. It returns null when the search or replay service is missing or the
		/// device reports no recordings.
		/// </summary>
		private EdgeRecordingData GetEdgeRecordingDataInternal(Device device, Channel channel, Context context, DateTime from, DateTime till)
		{
			var searchClient = device.Client.GetSearchClient10(context);
			if (searchClient == null)
			{
				Logger.Default.LogInformation("Search service is not available.");
				return null;
			}

			var replayClient = device.Client.GetReplayClient10(context);
			if (replayClient == null)
			{
				Logger.Default.LogInformation("Replay service is not available.");
				return null;
			}

			var capabilities = replayClient.GetServiceCapabilities(context);
			if (capabilities == null)
			{
				Logger.Default.LogInformation("Replay service is not available.");
				return null;
			}

			var info = searchClient.GetRecordingSummary(context);
			Logger.Default.LogInformation($"Recording summary: {info?.NumberRecordings} recordings from {info?.DataFrom} until {info?.DataUntil}");

			if (info == null || info.NumberRecordings == 0)
			{
				return null;
			}

			// Results for all non-blank profile tokens are merged per recording token, keeping the
			// earliest start and the latest end. Search results without both times are dropped.
			// Each search asks for one more than the summary count.
			var recordings = channel
				.GetProfileTokens()
				.Where(x => !string.IsNullOrWhiteSpace(x))
				.SelectMany(profileToken => searchClient.GetRecordingSearchResults(profileToken, info.NumberRecordings + 1, context))
				.Where(x => x.EarliestRecordingSpecified && x.LatestRecordingSpecified)
				.GroupBy(x => x.RecordingToken)
				.Select(x => new
				            {
					            RecordingToken = x.Key,
					            EarliestRecording = x.Min(a => a.EarliestRecording),
					            LatestRecording = x.Max(a => a.LatestRecording)
				            });

			var timeDifference = device.GetTimeDifference(context.CancellationToken);
			var events = new List<EdgeRecordingEvent>();
			foreach (var recording in recordings)
			{
				// Device times are shifted by the time difference before comparing. Example:
				// window 10:00–11:00 and a recording ending at 09:59:59.5 is kept, because it lies
				// within the 1 s tolerance.
				if (recording.LatestRecording - timeDifference < @from - _timeError || recording.EarliestRecording - timeDifference > till + _timeError)
				{
					continue;
				}

				var replayUri = replayClient.GetReplayUri(recording.RecordingToken, RtspStreamType.UDP, context);
				if (string.IsNullOrEmpty(replayUri))
				{
					Logger.Default.LogInformation("Failed to get replay uri for {0}", recording.RecordingToken);
					continue;
				}

				events.Add(new EdgeRecordingEvent
				{
					FromUtc = recording.EarliestRecording,
					UntilUtc = recording.LatestRecording,
					ReplayUri = replayUri
				});
			}

			// The returned span covers the events found, or the requested window when none were
			// found. TimeOffset is the negated time difference.
			return new EdgeRecordingData
			{
				FromUtc = events.Select(x => x?.FromUtc).Min() ?? from,
				UntilUtc = events.Select(x => x?.UntilUtc).Max() ?? till,
				Events = events,
				TimeOffset = -timeDifference
			};
		}

		/// <summary>
		/// Host edge settings are kept as they are; only a missing section is replaced by the
		/// option defaults.
		/// </summary>
		private static EdgeConfiguration GetEffectiveEdgeConfiguration(EdgeConfiguration edgeConfiguration, EdgeConfigurationOptions edgeConfigurationOptions)
		{
			if (edgeConfiguration == null)
			{
				return CreateDefaultEdgeConfiguration(edgeConfigurationOptions);
			}

			return edgeConfiguration;
		}

		private static ImagingConfiguration GetEffectiveImagingConfiguration(ImagingConfiguration imagingConfiguration, ImagingConfigurationOptions imagingConfigurationOptions)
		{
            return imagingConfiguration;
		}

		/// <summary>
		/// Resolves which profiles serve the main stream and the substream. A host token is kept
		/// only if it is non-null and, when the device lists profiles, one of them. Otherwise the
		/// device default is used with empty encoder settings. Returns null when no main profile
		/// can be found at all.
		/// </summary>
		private static OnvifConfiguration GetEffectiveOnvifConfiguration(OnvifConfiguration onvifConfiguration, OnvifConfigurationOptions onvifConfigurationOptions)
		{
			if (onvifConfiguration == null)
			{
				onvifConfiguration = new OnvifConfiguration
				{
					MainStreamConfiguration = new VideoStreamConfiguration(),
					SubStreamConfiguration = new VideoStreamConfiguration()
				};
			}

			// Default main stream configuration
			var mainStreamProfileToken = onvifConfiguration.MainStreamConfiguration?.ProfileToken;
			var result = new OnvifConfiguration();
			// The comparison with false means that a missing profile list keeps the host token.
			// Only a list that exists but lacks the token replaces it.
			if (mainStreamProfileToken == null || onvifConfigurationOptions?.VideoSourceConfiguration?.ProfileConfigurations?.Any(x => x.Token == mainStreamProfileToken) == false)
			{
				mainStreamProfileToken = onvifConfigurationOptions?.VideoSourceConfiguration.GetMainStreamProfileToken();
				if (mainStreamProfileToken == null)
				{
					return null;
				}

				result.MainStreamConfiguration = CreateVideoStreamConfiguration(mainStreamProfileToken);
			}
			else
			{
				result.MainStreamConfiguration = onvifConfiguration.MainStreamConfiguration;
			}

			// Default substream configuration
			if (onvifConfiguration.SubStreamConfiguration == null)
			{
				return result;
			}
			var subStreamProfileToken = onvifConfiguration.SubStreamConfiguration?.ProfileToken;
			// A substream equal to the main stream is replaced as well, using the device's choice
			// of substream for that main profile.
			if (subStreamProfileToken == null || subStreamProfileToken == mainStreamProfileToken || onvifConfigurationOptions?.VideoSourceConfiguration?.ProfileConfigurations?.Any(x => x.Token == subStreamProfileToken) == false)
			{
				subStreamProfileToken = onvifConfigurationOptions?.VideoSourceConfiguration.GetSubStreamProfileToken(mainStreamProfileToken);
				result.SubStreamConfiguration = CreateVideoStreamConfiguration(subStreamProfileToken);
			}
			else
			{
				result.SubStreamConfiguration = onvifConfiguration.SubStreamConfiguration;
			}

			return result;
		}

		private static RtspConfiguration GetEffectiveRtspConfiguration(RtspConfiguration rtspConfiguration, RtspConfigurationOptions rtspConfigurationOptions)
		{
			if (rtspConfiguration == null)
			{
				return CreateDefaultRtspConfiguration(rtspConfigurationOptions);
			}

			return rtspConfiguration;
		}

		/// <summary>
		/// Builds a one-off Channel from the stored channel data when the snapshot has none. It
		/// throws when the snapshot's device is no longer current or no source exists for the id.
		/// </summary>
		private Channel GetFallbackChannel(Config config, int channelId)
		{
			ChannelConfig channelConfig;
			CancellationToken cancellationToken;
			lock (_configLock)
			{
				if (!ReferenceEquals(config.Device, _device))
				{
					throw new OnvifException("No device");
				}

				var configSource = _channelConfigSources.GetValueOrDefault(channelId);
				if (configSource == null)
				{
					throw new InvalidOperationException("No channel configuration");
				}

				channelConfig = configSource.ChannelConfig;
				cancellationToken = configSource.CancellationToken;
			}
			return CreateChannel(config.Device, channelConfig.Id, channelConfig.Data, cancellationToken, config.Device.GetContext(cancellationToken));
		}

		private static int GetLeastWaitTime(IEnumerable<int> time)
		{
			Logger.Default.LogTrace("");
			return time.Where(x => x >= 0).DefaultIfEmpty(-1).Min();
		}

		private static ConfigWorkItem GetNextItem(IEnumerable<ConfigWorkItem> workItems)
		{
			// The earliest timestamp comes first; cancelled items are skipped.
			return workItems
				.Where(x => !x.CancellationToken.IsCancellationRequested)
				.OrderBy(x => x.TimeStamp)
				.FirstOrDefault();
		}

		/// <summary>
		/// Builds the RTSP transport from the device's stream URIs. Host and credentials come from
		/// the network config, and path and port come from each URI. A configured port overrides
		/// the URI port; if both are missing, 554 is used.
		/// </summary>
		private TransportConfigRtsp GetTransportConfigurationInternal(Device device, Channel channel, Context context, bool audioEnabled)
		{
			var result = new TransportConfigRtsp {Username = device.NetworkConfig.Username, Password = device.NetworkConfig.Password};

			RtspStreamType rtspStreamType = channel.Configuration.RtspConfiguration?.RtspStreamType ?? RtspStreamType.UDP;
			result.RtpMode = Helpers.ToRtpMode(rtspStreamType);
			var port = channel.Configuration.RtspConfiguration?.Port ?? -1;
			var cUrl = device.Client.GetRtspUrl(channel.GetProfileToken(StreamKind.MainStream), rtspStreamType, context);
			var url = new Uri(cUrl.StreamUri);
			result.Path = url.PathAndQuery;
			// Example: no configured port (-1) and a URI without a port (Port -1) give 554. A URI
			// on port 8554 gives 8554.
			result.Port = port != -1 ? port : url.Port != -1 ? url.Port : 554;
			result.Host = device.NetworkConfig.Host;
			if (audioEnabled)
			{
				var flag = device.Client.GetIsAudioEncoderConfigurationCompatible(channel.GetProfileToken(StreamKind.MainStream), context);
				result.AudioEnabled = flag;
				if (!flag)
				{
					Logger.Default.LogWarning("Audio encoder configuration is not compatible.");
				}
			}

			var subStreamProfileToken = channel.GetProfileToken(StreamKind.SubStream);
			if (subStreamProfileToken != null)
			{
				// Substream errors are only logged, so the main-stream transport is still
				// returned.
				try
				{
					var cSubUrl = device.Client.GetRtspUrl(subStreamProfileToken, rtspStreamType, context);
					var subUrl = new Uri(cSubUrl.StreamUri);
					result.SubstreamPath = subUrl.PathAndQuery;
					result.SubstreamPort = port != -1 ? port : subUrl.Port != -1 ? subUrl.Port : 554;
					result.SubstreamHost = device.NetworkConfig.Host;
				}
				catch (Exception exc1)
				{
					Logger.Default.LogError(exc1);
				}
			}

			// The audio back channel is offered only when audio is enabled, an audio output
			// profile was found, and the device lists both audio outputs and decoder
			// configurations. It always uses HTTP mode.
			if (audioEnabled && channel.AudioOutputProfileToken != null)
			{
				var audioOutputs = device.Client.GetAudioOuptus(context)?.Any() == true;
				var audioDecoderConfigs = device.Client.GetAudioDecoderConfigurations(context)?.Any() == true;
				if (audioOutputs && audioDecoderConfigs)
				{
					RtspStreamType biDirectionalRtspStreamType = RtspStreamType.HTTP;
					result.AudioOutputRtpMode = Helpers.ToRtpMode(biDirectionalRtspStreamType);
					try
					{
						var cAudioOut = device.Client.GetRtspUrl(channel.AudioOutputProfileToken, biDirectionalRtspStreamType,
							context);
						var audioOut = new Uri(cAudioOut.StreamUri);
						result.AudioOutputPath = audioOut.PathAndQuery;
						result.AudioOutputPort = port != -1 ? port : audioOut.Port != -1 ? audioOut.Port : 554;
						result.AudioOutputHost = device.NetworkConfig.Host;
						result.AudioOutputEnabled = true;
					}
					catch (Exception e)
					{
						Logger.Default.LogError(e);
					}
				}
			}

			var edgeConfiguration = channel.Configuration.EdgeConfiguration;
			// Edge values left unset in the effective configuration become false.
			result.EdgeReplayConfig = new EdgeReplayConfig
			{
				AdjustTime = edgeConfiguration.AdjustTime ?? false,
				RateControl = edgeConfiguration.RateControl ?? false,
				TrustTimestamp = edgeConfiguration.TrustTimestamp ?? false
			};
			return result;
		}

		/// <summary>
		/// Converts a remaining time to whole milliseconds for waiting, rounding up so the worker
		/// does not wake early. Example: 1500.4 ms gives 1501, anything at or below zero gives 0,
		/// and values beyond int range give int.MaxValue.
		/// </summary>
		private static int GetWaitTime(TimeSpan time)
		{
			Logger.Default.LogTrace("time {0}", time);
			if (time <= TimeSpan.Zero)
			{
				return 0;
			}

			if (time.TotalMilliseconds > int.MaxValue - 1L)
			{
				return int.MaxValue;
			}

			return (int) time.TotalMilliseconds + 1;
		}

		/// <summary>
		/// Maps unauthorized errors to UnauthorizedException: a WebException with HTTP 401, or a
		/// FaultException whose code MessageFaultHelper treats as unauthorized. Every other
		/// exception is returned unchanged, and a failure inside the mapping also returns the
		/// original.
		/// </summary>
		private Exception ProcessException(Exception e)
		{
			try
			{
				var we = e as WebException;
				if (we != null)
				{
					if ((we.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
					{
						return new UnauthorizedException();
					}

					return e;
				}

				var fe = e as FaultException;
				if (fe != null)
				{
					if (MessageFaultHelper.IsUnauthorized(fe.Code))
					{
						return new UnauthorizedException();
					}

					return e;
				}

				return e;
			}
			catch
			{
			}

			return e;
		}

		/// <summary>
		/// Reports the transport from the host's saved state at once, before the worker runs. This
		/// happens only when caching is enabled, the state has a transport and network settings,
		/// those settings match the device, and the data hash matches the current data. Any error
		/// is logged and swallowed.
		/// </summary>
		private void QuickStart(Device device, ChannelConfig channelConfig)
		{
			Logger.Default.LogTrace("");
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			if (channelConfig == null)
			{
				throw new ArgumentNullException(nameof(channelConfig));
			}

			try
			{
				if (device.Client.OnvifClientOptions.DisableCache)
				{
					return;
				}

				if (channelConfig.State == null)
				{
					return;
				}

				var state = ChannelState.Deserialize(channelConfig.State);
				if (state?.Result?.Transport == null)
				{
					return;
				}

				if (state.Network == null)
				{
					return;
				}

				if (!device.NetworkConfig.IsEqual(state.Network))
				{
                    return;
				}

				if (ComputeSha256Hash(channelConfig.Data) != state.DataHash)
				{
					return;
				}

				// With audio now disabled, the cached transport is sent with audio turned off.
				if (!channelConfig.IsAudioEnabled)
				{
					state.Result.Transport.AudioEnabled = false;
				}

				Logger.Default.LogDebug($"Raise OnTransportConfigurationUpdated {channelConfig.Id} Transport.Path={state.Result.Transport?.Path}");
				_eventHandler?.OnTransportConfigurationUpdated(channelConfig.Id, state.Result.Transport);
			}
			catch (Exception e)
			{
				Logger.Default.LogInformation(e);
			}
		}

		private void SetCurrentConfig(Config value)
		{
			Logger.Default.LogTrace("");
			_currentConfig = value;
		}

		/// <summary>
		/// Maps a PTZ request to device calls. Continuous mode sends a speed vector, or a focus
		/// move for Focus. Stop ends focus or motion. Auto turns on autofocus only for Focus.
		/// AbsoluteSetting and Manual do nothing, and an unknown property in continuous mode
		/// throws.
		/// </summary>
		private void SetPtzProperty(Device device, Channel channel, Context context, PTZControlProperty property, PtzPropertySetMode mode,
			double v1, double v2)
		{
			switch (mode)
			{
				case PtzPropertySetMode.Continous:
				{
					switch (property)
					{
						case PTZControlProperty.Pan:
							ContinuousMove(device, channel, new PtzSpeed {Pan = v1}, context);
							break;
						case PTZControlProperty.Tilt:
							ContinuousMove(device, channel, new PtzSpeed {Tilt = v1}, context);
							break;
						case PTZControlProperty.Zoom:
							ContinuousMove(device, channel, new PtzSpeed {Zoom = v1}, context);
							break;
						case PTZControlProperty.Focus:
							ContinuousFocus(device, channel, v1, context);
							break;
						case PTZControlProperty.PanTilt:
							ContinuousMove(device, channel, new PtzSpeed {Pan = v1, Tilt = v2}, context);
							break;
						default:
							throw new ArgumentOutOfRangeException(nameof(property), property, null);
					}
                    break;
				}
				case PtzPropertySetMode.AbsoluteSetting:
				case PtzPropertySetMode.Manual:
				{
                    break;
				}
                case PtzPropertySetMode.Stop:
                {
	                if (property == PTZControlProperty.Focus)
	                {
		                device.Client.StopFocus(channel.GetProfileToken(StreamKind.MainStream), context);
	                }
	                else
	                {
						device.Client.StopMove(channel.GetProfileToken(StreamKind.MainStream), context);
	                }

                    break;
                }
				case PtzPropertySetMode.Auto:
				{
					if (property == PTZControlProperty.Focus)
					{
						device.Client.SetAutoFocus(channel.GetProfileToken(StreamKind.MainStream), true, context);
					}

					break;
				}
			}
		}

		/// <summary>
		/// An empty set stops the monitor. A non-empty set also gets -1 added so the event handler
		/// passes events keyed -1, and the monitor is started.
		/// </summary>
		private void UpdateMonitoring(DeviceEventMonitor monitor, IEnumerable<int> monitored)
		{
			Logger.Default.LogTrace("");
			var channels = new HashSet<int>(monitored);
			if (channels.Count > 0)
			{
				channels.Add(-1);
				monitor.Start();
			}
			else
			{
				monitor.Stop();
			}

			_monitoredChannels = channels;
		}

		/// <summary>
		/// Calls to it are removed unless DEBUG is defined. It polls once a second, at most five
		/// times, for an attached debugger.
		/// </summary>
		[Conditional("DEBUG")]
		private static void WaitDebugger()
		{
			for (int i = 0; i < 5; i++)
			{
				if (Debugger.IsAttached)
				{
					break;
				}

				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Before the first publish, the snapshot's DeviceId is -1, and that value is what appears
		/// in the log scope.
		/// </summary>
		private Dictionary<string, object> GetLogScope()
		{
			var config = GetCurrentConfig();
			if (config == null)
			{
				return new Dictionary<string, object>
				{
					["DeviceId"] = _deviceId
				};
			}

			return new Dictionary<string, object>
			{
				["DeviceId"] = config.DeviceId,
				["Host"] = config.Device?.NetworkConfig.GetHostLogString()
			};
		}

		/// <summary>
		/// Returns a fresh dictionary on every call, so adding the channel here never changes
		/// another scope.
		/// </summary>
		private Dictionary<string, object> GetLogScope(int channelId)
		{
			var scope = GetLogScope();
            scope["Channel"] = channelId;
			return scope;
		}

		#endregion

		internal static class CacheId
		{
			#region Static Fields and Constants

			public static readonly Func<string> Device = () => "Device";

			public static readonly Func<string> Profiles = () => "Profiles";

			#endregion

			#region Public Members

			/// <summary>
			/// Writes the current time to the Device cache entry, then to the Profiles entry
			/// through ResetProfiles.
			/// </summary>
			public static void ResetDevice(Context context)
			{
				Logger.Default.LogTrace("");
				context.UpdateCache(Device(), DateTime.Now, System.Runtime.Caching.ObjectCache.InfiniteAbsoluteExpiration);
				ResetProfiles(context);
			}

			public static void ResetProfile(string profileToken, Context context)
			{
				ResetProfiles(context);
			}

			public static void ResetProfiles(Context context)
			{
				context.UpdateCache(Profiles(), DateTime.Now, System.Runtime.Caching.ObjectCache.InfiniteAbsoluteExpiration, Device());
			}

			#endregion
		}

		#region Nested Types

		/// <summary>
		/// One channel's request as sent by the host: its data string, audio switch and saved
		/// serialized state. The worker compares instances by reference to detect newer data.
		/// </summary>
		private class ChannelConfig
		{
			#region Constructors and Destructors

			public ChannelConfig(int id, string data, bool isAudioEnabled, string state)
			{
				Id = id;
				Data = data;
				IsAudioEnabled = isAudioEnabled;
				State = state;
			}

			#endregion

			#region Public Properties

			public string Data { get; }

			public string DataHash { get; }

			public int Id { get; }

			public bool IsAudioEnabled { get; }

			public string State { get; }

			#endregion
		}

		/// <summary>
		/// Holds the host's wishes and pending request flags for one channel. A non-null
		/// CancellationTokenSource marks a live channel; cancelling it retires the channel's work
		/// item and published Channel.
		/// </summary>
		private class ChannelConfigSource
		{
			#region Fields

			private CancellationTokenSource _cancellationTokenSource;

			#endregion

			#region Public Properties

			public CancellationToken CancellationToken { get; private set; }

			public CancellationTokenSource CancellationTokenSource
			{
				get { return _cancellationTokenSource; }
				set
				{
					_cancellationTokenSource = value;
					// The token is kept in step with the source; with no source it is
					// CancellationToken.None, which never cancels.
					CancellationToken = _cancellationTokenSource?.Token ?? CancellationToken.None;
				}
			}

			public ChannelConfig ChannelConfig { get; set; }

			public bool IsActive { get; set; }

			public bool IsMonitored { get; set; }

			public bool IsUpdateRequested { get; set; }

			public bool Reset { get; set; }

			#endregion
		}

		/// <summary>
		/// Snapshot pairing a device with the channels configured on it, published through
		/// _currentConfig.
		/// </summary>
		private class Config
		{
			#region Constructors and Destructors

			public Config(Device device, IDictionary<int, Channel> channels, int deviceId)
			{
				Device = device;
				Channels = channels;
				DeviceId = deviceId;
			}

			#endregion

			#region Public Properties

			public IDictionary<int, Channel> Channels { get; }

			public Device Device { get; }

			public int DeviceId { get; }

			#endregion
		}

		/// <summary>
		/// A queued configuration attempt for one channel: the data to use, the time it is due, its
		/// back-off and whether the device state is reset first.
		/// </summary>
		private class ConfigWorkItem
		{
			#region Public Properties

			public CancellationToken CancellationToken { get; set; }

			public ChannelConfig ChannelConfig { get; set; }

			public Delay Delay { get; set; }

			public bool Reset { get; set; }

			public TimeSpan TimeStamp { get; set; }

			#endregion
		}

		/// <summary>
		/// Retry back-off that starts at Value and grows by Step on each Increment, never passing
		/// Maximum.
		/// </summary>
		private class Delay
		{
			#region Constructors and Destructors

			public Delay(TimeSpan value, TimeSpan step, TimeSpan maximum)
			{
				Value = value;
				Step = step;
				Maximum = maximum;
			}

			#endregion

			#region Public Properties

			public TimeSpan Maximum { get; }

			public TimeSpan Step { get; }

			public TimeSpan Value { get; private set; }

			#endregion

			#region Public Members

			public void Increment()
			{
				Value = Calculate(Value, Step, Maximum);
			}

			#endregion

			#region Methods

			/// <summary>
			/// Example with step 0.5 s and maximum 30 s: 29.8 s grows to 30.3 s and is clamped to
			/// 30 s. At 30 s it no longer grows.
			/// </summary>
			private static TimeSpan Calculate(TimeSpan value, TimeSpan step, TimeSpan maximum)
			{
				if (value < maximum)
				{
					value += step;
				}

				if (value > maximum)
				{
					value = maximum;
				}

				return value;
			}

			#endregion
		}

		/// <summary>
		/// Saved result of a channel configuration. It holds hashes of the data and the profiles,
		/// the network settings and the resulting transport and flags. It lets a later run reuse
		/// finished steps or replay the transport.
		/// </summary>
		private class ChannelState
		{
			#region Public Properties

			public string DataHash { get; set; }

			public NetworkConfig Network { get; set; }

			public ChannelStateRequestOptions Options { get; set; }

			public ChannelStateResult Result { get; set; }

			public string StateHash { get; set; }

			#endregion

			#region Public Members

			/// <summary>
			/// Blank or unparsable text gives null, so callers treat it as no saved state.
			/// </summary>
			public static ChannelState Deserialize(string json)
			{
				if (string.IsNullOrWhiteSpace(json))
				{
					return null;
				}

				try
				{
					return new ChannelState
					{
						DataHash = ConfigSerializer.Default.GetElement<string>(json, nameof(DataHash)),
						Options = ConfigSerializer.Default.GetElement<ChannelStateRequestOptions>(json, nameof(Options)),
						StateHash = ConfigSerializer.Default.GetElement<string>(json, nameof(StateHash)),
						Network = ConfigSerializer.Default.GetElement<NetworkConfig>(json, nameof(Network)),
						Result = ConfigSerializer.Default.GetElement<ChannelStateResult>(json, nameof(Result))
					};
				}
				catch
				{
				}

				return null;
			}

			public static string Serialize(ChannelState channelState)
			{
				var cfg = new Dictionary<string, object>
				{
					[nameof(DataHash)] = channelState.DataHash,
					[nameof(Options)] = channelState.Options,
					[nameof(StateHash)] = channelState.StateHash,
					[nameof(Network)] = channelState.Network,
					[nameof(Result)] = channelState.Result
				};
				// Property names become keys, the same names Deserialize reads back.
				return ConfigSerializer.Default.Serialize(cfg);
			}

			#endregion
		}
		#endregion
	}
}
