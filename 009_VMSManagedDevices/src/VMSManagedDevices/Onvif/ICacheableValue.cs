/*
 * A value paired with its expiry instant; out T makes the interface covariant.
 */
using System;

namespace VMSManagedDevices.Onvif
{
  public interface ICacheableValue<out T>
  {
    DateTimeOffset AbsoluteExpiration { get; }

    T Value { get; }
  }
}
