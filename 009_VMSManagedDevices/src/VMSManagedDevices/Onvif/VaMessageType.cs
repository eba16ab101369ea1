/*
 * Values start at 1, so default(VaMessageType), 0, matches no member.
 */
namespace VMSManagedDevices.Onvif
{
  public enum VaMessageType
  {
    VcaRule = 1,
    EventProperties = 2
  }
}
