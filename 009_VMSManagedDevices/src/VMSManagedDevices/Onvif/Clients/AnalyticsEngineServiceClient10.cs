/*
 * Exposes the analytics engine SOAP operations as blocking calls. Each public method hands its
 * request and cancellation token to the inherited generic Execute, along with a fixed action URI
 * under the ver20 analytics namespace, and returns the typed response. The class keeps no state of
 * its own, so anything beyond the action string and the request/response types is left to the
 * ServiceClient base. The constructor fixes SOAP 1.2 without WS-Addressing for every call made
 * through an instance.
 */
using System.ServiceModel.Channels;
using System.Threading;
using VMSManagedDevices.Wcf.MessageContracts.Onvif.Ver20.Analytics;

namespace VMSManagedDevices.Onvif.Clients
{
    /// <summary>
    /// The operation set and action URIs are identical to AnalyticsEngineServiceClient20, so a
    /// change to one operation usually has to be made in both classes.
    /// </summary>
    internal class AnalyticsEngineServiceClient10 : ServiceClient
    {

        #region Constructors

        /// <summary>
        /// Plain SOAP 1.2 is used here, unlike EventPortServiceClient, which uses SOAP 1.2 with
        /// WS-Addressing 1.0; changing this alters the envelope every operation below sends.
        /// </summary>
        public AnalyticsEngineServiceClient10()
            : base(MessageVersion.Soap12)
        {
        }

        #endregion Constructors


        #region Public methods

        public GetServiceCapabilitiesResponse GetServiceCapabilities(GetServiceCapabilitiesRequest request, CancellationToken cancellationToken)
        {
            // The action URI is what selects the operation on the device, so it must name the same
            // operation as the request and response contracts passed as type arguments.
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
        /// Create, Delete and Modify follow the same pattern as the queries; the method only
        /// forwards the request and adds no validation or retry.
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


        /// <summary>
        /// The action URIs have no port-type segment, unlike the event service's URIs, which end
        /// with the port type and a "Request" suffix.
        /// </summary>
        public GetSupportedMetadataResponse GetSupportedMetadata(GetSupportedMetadataRequest request, CancellationToken cancellationToken)
        {
            return Execute<GetSupportedMetadataRequest, GetSupportedMetadataResponse>("http://www.onvif.org/ver20/analytics/wsdl/GetSupportedMetadata", request, cancellationToken);
        }

        #endregion Public methods
    }
}
