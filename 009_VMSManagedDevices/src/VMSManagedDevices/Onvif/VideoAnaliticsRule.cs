/*
 * Builds rule definitions from a rule config and its description. Each message whose first simple
 * item has a name and a type yields one definition with an id, a title and a flag.
 */
using System.Collections.Generic;
using System.Linq;
using VMSManagedDevices.Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif
{
    internal class VideoAnaliticsRule
    {
        public VideoAnaliticsRule(Config config, ConfigDescription configDescription)
        {
            VcaRuleDefs = new List<VcaRuleDef>();

            Config = config;
            ConfigDescription = configDescription;

            // With no description or no messages, the rule keeps an empty definition list.
            if (configDescription?.Messages == null) return;

            foreach (var configDescriptionMessagese in configDescription.Messages)
            {
                // Only the first simple item of each message is used, and messages without one are
                // skipped.
                var messageDescription = configDescriptionMessagese?.Data?.SimpleItemDescription?.FirstOrDefault();
                if (messageDescription == null) continue;

                var eventId = GetRuleId(config.Name, messageDescription.Name);
                var title = GetRuleTitle(config.Name, messageDescription.Name);

                var xmlDataTypeName = messageDescription.Type?.Name;
                if (xmlDataTypeName == null) continue;

                // Items of Boolean type are marked BoolState, and every other type gets no flags.
                var eventFlag = XmlDataTypeConverter.Default.GetXmlDataType(xmlDataTypeName) == XmlDataTypeConverter.XmlDataType.Boolean
                    ? VcaRuleDef.RuleFlags.BoolState
                    : VcaRuleDef.RuleFlags.None;

                var rule = new VcaRuleDef
                {
                    Id = eventId,
                    Title = title,
                    Flags = eventFlag
                };

                VcaRuleDefs.Add(rule);
            }
        }

        public Config Config { get; }

        public ConfigDescription ConfigDescription { get; }

        public IList<VcaRuleDef> VcaRuleDefs { get; }

        /// <summary>
        /// For rule "Motion" and item "State" this gives "R:Motion\nD:State", with a newline
        /// between the two parts, while GetRuleTitle gives "Motion: State".
        /// </summary>
        public static string GetRuleId(string ruleName, string messageDataName)
        {
            return string.Format("R:{0}\nD:{1}", ruleName, messageDataName);
        }

        public static string GetRuleTitle(string ruleName, string messageDataName)
        {
            return string.Format("{0}: {1}", ruleName, messageDataName);
        }
    }
}
