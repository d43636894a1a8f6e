/*
 * Carries one intrusion alert as a data contract whose members come from the JSON keys named in
 * their attributes.
 */
using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    [DataContract]
    public struct IdsAlert
    {
        [DataMember(Name = "time")]
        public string Time { get; set; }

        [DataMember(Name = "type")]
        public IdsIncidentType Type { get; set; }

        /// <summary>
        /// The C# name is LocalAddress but the JSON key is localAddr, so renaming must keep the
        /// attribute.
        /// </summary>
        [DataMember(Name = "localAddr")]
        public string LocalAddress { get; set; }

        [DataMember(Name = "localMac")]
        public string LocalMac { get; set; }

        /// <summary>
        /// Uses the key remoteAddr, matching IdsRule.
        /// </summary>
        [DataMember(Name = "remoteAddr")]
        public string RemoteAddr { get; set; }

        [DataMember(Name = "remoteDomain")]
        public string RemoteDomain { get; set; }

        [DataMember(Name = "ruleId")]
        public string RuleId { get; set; }

        [DataMember(Name = "details")]
        public string Details { get; set; }
    }
}
