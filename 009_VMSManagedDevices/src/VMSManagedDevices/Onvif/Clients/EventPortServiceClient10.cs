/*
 * Adds result caching and raw-XML parsing on top of EventPortServiceClient, which it reaches
 * through the inherited Execute. Service capabilities are fetched once per Context and stored
 * under a fixed key, which is registered together with the device cache id. Event properties are
 * requested with an OperationContext so that the raw response XML is available afterward. Every
 * MessageDescription element in that XML is re-namespaced, deserialized and copied into a
 * ConfigDescriptionMessages, whose ParentTopic is built by walking the element's ancestors up to
 * the TopicSet. A failed request yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using VMSManagedDevices.Wcf.MessageContracts.Onvif;
using VMSManagedDevices.Wcf.MessageContracts.Onvif.Ver10.Events;

namespace VMSManagedDevices.Onvif.Clients
{

    internal class EventPortServiceClient10 : Client<EventPortServiceClient>
    {
        public static class CacheId
        {
            /// <summary>
            /// The delegate always returns the same string, so every call sharing a Context hits
            /// the same cache entry.
            /// </summary>
            public static readonly Func<string> GetServiceCapabilities = () => "EventPortServiceClient10.GetServiceCapabilities()";
        }



        private static readonly Version Version10 = new Version(1, 0);



        public Version Version
        {
            get { return Version10; }
        }


        public Capabilities1 GetServiceCapabilities(Context context)
        {
            if (context == null) throw new ArgumentNullException("context");

            // The first call on a Context runs the request and stores the capabilities; later
            // calls on that Context return the stored value without contacting the device.
            return context.GetOrCreate(CacheId.GetServiceCapabilities(), () => Execute(channel => channel.GetServiceCapabilities(new GetServiceCapabilitiesRequest(), context.CancellationToken).Capabilities, withSingleChannel: false), DeviceOnvif.CacheId.Device());
        }


        public ConfigDescriptionMessages[] GetConfigDescriptionMessages(Context context)
        {
            if (context == null) throw new ArgumentNullException("context");

            // A new context on each call ensures that the Response read below belongs to this
            // request only.
            OperationContext operationContext = new OperationContext();

            var response = Execute(x => x.GetEventProperties(new GetEventPropertiesRequest(), operationContext, context.CancellationToken), withSingleChannel: false);

            if (response.IsSuccess)
            {
                return GetConfigDescriptionMessages(operationContext.Response);
            }

            // Null, not an empty array, signals a failed call; an empty array means the device
            // answered but described no messages.
            return null;
        }


        private static ConfigDescriptionMessages[] GetConfigDescriptionMessages(string xml)
        {
            // Matching on local-name() finds MessageDescription elements at any depth, whatever
            // namespace prefix the device uses.
            IEnumerable<XElement> xElements = XDocument.Parse(xml).XPathSelectElements("//*[local-name()='MessageDescription']");

            List<ConfigDescriptionMessages> res = new List<ConfigDescriptionMessages>();

            foreach (XElement xElement in xElements)
            {
                // The reparsed copy has no ancestors, so prefixes declared higher up are not in
                // scope for it; FixNamespaces is given the original element, which still sits in
                // the document.
                XElement elem = XElement.Parse(xElement.ToString());

                SoapHelper.FixNamespaces(elem, xElement);
                SoapHelper.RemoveUnknownNamespaces(elem);

                MessageDescription messageDescription = XmlUtils.Deserialize<MessageDescription>(elem.ToString());

                // The topic is taken from the original element, because the detached copy has no
                // parents to walk.
                string topic = GetMessageTopic(xElement);

                ConfigDescriptionMessages messageDesc = new ConfigDescriptionMessages
                {
                    AnyAttr = messageDescription.AnyAttr,
                    Data = messageDescription.Data,
                    Extension = messageDescription.Extension,
                    IsProperty = messageDescription.IsProperty,
                    IsPropertySpecified = messageDescription.IsPropertySpecified,
                    Key = messageDescription.Key,
                    Source = messageDescription.Source,
                    ParentTopic = topic
                };

                res.Add(messageDesc);
            }

            return res.ToArray();
        }


        private static string GetMessageTopic(XElement xElement)
        {
            // This climbs to the nearest ancestor-or-self that carries an attribute with the local
            // name "topic"; if there is none, the result is null.
            while (xElement != null && xElement.Attributes().All(x => x.Name.LocalName != "topic"))
            {
                xElement = xElement.Parent;
            }

            if (xElement == null)
            {
                return null;
            }

            // Names are pushed from the innermost element outward, and a Stack enumerates in LIFO
            // order, so the join lists the outermost name first.
            Stack<string> topics = new Stack<string>();

            while (true)
            {
                // Reaching the root without passing a TopicSet parent means the element is not
                // inside a topic tree, and null is returned.
                if (xElement.Parent == null)
                {
                    return null;
                }

                topics.Push(xElement.Name.LocalName);

                // For example, TopicSet > tns1:VideoSource > MotionAlarm(topic) pushes
                // MotionAlarm, then VideoSource, and stops; the result is
                // "tns1:VideoSource/MotionAlarm".
                if (string.Equals(xElement.Parent.Name.LocalName, "TopicSet", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                xElement = xElement.Parent;
            }

            // The prefix comes from the outermost topic element, the direct child of TopicSet, and
            // is looked up among the namespace declarations in scope.
            string prefix = xElement.GetPrefixOfNamespace(xElement.Name.NamespaceName);

            if (prefix == null)
            {
                return string.Join("/", topics);
            }
            return prefix + ":" + string.Join("/", topics);
        }
    }
}
