/*
 * Relay output operations: list relays, change a relay's settings, or set one relay's logical
 * state by token, each with a Context.
 */
using Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif.Clients
{
  internal interface IDeviceIOClientPart
  {
    RelayOutput[] GetRelayOutputs(Context context);

    void SetRelayOutputSettings(RelayOutput relayOutput, Context context);

    void SetRelayOutputState(string relayOutputToken, RelayLogicalState relayLogicalState, Context context);
  }
}
