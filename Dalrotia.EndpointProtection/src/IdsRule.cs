/*
 * Holds one network anomaly rule as a data contract keyed by its attribute names.
 */
using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Info for adding Network Anomaly rules.
    /// </summary>
    [DataContract]
    public struct IdsRule
    {

        [DataMember(Name = "ruleId")]
        public string RuleId { get; set; }
        [DataMember(Name = "ruleAction")]
        public IdsRuleAction RuleAction { get; set; }
        [DataMember(Name = "remoteAddr")]
        public string RemoteAddr { get; set; }
        /// <summary>
        /// Both times stay strings; nothing here parses them, so their format is whatever the
        /// sender uses.
        /// </summary>
        [DataMember(Name = "expirationTime")]
        public string ExpirationTime { get; set; }
        [DataMember(Name = "lastChangeTime")]
        public string LastChangeTime { get; set; }
    }
}
