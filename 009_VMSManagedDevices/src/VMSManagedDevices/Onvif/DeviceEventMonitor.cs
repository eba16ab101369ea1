/*
 * Watches an ONVIF device's event stream on its own thread and turns each notification into
 * per-channel DeviceEvents batches, which it raises through DeviceEventProcessed. Start spawns
 * EventMonitorLoop. That loop reads the device capabilities, the analytics configuration and the
 * video sources, maps each source token to a channel index, and then runs the client's event
 * monitor until cancellation; Stop cancels it and joins the thread. Each notification topic is
 * classified by GetTopicCategory and GetEventCategory, parsed into typed DeviceEvent objects, and
 * grouped by channel in ProcessDeviceEvents. Motion reports also feed a nested
 * DeviceEventRepeater, whose timer re-sends motion-started events every 450 ms while any motion
 * source stays active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Logging;
using VMSManagedDevices.Onvif.Clients;
using VMSManagedDevices.Serialization;
using Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif
{
    /// <summary>
    /// One instance runs at most one monitor thread. A non-null _thread marks it as running, and
    /// Start and Stop are serialized by _monitorLock.
    /// </summary>
    internal class DeviceEventMonitor
    {
        /// <summary>
        /// Tracks which motion sources are currently reported active. While at least one is active,
        /// it raises DeviceEventReapeat every Interval with motion-started events. All mutable
        /// state is guarded by _syncLock, and the event is raised on a thread-pool timer thread
        /// outside that lock.
        /// </summary>
        private class DeviceEventRepeater : IDisposable
        {
            /// <summary>
            /// Updated is refreshed on every active report. Callback drops an entry only once
            /// Timeout holds a value earlier than now, so an entry whose Timeout stays null is kept
            /// until an inactive report or Reset removes it.
            /// </summary>
            public class EventData
            {
                public TimeSpan? Timeout;
                public TimeSpan Updated;
            }

            public class DeviceEventArgs : EventArgs

            {
                public DeviceEventArgs(IList<DeviceEvent> deviceEvents)
                {
                    DeviceEvents = deviceEvents;
                }
                public IList<DeviceEvent> DeviceEvents { get; }
            }

            private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(450);
            private readonly Timer _timer;
            /// <summary>
            /// Keyed by (topic, data item name), so separate topics or separate items of one topic
            /// count as separate active sources.
            /// </summary>
            public readonly Dictionary<Tuple<string, string>, EventData> MotionData = new Dictionary<Tuple<string, string>, EventData>();
            /// <summary>
            /// Keyed by (video source token, topic, item name). Item1 decides which per-source
            /// events Callback emits, and it may be null.
            /// </summary>
            public readonly Dictionary<Tuple<string, string, string>, EventData> VcaMotionData = new Dictionary<Tuple<string, string, string>, EventData>();
            private readonly object _syncLock = new object();
            /// <summary>
            /// The four flags are only ever set to true in this class; Reset leaves them unchanged.
            /// </summary>
            public bool MotionEnd;
            public bool MotionStart;
            public bool VcaMotionEnd;
            public bool VcaMotionStart;
            private bool _isDisposed;
            /// <summary>
            /// Mirrors whether the timer is armed, so CheckTimer calls Timer.Change only on a
            /// transition between idle and active.
            /// </summary>
            private bool _isWorking;

            public DeviceEventRepeater()
            {
                // A Timer built from just a callback has infinite due time and period, so it stays
                // idle until CheckTimer arms it.
                _timer = new Timer(Callback);
            }

            public void Dispose()
            {
                // A repeated Dispose does nothing. Once disposed, SetMotion and SetVcaMotion
                // ignore further reports.
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
                _timer.Dispose();
            }

            public string Debug()
            {
                lock (_syncLock)
                {
                    // The serialization runs under the lock so the dictionaries and flags are
                    // captured consistently while Set* calls arrive from the monitor thread.
                    return Serializer.Default.Serialize(this);
                }
            }

            public event EventHandler<DeviceEventArgs> DeviceEventReapeat;

            /// <summary>
            /// Runs when the event monitor reports Stopped. Emptying both maps lets CheckTimer
            /// disarm the timer, so motion seen before the stream ended is not repeated afterwards.
            /// </summary>
            public void Reset()
            {
                lock (_syncLock)
                {
                    MotionData.Clear();
                    VcaMotionData.Clear();
                    CheckTimer();
                }
            }

            /// <summary>
            /// An active report inserts the key or refreshes its Updated stamp, so a duplicate
            /// report just re-stamps it. An inactive report removes the key and does nothing if the
            /// key is absent. Example: ("A","State") and ("B","motion") are active and A reports
            /// false; B remains, so the timer keeps running.
            /// </summary>
            public void SetMotion(string topic, string name, bool value)
            {
                Logger.Default.LogDebug($"name = {name} value={value}");
                if (_isDisposed)
                {
                    return;
                }
                var key = new Tuple<string, string>(topic, name);
                lock (_syncLock)
                {
                    if (value)
                    {
                        MotionStart = true;
                        EventData eventData;
                        if (!MotionData.TryGetValue(key, out eventData))
                        {
                            eventData = new EventData();
                            MotionData[key] = eventData;
                        }
                        var now = TimeStamp.GetTimeStamp();
                        eventData.Updated = now;
                    }
                    else
                    {
                        MotionData.Remove(key);
                        if (!MotionEnd)
                        {
                            MotionEnd = true;
                        }
                    }
                    // Called on every path so the first active key arms the timer and removing the
                    // last one disarms it.
                    CheckTimer();
                }
            }

            /// <summary>
            /// Same bookkeeping as SetMotion, but per video source. A null videoSource is a valid
            /// tuple component and later yields a repeated event with a null token.
            /// </summary>
            public void SetVcaMotion(string videoSource, string topic, string name, bool value)
            {
                Logger.Default.LogDebug($"name = {name} value={value}");
                if (_isDisposed)
                {
                    return;
                }
                var key = new Tuple<string, string, string>(videoSource, topic, name);
                lock (_syncLock)
                {
                    if (value)
                    {
                        VcaMotionStart = true;
                        EventData eventData;
                        if (!VcaMotionData.TryGetValue(key, out eventData))
                        {
                            eventData = new EventData();
                            VcaMotionData[key] = eventData;
                        }
                        var now = TimeStamp.GetTimeStamp();
                        eventData.Updated = now;
                    }
                    else
                    {
                        VcaMotionData.Remove(key);
                        if (!VcaMotionEnd)
                        {
                            VcaMotionEnd = true;
                        }
                    }
                    CheckTimer();
                }
            }

            /// <summary>
            /// With no subscriber, the events built by Callback are discarded.
            /// </summary>
            protected virtual void OnRepeated(DeviceEventArgs e)
            {
                DeviceEventReapeat?.Invoke(this, e);
            }

            /// <summary>
            /// Each tick drops expired entries, then builds one started event per active VCA video
            /// source, plus one channel-less started event for plain motion when allowed. Example:
            /// VCA keys with sources "A", "A" and null, plus one MotionData entry, give Started(A)
            /// and Started(null) and no channel-less event.
            /// </summary>
            private void Callback(object state)
            {
                var now = TimeStamp.GetTimeStamp();
                var deviceEvents = new List<DeviceEvent>();
                lock (_syncLock)
                {
                    // ToList takes a snapshot because removing from a Dictionary while enumerating
                    // it throws. The lifted comparison is false when Timeout is null.
                    foreach (var keyValuePair in MotionData.Where(x => x.Value.Timeout < now).ToList())
                    {
                        MotionData.Remove(keyValuePair.Key);
                    }
                    foreach (var keyValuePair in VcaMotionData.Where(x => x.Value.Timeout < now).ToList())
                    {
                        VcaMotionData.Remove(keyValuePair.Key);
                    }
                    // Distinct collapses several topics or items of one source into a single
                    // event. Each event is created with Processed false, so ProcessDeviceEvent
                    // will forward it.
                    foreach (var videoSource in VcaMotionData.Select(x => x.Key.Item1).Distinct())
                    {
                        deviceEvents.Add(MotionEvent.Create(videoSource, true, false));
                    }
                    if (MotionData.Count != 0)
                    {
                        // All is true on an empty list, so plain motion alone yields the
                        // channel-less event. A per-source event with a null token suppresses it
                        // instead.
                        if (deviceEvents.All(x => x.VideoSourceToken != null))
                        {
                            deviceEvents.Add(MotionEvent.Create(true, false));
                        }
                    }
                    // Expiry may have emptied both maps, and this disarms the timer in that case.
                    CheckTimer();
                }
                // The event is raised after the lock is released, so subscribers run without
                // blocking Set* calls from the monitor thread.
                if (deviceEvents.Any())
                {
                    OnRepeated(new DeviceEventArgs(deviceEvents));
                }
            }

            /// <summary>
            /// Callers already hold _syncLock; Monitor locks are re-entrant, so taking it again
            /// here is allowed. Change(Interval, Interval) fires first after 450 ms and then every
            /// 450 ms, and Change(-1, -1) disables the timer.
            /// </summary>
            private void CheckTimer()
            {
                lock (_syncLock)
                {
                    Logger.Default.LogDebug(Debug);
                    var isChanged =
                        MotionData.Any() ||
                        VcaMotionData.Any();
                    if (isChanged == _isWorking)
                    {
                        return;
                    }
                    if (isChanged)
                    {
                        _timer.Change(Interval, Interval);
                        _isWorking = true;
                    }
                    else
                    {
                        _timer.Change(-1, -1);
                        _isWorking = false;
                    }
                }
            }
        }

        /// <summary>
        /// Tags a parsed event for ProcessDeviceEvent's switch. Its numbering differs from
        /// EventCategory, which is the topic classification used to choose a parser.
        /// </summary>
        private enum DeviceEventType
        {
            Vca = 0,
            DigitalInput = 1,
            DigitalOutput = 2,
            Motion = 3,
            CellMotion = 4
        }

        private enum EventCategory
        {
            Unknown = 0,
            Motion = 1,
            DigitalInput = 2,
            DigitalOutput = 3,
            Vca = 4
        }

        /// <summary>
        /// Derived from the first '/' segment of a topic by GetTopicCategory.
        /// </summary>
        private enum TopicCategory
        {
            Unknown = 0,
            Device = 1,
            VideoSource = 2,
            VideoAnalytics = 3,
            AudioSource = 4,
            AudioAnalytics = 5
        }

        /// <summary>
        /// A true Processed makes ProcessDeviceEvents and ProcessDeviceEvent skip the event.
        /// VideoSourceToken is looked up in the channel map to pick the channel index.
        /// </summary>
        private abstract class DeviceEvent
        {
            protected DeviceEvent(DeviceEventType eventType)
            {
                EventType = eventType;
            }

            public DeviceEventType EventType { get; }
            public bool Processed { get; set; }
            public string VideoSourceToken { get; set; }

            public virtual string GetText()
            {
                return $"Class={GetType()} EventType={EventType} VideoSourceToken={VideoSourceToken} Processed={Processed}";
            }
        }

        private abstract class MotionEvent : DeviceEvent
        {
            protected MotionEvent() : base(DeviceEventType.Motion)
            {
            }

            /// <summary>
            /// False gives a stopped event and true a started one. The parsers pass processed as
            /// !value, so stop events are marked processed and never reach DeviceEventProcessed.
            /// </summary>
            public static MotionEvent Create(bool value, bool processed)
            {
                return !value ? new MotionStoppedEvent {Processed = processed} : new MotionStartedEvent {Processed = processed};
            }

            public static MotionEvent Create(string videoSourceConfigurationToken, bool value, bool processed)
            {
                return !value
                    ? new MotionStoppedEvent {VideoSourceToken = videoSourceConfigurationToken, Processed = processed}
                    : new MotionStartedEvent {VideoSourceToken = videoSourceConfigurationToken, Processed = processed};
            }
        }

        private class MotionStartedEvent : MotionEvent
        {
            public override string GetText()
            {
                return
                    $"{"MotionStartedEvent"} EventType={EventType} VideoSourceToken={VideoSourceToken} Processed={Processed}";
            }
        }

        private class MotionStoppedEvent : MotionEvent
        {
            public override string GetText()
            {
                return
                    $"{"MotionStoppedEvent"} EventType={EventType} VideoSourceToken={VideoSourceToken} Processed={Processed}";
            }
        }

        private class CellMotionDetectedEvent : DeviceEvent
        {
            public CellMotionDetectedEvent(MotionInfo motionInfo) : base(DeviceEventType.CellMotion)
            {
            }

            public MotionInfo MotionInfo { get; private set; }

            public override string GetText()
            {
                return
                    $"{"CellMotionDetectedEvent"} EventType={EventType} VideoSourceToken={VideoSourceToken} Processed={Processed}";
            }
        }

        private class DigitalInputEvent : DeviceEvent
        {
            public DigitalInputEvent(string token, bool value) : base(DeviceEventType.DigitalInput)
            {
                Token = token;
                Value = value;
            }

            public string Token { get; }
            public bool Value { get; }

            public override string GetText()
            {
                return
                    $"{"DigitalInputEvent"} EventType={EventType} VideoSourceToken={VideoSourceToken} Token={Token} Value={Value} Processed={Processed}";
            }
        }

        private class DigitalOutputEvent : DeviceEvent
        {
            public DigitalOutputEvent(string token, bool value) : base(DeviceEventType.DigitalOutput)
            {
                Token = token;
                Value = value;
            }

            public string Token { get; }
            public bool Value { get; }

            public override string GetText()
            {
                return
                    $"{"DigitalOutputEvent"} EventType={EventType} VideoSourceToken={VideoSourceToken} Token={Token} Value={Value} Processed={Processed}";
            }
        }

        private class VcaEvent : DeviceEvent
        {
            public VcaEvent(string name) : base(DeviceEventType.Vca)
            {
                Name = name;
            }

            public string Name { get; }

            public override string GetText()
            {
                return
                    $"{"VcaEvent"} EventType={EventType} VideoSourceToken={VideoSourceToken} Name={Name} Processed={Processed}";
            }
        }

        /// <summary>
        /// Keyed by channel index, which is the position of the video source in
        /// GetVideoSourceConfigurations order, or -1 for events without a matching token.
        /// </summary>
        public class DeviceEventsArgs
        {
            public DeviceEventsArgs(Dictionary<int, DeviceEvents> deviceEvents)
            {
                DeviceEvents = deviceEvents;
            }

            public Dictionary<int, DeviceEvents> DeviceEvents { get; private set; }
        }

        /// <summary>
        /// Linked to the device's token, so either device cancellation or Stop ends the monitor
        /// loop.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly object _monitorLock = new object();
        private Device _device;
        private Thread _thread;

        public DeviceEventMonitor(Device device)
        {
            _device = device;
        }

        public event EventHandler<DeviceEventsArgs> DeviceEventProcessed;



        /// <summary>
        /// Does nothing while a thread is already running.
        /// </summary>
        public void Start()
        {
            Logger.Default.LogDebug();
            lock (_monitorLock)
            {
                if (_thread != null)
                {
                    return;
                }
                try
                {
                    // Stop clears _device, so a later Start fails here with an exception that is
                    // logged, and the method returns without a thread.
                    _cts = CancellationTokenSource.CreateLinkedTokenSource(_device.CancellationToken);
                }
                catch (Exception ex)
                {
                    Logger.Default.LogInformation(ex);
                    return;
                }
                // The lambda reads _device and _cts on the new thread. Stop cannot clear them
                // before joining, so the thread sees the values set here.
                var thread = new Thread(() => EventMonitorLoop(_device, _cts.Token));
                thread.Start();
                _thread = thread;
            }
        }

        /// <summary>
        /// Cancels the loop and waits, under the lock, for it to return. The using disposes _cts
        /// only after the thread is done with its token. Clearing _device means this instance
        /// cannot be started again.
        /// </summary>
        public void Stop()
        {
            Logger.Default.LogDebug();
            lock (_monitorLock)
            {
                if (_thread == null)
                {
                    return;
                }
                _cts.Cancel();
                using (_cts)
                {
                    _thread.Join();
                }
                _thread = null;
                _cts = null;
                _device = null;
            }
        }

        protected virtual void OnDeviceEventProcessed(DeviceEventsArgs e)
        {
            DeviceEventProcessed?.Invoke(this, e);
        }

        /// <summary>
        /// Runs on the monitor thread. Every exception, cancellation included, is logged rather
        /// than rethrown, so the thread always ends quietly. Missing pull-point support is only
        /// logged, and the loop still asks for an event monitor.
        /// </summary>
        private void EventMonitorLoop(Device device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            using (Logger.Default.BeginScope(new Dictionary<string, object>
                                            {
                                                ["DeviceId"] = device.DeviceId,
                                                ["Host"] = device.NetworkConfig.GetHostLogString()
                                            }))
            {
                try
                {
                    var context = device.GetContext(cancellationToken);
                    var deviceCapabilities = device.Client.GetDeviceCapabilities(context);
                    var isEventsSupported = deviceCapabilities.Events?.WSPullPointSupport == true;
                    if (!isEventsSupported)
                    {
                        Logger.Default.LogInformation("Device does not support pull point subscription.");
                    }
                    var analyticsConfiguration = device.Client.GetAnalyticsConfiguration(context);
                    // A null configuration is passed along, and ParseMessage then skips both VCA
                    // parsing and event-property lookup.
                    if (analyticsConfiguration == null)
                    {
                        Logger.Default.LogInformation("Analytics configuration is not found. VCA events will not be processed.");
                    }
                    var i = 0;

                    // Channel indexes follow the returned order, e.g. sources "VS1", "VS2" map to
                    // {VS1:0, VS2:1}. A duplicate or null SourceToken makes ToDictionary throw;
                    // the outer catch logs it and the loop ends.
                    var channels = device.Client.GetVideoSourceConfigurations(context)
                        .Select(x => x.SourceToken)
                        .ToDictionary(x => x, x => i++);
                    var eventMonitor = device.Client.GetEventMonitor(device.GetContext(cancellationToken));
                    if (eventMonitor == null)
                    {
                        Logger.Default.LogInformation("Unable to create event monitor");
                        return;
                    }
                    // The repeater lives only while the monitor runs, and leaving the block
                    // disposes it, which stops its timer.
                    using (var eventRepeater = new DeviceEventRepeater())
                    {
                        // Repeated motion batches go through the same ProcessDeviceEvents path,
                        // using the channel map built above.
                        EventHandler<DeviceEventRepeater.DeviceEventArgs> deviceEventArgsHandler = (sender, args) =>
                        {
                            ProcessDeviceEvents(args.DeviceEvents, channels);
                        };
                        eventRepeater.DeviceEventReapeat += deviceEventArgsHandler;

                        EventHandler<NotificationMessageEventArgs> eventHandler = (sender, args) =>
                        {
                            OnNotificationMessageReceived(args, analyticsConfiguration, channels, eventRepeater);
                        };
                        eventMonitor.MessageReceived += eventHandler;
                        // Clears active motion when the stream stops, so the repeater stops
                        // re-sending it.
                        EventHandler stoppedHandler = (sender, args) => { eventRepeater.Reset(); };
                        eventMonitor.Stopped += stoppedHandler;
                        try
                        {
                            // Once Start returns or throws, the finally detaches all three
                            // handlers before the using disposes the repeater.
                            eventMonitor.Start(cancellationToken);
                        }
                        finally
                        {
                            eventMonitor.Stopped -= stoppedHandler;
                            eventMonitor.MessageReceived -= eventHandler;
                            eventRepeater.DeviceEventReapeat -= deviceEventArgsHandler;
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    Logger.Default.LogDebug(ex);
                }
                catch (Exception ex)
                {
                    Logger.Default.LogWarning(ex);
                }
            }
        }

        /// <summary>
        /// Maps a full topic to the parser to use. Examples: "VideoSource/MotionAlarm" gives
        /// Motion, "Device/Trigger/Relay" gives DigitalOutput, and "RuleEngine/anything" gives Vca.
        /// </summary>
        private static EventCategory GetEventCategory(string topic)
        {
            topic = XmlUtils.RemoveNsPrefix(topic);
            var topicSplit = topic.Split('/');
            var topicCategory = GetTopicCategory(topic);
            if (topicCategory == TopicCategory.Unknown)
            {
                return EventCategory.Unknown;
            }
            // The first segment is dropped, so "Device/Trigger/DigitalInput" becomes
            // "Trigger/DigitalInput". The comparisons below are exact and case-sensitive.
            var topicFull = string.Join("/", topicSplit.Skip(1));
            switch (topicCategory)
            {
                case TopicCategory.VideoAnalytics:
                case TopicCategory.AudioAnalytics:
                    {
                        return EventCategory.Vca;
                    }
                case TopicCategory.VideoSource:
                    {
                        if (topicFull == "MotionDetection" || topicFull == "MotionAlarm")
                        {
                            return EventCategory.Motion;
                        }
                        if (topicFull == "FaceDetection" || topicFull == "TamperingDetection")
                        {
                            return EventCategory.Vca;
                        }
                    }
                    // A VideoSource topic not matched above falls through to Unknown.
                    break;
                case TopicCategory.Device:
                    {
                        if (topicFull == "Trigger/DigitalInput")
                        {
                            return EventCategory.DigitalInput;
                        }
                        if (topicFull == "Trigger/Relay")
                        {
                            return EventCategory.DigitalOutput;
                        }
                        if (topicFull == "VirtualInput")
                        {
                            return EventCategory.DigitalInput;
                        }
                    }
                    break;
                case TopicCategory.AudioSource:
                    {
                        if (topicFull == "AudioDetection")
                        {
                            return EventCategory.Vca;
                        }
                    }
                    break;
            }
            return EventCategory.Unknown;
        }

        /// <summary>
        /// Returns the bucket for a channel index, creating and storing it the first time that
        /// index appears in a batch.
        /// </summary>
        private DeviceEvents GetOrCreateDeviceEvents(Dictionary<int, DeviceEvents> events, int channelIndex)
        {
            events.TryGetValue(channelIndex, out var deviceEvents);
            if (deviceEvents == null)
            {
                deviceEvents = new DeviceEvents();
                events.Add(channelIndex, deviceEvents);
            }
            return deviceEvents;
        }

        /// <summary>
        /// "RuleEngine" is grouped with VideoAnalytics and "VirtualInput" with Device. Any other
        /// first segment, including a differently cased one, is Unknown.
        /// </summary>
        private static TopicCategory GetTopicCategory(string topic)
        {
            topic = XmlUtils.RemoveNsPrefix(topic);
            var topicSplit = topic.Split('/');
            if (topicSplit.Length < 1)
            {
                return TopicCategory.Unknown;
            }
            switch (topicSplit[0])
            {
                case "VideoSource":
                    {
                        return TopicCategory.VideoSource;
                    }
                case "VideoAnalytics":
                case "RuleEngine":
                    {
                        return TopicCategory.VideoAnalytics;
                    }
                case "Device":
                case "VirtualInput":
                    {
                        return TopicCategory.Device;
                    }
                case "AudioSource":
                    {
                        return TopicCategory.AudioSource;
                    }
                case "AudioAnalytics":
                    {
                        return TopicCategory.AudioAnalytics;
                    }
                default:
                    {
                        return TopicCategory.Unknown;
                    }
            }
        }

        /// <summary>
        /// Parses every message of one notification and sends them to ProcessDeviceEvents as a
        /// single batch. A failure in one message is logged and does not stop the others.
        /// </summary>
        private void OnNotificationMessageReceived(NotificationMessageEventArgs ea, AnalyticsConfiguration analyticsConfiguration,
            Dictionary<string, int> channels, DeviceEventRepeater deviceEventRepeater)
        {
            var deviceEvents = new List<DeviceEvent>();
            foreach (var messageHolder in ea.NotificationMessages)
            {
                try
                {
                    if (messageHolder == null)
                    {
                        continue;
                    }
                    // The lambda form defers XML formatting to the logger.
                    Logger.Default.LogInformation(() => "Message received \r\n" + XmlUtils.FormatXml(messageHolder.Message?.OuterXml));
                    // ParseMessage is a lazy iterator, so ToList runs all parsing inside this try,
                    // where its exceptions are caught.
                    var parsedEvents = ParseMessage(messageHolder, analyticsConfiguration, deviceEventRepeater)?.ToList();
                    if (parsedEvents == null || parsedEvents.Count == 0)
                    {
                        Logger.Default.LogInformation("Message not parsed.");
                        continue;
                    }
                    foreach (var parsedMessage in parsedEvents)
                    {
                        if (parsedMessage == null)
                        {
                            continue;
                        }
                        Logger.Default.LogInformation("Message parsed as {0}", parsedMessage.GetText());
                        deviceEvents.Add(parsedMessage);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.LogWarning(ex);
                }
            }
            ProcessDeviceEvents(deviceEvents, channels);
        }

        /// <summary>
        /// Reads the InputToken source item and the LogicalState data item, matching names
        /// case-insensitively. A missing token, null token value or missing state gives null.
        /// </summary>
        private DeviceEvent ParseDigitalInputMessage(Message message)
        {
            var tokenItem = message.Source?.SimpleItem?.FirstOrDefault(x => string.Equals(x.Name, "InputToken",
                                                                                StringComparison.OrdinalIgnoreCase));
            var valueItem = message.Data?.SimpleItem?.FirstOrDefault(x => string.Equals(x.Name, "LogicalState",
                                                                              StringComparison.OrdinalIgnoreCase));

            if (tokenItem == null)
            {
                Logger.Default.LogDebug("InputToken source not found");
                return null;
            }
            if (tokenItem.Value == null)
            {
                Logger.Default.LogDebug("ReferenceToken is null");
                return null;
            }

            if (valueItem == null)
            {
                Logger.Default.LogDebug("LogicalState data not found");
                return null;
            }

            // A value ParseAsBool cannot read counts as false, not as a failure.
            var value = XmlUtils.ParseAsBool(valueItem.Value) == true;
            Logger.Default.LogInformation("Set InputToken={0}, Value={1}", tokenItem.Value, value);
            return new DigitalInputEvent(tokenItem.Value, value);
        }

        /// <summary>
        /// Reads RelayToken and LogicalState. "active" and "inactive" are matched
        /// case-insensitively, and otherwise any integer is accepted with nonzero as true.
        /// Examples: "Active" gives true, "2" gives true, "0" gives false, and "on" is logged and
        /// gives null.
        /// </summary>
        private DeviceEvent ParseDigitalOutputMessage(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            if (message.Source?.SimpleItem == null)
            {
                Logger.Default.LogDebug("No sorces");
                return null;
            }
            if (message.Data?.SimpleItem == null)
            {
                Logger.Default.LogDebug("No data");
                return null;
            }

            var tokenItem = message.Source.SimpleItem.FirstOrDefault(x => String.Equals(x.Name, "RelayToken",
                                                                              StringComparison.OrdinalIgnoreCase));
            if (tokenItem != null)
            {
                var valueItem = message.Data.SimpleItem.FirstOrDefault(x => String.Equals(x.Name, "LogicalState",
                                                                                StringComparison.OrdinalIgnoreCase));

                if (valueItem != null)
                {
                    bool? value;
                    if (string.Equals(valueItem.Value, "active", StringComparison.OrdinalIgnoreCase))
                    {
                        value = true;
                    }
                    else
                    if (string.Equals(valueItem.Value, "inactive", StringComparison.OrdinalIgnoreCase))
                    {
                        value = false;
                    }
                    else
                    if (!int.TryParse(valueItem.Value, out var x))
                    {
                        value = null;
                    }
                    else
                    {
                        value = x != 0;
                    }

                    if (value.HasValue)
                    {
                        Logger.Default.LogInformation("Set RelayToken={0}, RelayLogicalState={1}, Value={2}", tokenItem.Value,
                                                        valueItem.Value, value);
                        return new DigitalOutputEvent(tokenItem.Value, value.Value);
                    }
                    Logger.Default.LogInformation("Failed to parse RelayToken={0}, RelayLogicalState={1}", tokenItem.Value,
                                                        valueItem.Value);
                }
            }
            else
            {
                Logger.Default.LogDebug("Ignored, relay token is empty");
            }
            return null;
        }

        /// <summary>
        /// As an iterator, this method checks its arguments only when enumeration starts. Only the
        /// first Topic.Any element's InnerText is used as the topic.
        /// </summary>
        private IEnumerable<DeviceEvent> ParseMessage(NotificationMessageHolderType messageHolder,
                             AnalyticsConfiguration analyticsConfiguration, DeviceEventRepeater deviceEventRepeater)
        {
            if (messageHolder == null)
            {
                throw new ArgumentNullException(nameof(messageHolder));
            }
            if (messageHolder.Message == null)
            {
                Logger.Default.LogTrace("message = null");
                yield break;
            }
            if (messageHolder.Topic?.Any == null)
            {
                Logger.Default.LogTrace("No topic specified");
                yield break;
            }
            var topic = messageHolder.Topic.Any.FirstOrDefault()?.InnerText;
            if (topic == null)
            {
                Logger.Default.LogTrace("No topic specified");
                yield break;
            }

            // The message body is deserialized against the ONVIF schema namespace before category
            // dispatch.
            var message = XmlUtils.Deserialize<Message>(messageHolder.Message, "http://www.onvif.org/ver10/schema");
            var eventCategory = GetEventCategory(topic);
            Logger.Default.LogDebug($"topic = {topic}, category= {eventCategory}");
            switch (eventCategory)
            {
                case EventCategory.Vca:
                    {
                        // VCA topics give no events from this branch without an analytics
                        // configuration.
                        if (analyticsConfiguration != null)
                        {
                            foreach (var parsedMessage in ParseVcaMessage(topic, message, analyticsConfiguration,
                                deviceEventRepeater).Where(parsedMessage => parsedMessage != null))
                            {
                                yield return parsedMessage;
                            }
                        }
                    }
                    break;
                case EventCategory.DigitalInput:
                    {
                        var parsedMessage = ParseDigitalInputMessage(message);
                        if (parsedMessage != null)
                        {
                            yield return parsedMessage;
                        }
                    }
                    break;
                case EventCategory.Motion:
                    {
                        var parsedMessage = ParseMotionMessage(topic, message, deviceEventRepeater);
                        if (parsedMessage != null)
                        {
                            yield return parsedMessage;
                        }
                    }
                    break;
                case EventCategory.DigitalOutput:
                    {
                        var parsedMessage = ParseDigitalOutputMessage(message);
                        if (parsedMessage != null)
                        {
                            yield return parsedMessage;
                        }
                    }
                    break;
                case EventCategory.Unknown:
                    break;
            }
            // This runs for every category, Unknown included, so one notification can yield both a
            // category event and a VcaEvent from the event-properties lookup.
            if (analyticsConfiguration != null)
            {
                foreach (var parsedMessage in ParseEventMessage(topic, message, analyticsConfiguration)
                    .Where(parsedMessage => parsedMessage != null))
                {
                    yield return parsedMessage;
                }
            }
        }

        /// <summary>
        /// Takes the first data item named State, motion or MotionActive, case-insensitively. An
        /// unreadable value returns null without touching the repeater. Otherwise the repeater is
        /// updated first and a started (unprocessed) or stopped (processed) event is returned.
        /// </summary>
        private DeviceEvent ParseMotionMessage(string topic, Message message, DeviceEventRepeater deviceEventRepeater)
        {
            var motionItem = message.Data?.SimpleItem?
                .FirstOrDefault(x => string.Equals(x.Name, "State", StringComparison.OrdinalIgnoreCase) ||
                                     string.Equals(x.Name, "motion", StringComparison.OrdinalIgnoreCase) ||
                                     string.Equals(x.Name, "MotionActive", StringComparison.OrdinalIgnoreCase));
            if (motionItem == null)
            {
                return null;
            }
            var motionValue = XmlUtils.ParseAsBool(motionItem.Value);
            if (motionValue == null)
            {
                return null;
            }
            deviceEventRepeater.SetMotion(topic, motionItem.Name, motionValue.Value);
            return MotionEvent.Create(motionValue.Value, !motionValue.Value);
        }

        /// <summary>
        /// Finds the analytics rule behind a notification and turns each data item described by
        /// that rule into events. As an iterator, it runs its null checks only when enumerated.
        /// </summary>
        private IEnumerable<DeviceEvent> ParseVcaMessage(string topic, Message message,
                             AnalyticsConfiguration analyticsConfiguration, DeviceEventRepeater deviceEventRepeater)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            if (analyticsConfiguration == null)
            {
                throw new ArgumentNullException(nameof(analyticsConfiguration));
            }
            if (deviceEventRepeater == null)
            {
                throw new ArgumentNullException(nameof(deviceEventRepeater));
            }
            var analyticsRuleConfiguration = analyticsConfiguration.AnalyticsRuleConfiguration;
            var sourceItems = message.Source?.SimpleItem;
            var dataItems = message.Data?.SimpleItem;

            var videoSourceConfigurationToken =
                sourceItems?.FirstOrDefault(x => string.Equals(x.Name, "VideoSourceConfigurationToken",
                    StringComparison.OrdinalIgnoreCase))?.Value;
            // Falls back to a "RuleName" item only when "Rule" is absent or has a null value.
            var ruleName = sourceItems?.FirstOrDefault(
                                x => string.Equals(x.Name, "Rule", StringComparison.OrdinalIgnoreCase))?.Value ??
                           sourceItems?.FirstOrDefault(
                               x => string.Equals(x.Name, "RuleName", StringComparison.OrdinalIgnoreCase))?.Value;

            var videoruleConfigurationToken =
                sourceItems?.FirstOrDefault(x => string.Equals(x.Name, "VideoruleConfigurationToken",
                    StringComparison.OrdinalIgnoreCase))?.Value;
            Logger.Default.LogInformation(
                $"VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoruleConfigurationToken={videoruleConfigurationToken} Rule={ruleName}");
            VaRule rule;
            if (string.IsNullOrEmpty(ruleName))
            {
                rule = analyticsRuleConfiguration.FindRuleByTopic(videoruleConfigurationToken, topic) ??
                       analyticsRuleConfiguration.FindRuleByTopic(topic);
            }
            else
            {
                // Tries the most specific match first: name within the rule configuration token,
                // then name alone, then topic with and without the token, and finally the first
                // rule returned by FindRules for that name.
                rule = analyticsRuleConfiguration.FindRule(videoruleConfigurationToken, ruleName) ??
                       analyticsRuleConfiguration.FindRule(ruleName) ??
                       analyticsRuleConfiguration.FindRuleByTopic(videoruleConfigurationToken, topic) ??
                       analyticsRuleConfiguration.FindRuleByTopic(topic) ??
                       analyticsRuleConfiguration.FindRules(ruleName).FirstOrDefault();
            }
            if (rule == null)
            {
                Logger.Default.LogInformation(
                    $"Rule not found. VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoruleConfigurationToken={videoruleConfigurationToken} Rule={ruleName}");
                yield break;
            }
            if (rule.ConfigDescription == null)
            {
                Logger.Default.LogInformation(
                    $"Rule.ConfigDescription=null. VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoruleConfigurationToken={videoruleConfigurationToken} Rule={ruleName}");
                yield break;
            }
            if (rule.ConfigDescription.Messages == null)
            {
                Logger.Default.LogInformation(
                    $"Rule.ConfigDescription.Messages=null. VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoruleConfigurationToken={videoruleConfigurationToken} Rule={ruleName}");
                yield break;
            }

            if (dataItems == null)
            {
                yield break;
            }
            var lowerTopic = XmlUtils.RemoveNsPrefix(topic);
            foreach (var item in dataItems)
            {
                var name = item.Name;
                var value = item.Value;
                // A data item matches each rule message description with a SimpleItemDescription
                // of exactly the same name, compared case-sensitively. Several matching
                // descriptions give several sets of events for one item.
                foreach (var itemDescription in rule.ConfigDescription.Messages
                    .Select(x => x?.Data?.SimpleItemDescription?.FirstOrDefault(d => d.Name == name))
                    .Where(x => x != null))
                {
                    var type = itemDescription.Type?.Name;
                    var dataType = XmlDataTypeConverter.Default.GetXmlDataType(type);
                    if (dataType == XmlDataTypeConverter.XmlDataType.Unknown)
                    {
                        Logger.Default.LogInformation(
                            $"Unsupported xml data type {type}. VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoruleConfigurationToken={videoruleConfigurationToken} Rule={ruleName}");
                        continue;
                    }
                    // The value is parsed by the described XML type and then coerced to a bool,
                    // which is the trigger state.
                    var triggered = Convert.ToBoolean(XmlDataTypeConverter.Default.Parse(value, dataType));
                    Logger.Default.LogDebug(
                        $"Triggered = {triggered}. VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoruleConfigurationToken={videoruleConfigurationToken} Rule={ruleName}");
                    // Motion-detector rules also drive the repeater's VCA motion tracking and
                    // yield a motion event for the video source, before any VcaEvent.
                    if (lowerTopic.ToLowerInvariant().Contains("motiondetector/motion") ||
                        rule.ConfigDescription.Name.Name.ToLowerInvariant().Contains("motiondetector"))
                    {
                        deviceEventRepeater.SetVcaMotion(videoSourceConfigurationToken, topic, name, triggered);
                        yield return MotionEvent.Create(videoSourceConfigurationToken, triggered, !triggered);
                    }
                    if (!triggered)
                    {
                        continue;
                    }
                    // A triggered item yields a VcaEvent whose id combines the rule configuration
                    // name and the data item name.
                    yield return new VcaEvent(VaRule.GetRuleId(rule.Config.Name, name))
                                 {
                                     VideoSourceToken = videoSourceConfigurationToken
                                 };
                }
            }
        }

        /// <summary>
        /// Looks the namespace-stripped topic up in the event properties configuration. Only a
        /// found and supported message yields a VcaEvent, carrying that message's Id and the video
        /// source token.
        /// </summary>
        private IEnumerable<DeviceEvent> ParseEventMessage(string topic, Message message,
                             AnalyticsConfiguration analyticsConfiguration)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            if (analyticsConfiguration == null)
            {
                throw new ArgumentNullException(nameof(analyticsConfiguration));
            }
            var eventPropertiesConfiguration = analyticsConfiguration.EventPropertiesConfiguration;
            var sourceItems = message.Source?.SimpleItem;

            var videoSourceConfigurationToken =
                sourceItems?.FirstOrDefault(x => string.Equals(x.Name, "VideoSourceConfigurationToken",
                    StringComparison.OrdinalIgnoreCase))?.Value;
            var videoAnalyticsConfigurationToken =
                sourceItems?.FirstOrDefault(x => string.Equals(x.Name, "VideoAnalyticsConfigurationToken",
                    StringComparison.OrdinalIgnoreCase))?.Value;
            Logger.Default.LogInformation(
                $"VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoAnalyticsConfigurationToken={videoAnalyticsConfigurationToken}");

            var cleanTopic = XmlUtils.RemoveNsPrefix(topic);
            var vaMessage = eventPropertiesConfiguration.FindMessageByCleanTopic(cleanTopic);
            if (vaMessage == null)
            {
                Logger.Default.LogInformation(
                    $"Message not found. Topic={topic} VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoAnalyticsConfigurationToken={videoAnalyticsConfigurationToken}");
                yield break;
            }
            if (!vaMessage.IsSupported)
            {
                Logger.Default.LogInformation(
                    $"Message not supported. Topic={topic} VideoSourceConfigurationToken={videoSourceConfigurationToken} VideoAnalyticsConfigurationToken={videoAnalyticsConfigurationToken}");
                yield break;
            }
            yield return new VcaEvent(vaMessage.Id)
                         {
                             VideoSourceToken = videoSourceConfigurationToken
                         };
        }

        /// <summary>
        /// Merges one unprocessed event into its channel bucket. The cast in each case relies on
        /// EventType matching the concrete subclass, which each constructor sets.
        /// </summary>
        private void ProcessDeviceEvent(DeviceEvent deviceEvent, Dictionary<int, DeviceEvents> events, Dictionary<string, int> channels)
        {
            if (deviceEvent == null)
            {
                throw new ArgumentNullException(nameof(deviceEvent));
            }
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }
            if (channels == null)
            {
                throw new ArgumentNullException(nameof(channels));
            }
            if (deviceEvent.Processed)
            {
                return;
            }
            // Example: with {VS1:0, VS2:1}, token "VS2" gives 1, while an unknown or null token
            // gives -1.
            var idChannel = deviceEvent.VideoSourceToken != null && channels.TryGetValue(deviceEvent.VideoSourceToken, out var x)
                ? x
                : -1;
            switch (deviceEvent.EventType)
            {
                case DeviceEventType.Vca:
                    {
                        var vcaEvent = (VcaEvent)deviceEvent;
                        var deviceEvents = GetOrCreateDeviceEvents(events, idChannel);
                        if (deviceEvents.VcaEvents == null)
                        {
                            deviceEvents.VcaEvents = new List<string>();
                        }
                        // VCA names are appended, so repeats within a batch are kept.
                        deviceEvents.VcaEvents.Add(vcaEvent.Name);
                    }
                    break;
                case DeviceEventType.DigitalInput:
                    {
                        var digitalInputEvent = (DigitalInputEvent)deviceEvent;
                        var deviceEvents = GetOrCreateDeviceEvents(events, idChannel);
                        if (deviceEvents.DigitalInputStates == null)
                        {
                            deviceEvents.DigitalInputStates = new Dictionary<string, bool>();
                        }
                        // For inputs and outputs, the last value per token within a batch wins.
                        deviceEvents.DigitalInputStates[digitalInputEvent.Token] = digitalInputEvent.Value;
                    }
                    break;
                case DeviceEventType.DigitalOutput:
                    {
                        var digitalOutputEvent = (DigitalOutputEvent)deviceEvent;
                        var deviceEvents = GetOrCreateDeviceEvents(events, idChannel);
                        if (deviceEvents.DigitalOutputStates == null)
                        {
                            deviceEvents.DigitalOutputStates = new Dictionary<string, bool>();
                        }
                        deviceEvents.DigitalOutputStates[digitalOutputEvent.Token] = digitalOutputEvent.Value;
                    }
                    break;
                case DeviceEventType.Motion:
                    {
                        var deviceEvents = GetOrCreateDeviceEvents(events, idChannel);
                        // Only the presence of motion is recorded. Stop events are processed
                        // already and never get here.
                        deviceEvents.MotionInfo = new MotionInfo();
                    }
                    break;
                case DeviceEventType.CellMotion:
                    {
                        var cellMotionDetectedEvent = (CellMotionDetectedEvent)deviceEvent;
                        var deviceEvents = GetOrCreateDeviceEvents(events, idChannel);
                        deviceEvents.MotionInfo = cellMotionDetectedEvent.MotionInfo;
                    }
                    break;
            }
        }

        /// <summary>
        /// Groups a batch by channel and raises DeviceEventProcessed once for it. Calls come from
        /// the monitor thread and the repeater's timer thread, each with its own dictionary. A null
        /// or empty batch, or one whose events are all processed or failed, raises nothing.
        /// </summary>
        private void ProcessDeviceEvents(IList<DeviceEvent> events, Dictionary<string, int> channels)
        {
            if (events == null || events.Count == 0)
            {
                return;
            }
            var deviceEvents = new Dictionary<int, DeviceEvents>();
            foreach (var deviceEvent in events)
            {
                try
                {
                    if (deviceEvent != null)
                    {
                        Logger.Default.LogInformation("Process event {0}", deviceEvent.GetText());
                        if (deviceEvent.Processed)
                        {
                            continue;
                        }
                        ProcessDeviceEvent(deviceEvent, deviceEvents, channels);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.LogWarning(ex);
                }
            }
            if (deviceEvents.Any())
            {
                OnDeviceEventProcessed(new DeviceEventsArgs(deviceEvents));
                Logger.Default.LogDebug(() => "OnDeviceEventProcessed " + Serializer.Default.Serialize(deviceEvents));
            }
        }
    }
}
