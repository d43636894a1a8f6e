using System;
using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct representing a firewall rule.
    /// </summary>
    [DataContract]
    public struct FirewallRule
    {
        /// <summary>
        ///     Rule paragraph id
        /// </summary>
        [DataMember(Name = "ruleId")]
        public string RuleId { get; set; }

        /// <summary>
        ///     Version of rule
        /// </summary>
        [DataMember(Name = "version")]
        public int Version { get; set; }

        /// <summary>
        ///     Rule action; e.g. allow or block.
        /// </summary>
        [DataMember(Name = "action")]
        public RuleAction Action { get; set; }

        /// <summary>
        ///     Rule type; e.g. read/write or execute program.
        /// </summary>
        [DataMember(Name = "type")]
        public RuleType Type { get; set; }

        /// <summary>
        ///     User friendly description of rule
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        ///     Full path to executable
        /// </summary>
        [DataMember(Name = "path")]
        public string Path { get; set; }

        /// <summary>
        ///     Sha256 Hash of application.
        /// </summary>
        [DataMember(Name = "hash")]
        public string Hash { get; set; }

        /// <summary>
        ///     Size of executable
        /// </summary>
        [DataMember(Name = "fileSize")]
        public int Size { get; set; }

        /// <summary>
        ///     Write time of executable
        /// </summary>
        [DataMember(Name = "lastWriteTime")]
        public string LastWriteTime { get; set; }

        /// <summary>
        ///     Indicator if executable should be re-inspected
        /// </summary>
        [DataMember(Name = "reinspect")]
        public bool Reinspect { get; set; }

        /// <summary>
        ///     Application category
        /// </summary>
        [DataMember(Name = "applicationCategory")]
        public RuleApplicationCategory ApplicationCategory { get; set; }

        /// <summary>
        ///     Source of the rule
        /// </summary>
        [DataMember(Name = "source")]
        public RuleSource Source { get; set; }

        /// <summary>
        ///     User account SID
        /// </summary>
        [DataMember(Name = "accountSid")]
        public string AccountSid { get; set; }

        /// <summary>
        ///     Trust level of rule process
        /// </summary>
        [DataMember(Name = "trustLevel")]
        public FirewallTrustLevel TrustLevel { get; set; }
    }
}
