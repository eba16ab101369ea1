/*
 * Stream choices plus combinable configuration flags, e.g. VideoEncoder | AudioOutput equals 5.
 */
using System;
using VMSManagedDevices.Onvif.Clients;

namespace VMSManagedDevices.Onvif
{
  internal enum StreamKind
  {
    MainStream,
    SubStream
  }

  [Flags]
  internal enum ConfigurationFlags
  {
    None = 0,

    VideoEncoder = 1,

    AudioEncoder = 2,

    AudioOutput = 4,
  };  
}
