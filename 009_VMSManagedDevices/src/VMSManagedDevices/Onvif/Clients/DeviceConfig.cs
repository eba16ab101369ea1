/*
 * Holds a device's clock offset from the server and whether WS digest is used, and converts times
 * in both directions. Default has zero offset and no digest, while Create always turns digest on.
 */
using System;
using System.Diagnostics;

namespace VMSManagedDevices.Onvif.Clients
{
    [DebuggerDisplay("TimeDifference = {TimeOffset}")]
    internal class DeviceConfig
    {
        public static readonly DeviceConfig Default = new DeviceConfig(TimeSpan.Zero, false);

        private DeviceConfig(TimeSpan timeOffset, bool useWsDigest)
        {
            this.TimeOffset = timeOffset;
            this.UseWsDigest = useWsDigest;
        }

        public TimeSpan TimeOffset { get; }

        public bool UseWsDigest { get; }

        public static DeviceConfig Create(TimeSpan timeDifference)
        {
            return new DeviceConfig(timeDifference, true);
        }

        /// <summary>
        /// With an offset of +5 minutes, server time 12:00 becomes device time 12:05, and
        /// ToServerTime maps 12:05 back to 12:00.
        /// </summary>
        public DateTime ToDeviceTime(DateTime serverTime)
        {
            return serverTime.Add(this.TimeOffset);
        }

        public DateTime ToServerTime(DateTime deviceTime)
        {
            return deviceTime.Subtract(this.TimeOffset);
        }
    }
}
