/*
 * Exposes the same analytics engine operations as AnalyticsEngineServiceClient10: each method
 * forwards its request and cancellation token to the inherited Execute together with a fixed ver20
 * analytics action URI and returns the typed response. The constructor selects SOAP 1.2 without
 * WS-Addressing, and the class holds no state, so instances differ only in what the ServiceClient
 * base carries.
 */
using System.ServiceModel.Channels;
using System.Threading;
using VMSManagedDevices.Wcf.MessageContracts.Onvif.Ver20.Analytics;

namespace VMSManagedDevices.Onvif.Clients
{
    internal class AnalyticsEngineServiceClient20 : ServiceClient
    {
        /// <summary>
        /// SOAP 1.2 without WS-Addressing, the same as the version 1.0 analytics client; every call
        /// made through this instance uses this envelope.
        /// </summary>
        public AnalyticsEngineServiceClient20() : base(MessageVersion.Soap12) { }


        public GetServiceCapabilitiesResponse GetServiceCapabilities(GetServiceCapabilitiesRequest request, CancellationToken cancellationToken)
        {
            // The action string and the generic type arguments must name the same operation;
            // Execute receives both and the URI is what the device dispatches on.
            return Execute<GetServiceCapabilitiesRequest, GetServiceCapabilitiesResponse>("http://www.onvif.org/ver20/analytics/wsdl/GetServiceCapabilities", request, cancellationToken);
        }


        public GetSupportedAnalyticsModulesResponse GetSupportedAnalyticsModules(GetSupportedAnalyticsModulesRequest request, CancellationToken cancellationToken)
        {
            return Execute<GetSupportedAnalyticsModulesRequest, GetSupportedAnalyticsModulesResponse>("http://www.onvif.org/ver20/analytics/wsdl/GetSupportedAnalyticsModules", request, cancellationToken);
        }


        public GetAnalyticsModuleOptionsResponse GetAnalyticsModuleOptions(GetAnalyticsModuleOptionsRequest request, CancellationToken cancellationToken)
        {
            return Execute<GetAnalyticsModuleOptionsRequest, GetAnalyticsModuleOptionsResponse>("http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModuleOptions", request, cancellationToken);
        }


        /// <summary>
        /// Module-changing operations are sent the same way as queries, with no checking of the
        /// request before it goes out.
        /// </summary>
        public CreateAnalyticsModulesResponse CreateAnalyticsModules(CreateAnalyticsModulesRequest request, CancellationToken cancellationToken)
        {
            return Execute<CreateAnalyticsModulesRequest, CreateAnalyticsModulesResponse>("http://www.onvif.org/ver20/analytics/wsdl/CreateAnalyticsModules", request, cancellationToken);
        }


        public DeleteAnalyticsModulesResponse DeleteAnalyticsModules(DeleteAnalyticsModulesRequest request, CancellationToken cancellationToken)
        {
            return Execute<DeleteAnalyticsModulesRequest, DeleteAnalyticsModulesResponse>("http://www.onvif.org/ver20/analytics/wsdl/DeleteAnalyticsModules", request, cancellationToken);
        }


        public GetAnalyticsModulesResponse GetAnalyticsModules(GetAnalyticsModulesRequest request, CancellationToken cancellationToken)
        {
            return Execute<GetAnalyticsModulesRequest, GetAnalyticsModulesResponse>("http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModules", request, cancellationToken);
        }


        public ModifyAnalyticsModulesResponse ModifyAnalyticsModules(ModifyAnalyticsModulesRequest request, CancellationToken cancellationToken)
        {
            return Execute<ModifyAnalyticsModulesRequest, ModifyAnalyticsModulesResponse>("http://www.onvif.org/ver20/analytics/wsdl/ModifyAnalyticsModules", request, cancellationToken);
        }


        public GetSupportedMetadataResponse GetSupportedMetadata(GetSupportedMetadataRequest request, CancellationToken cancellationToken)
        {
            // Both analytics clients use the same message contract namespace, so their response
            // types are interchangeable.
            return Execute<GetSupportedMetadataRequest, GetSupportedMetadataResponse>("http://www.onvif.org/ver20/analytics/wsdl/GetSupportedMetadata", request, cancellationToken);
        }
    }
}
