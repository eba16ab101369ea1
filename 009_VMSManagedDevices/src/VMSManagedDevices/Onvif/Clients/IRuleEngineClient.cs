/*
 * Rule engine queries by configuration token: current rules and supported rule types.
 */
using Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif.Clients
{
  internal interface IRuleEngineClient
  {
    Config[] GetRules(string configurationToken, Context context);

    SupportedRules GetSupportedRules(string configurationToken, Context context);
  }
}
