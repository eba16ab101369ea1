/*
 * Holds the authentication options and the device clock offset behind a single lock, so that
 * several service clients can read and update them concurrently. The offset converts times in both
 * directions: ToDeviceTime adds it and ToServerTime subtracts it. Clone snapshots both values into
 * an independent instance, and UpdateAuthentificationOptionsFlags sets or clears individual option
 * bits under the lock.
 */
using System;
using System.Diagnostics;

namespace VMSManagedDevices.Onvif.Clients
{
    /// <summary>
    ///     Represents client configuration, where service independent data is stored and shared
    ///     between all services created for one device client
    /// </summary>
    [DebuggerDisplay("TimeDifference = {TimeOffset}, AuthentificationType = {AuthentificationOptions}")]
    internal class ClientConfig
    {
        /// <summary>
        /// One lock guards both fields, so a clone or a flag update never sees one field changed
        /// without the other.
        /// </summary>
        private readonly object _lock = new object();
        private AuthentificationOptions _authentificationOptions;
        private TimeSpan _timeOffset;


        public ClientConfig(AuthentificationOptions authentificationOptions, TimeSpan timeOffset)
        {
            _authentificationOptions = authentificationOptions;
            _timeOffset = timeOffset;
        }


        public AuthentificationOptions AuthentificationOptions
        {
            get
            {
                lock (_lock)
                {
                    return _authentificationOptions;
                }
            }
            set
            {
                lock (_lock)
                {
                    _authentificationOptions = value;
                }
            }
        }


        public TimeSpan TimeOffset
        {
            get
            {
                lock (_lock)
                {
                    return _timeOffset;
                }
            }
            set
            {
                lock (_lock)
                {
                    _timeOffset = value;
                }
            }
        }


        public ClientConfig Clone()
        {
            lock (_lock)
            {
                // The getters lock again while the lock is already held; C# locks are reentrant
                // for the same thread, so this does not deadlock and the copy holds a consistent
                // pair of values.
                return new ClientConfig(AuthentificationOptions, TimeOffset);
            }
        }


        public DateTime ToDeviceTime(DateTime serverTime)
        {
            // For example, an offset of +5 s turns a server time of 12:00:00 into a device time of
            // 12:00:05, and ToServerTime turns it back; a negative offset works the same way in
            // reverse.
            return serverTime.Add(TimeOffset);
        }


        public DateTime ToServerTime(DateTime deviceTime)
        {
            return deviceTime.Subtract(TimeOffset);
        }


        public void UpdateAuthentificationOptionsFlags(AuthentificationOptions authentification, bool value)
        {
            lock (_lock)
            {
                if (value)
                {
                    _authentificationOptions |= authentification;
                }
                else
                {
                    // The cast through int allows a bitwise complement; for example, options 0b11
                    // with flag 0b10 cleared give 0b01, and clearing a bit that is already absent
                    // leaves the value unchanged.
                    _authentificationOptions = (AuthentificationOptions)((int)_authentificationOptions & ~(int)authentification);
                }
            }
        }
    }
}
