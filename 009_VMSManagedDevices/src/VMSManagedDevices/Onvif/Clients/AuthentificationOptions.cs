/*
 * A flag set of authentication schemes; Digest and Wss combine to 3.
 */
using System;

namespace VMSManagedDevices.Onvif.Clients
{
  [Flags]
  public enum AuthentificationOptions
  {
    None = 0,

    Digest = 1,

    Wss = 2
  }
}
