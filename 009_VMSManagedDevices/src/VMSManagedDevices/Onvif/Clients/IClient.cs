/*
 * Client setup contract: initialize against a service path with network and client settings, then
 * set address headers.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace VMSManagedDevices.Onvif.Clients
{
  internal interface IClient
  {
    void Initialize(string servicePath, NetworkConfig networkConfig, ClientConfig clientConfig);

    void SetHeaders(IList<AddressHeader> addressHeaders);
  }
}
