/*
 * Sends ONVIF event service operations as blocking SOAP calls, using SOAP 1.2 with WS-Addressing
 * 1.0. Each method passes a fixed event port-type action URI, the request and the cancellation
 * token to the inherited Execute. GetEventProperties has two overloads that send the same action;
 * the one taking an OperationContext is used by EventPortServiceClient10, which reads the raw
 * response text from that context after a successful call.
 */
using System.ServiceModel.Channels;
using System.Threading;
using VMSManagedDevices.Wcf.MessageContracts.Onvif.Ver10.Events;

namespace VMSManagedDevices.Onvif.Clients
{
    internal class EventPortServiceClient : ServiceClient
    {

        #region Constructor

        /// <summary>
        /// WS-Addressing is enabled here, unlike the analytics clients, so messages from this
        /// client carry addressing headers.
        /// </summary>
        public EventPortServiceClient()
            : base(MessageVersion.Soap12WSAddressing10)
        {
        }


        #endregion Constructor


        #region Public methods

        /// <summary>
        /// The caller supplies the context and reads its Response after the call; a context that is
        /// reused across calls would mix up responses.
        /// </summary>
        public GetEventPropertiesResponse GetEventProperties(GetEventPropertiesRequest request, OperationContext operationContext, CancellationToken cancellationToken)
        {
            return Execute<GetEventPropertiesRequest, GetEventPropertiesResponse>("http://www.onvif.org/ver10/events/wsdl/EventPortType/GetEventPropertiesRequest", request, operationContext, cancellationToken);
        }


        public GetServiceCapabilitiesResponse GetServiceCapabilities(GetServiceCapabilitiesRequest request, CancellationToken cancellationToken)
        {
            return Execute<GetServiceCapabilitiesRequest, GetServiceCapabilitiesResponse>("http://www.onvif.org/ver10/events/wsdl/EventPortType/GetServiceCapabilitiesRequest", request, cancellationToken);
        }

        public CreatePullPointSubscriptionResponse CreatePullPointSubscription(CreatePullPointSubscriptionRequest request, CancellationToken cancellationToken)
        {
            // Only the subscription is created here; this class has no operation for pulling
            // messages from it.
            return Execute<CreatePullPointSubscriptionRequest, CreatePullPointSubscriptionResponse>("http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionRequest", request, cancellationToken);
        }

        public GetEventPropertiesResponse GetEventProperties(GetEventPropertiesRequest request, CancellationToken cancellationToken)
        {
            return Execute<GetEventPropertiesRequest, GetEventPropertiesResponse>("http://www.onvif.org/ver10/events/wsdl/EventPortType/GetEventPropertiesRequest", request, cancellationToken);
        }

        #endregion Public methods
    }
}
