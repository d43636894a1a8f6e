using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Struct to set AMSI Remediation settings.
    /// </summary>
    [DataContract]
    public struct AmsiRemediation
    {
        /// <summary>
        /// Whether or not malware remediation is enabled or not.
        /// </summary>
        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Tries to empty the buffer completely instead of replacing the malicious parts only (risky).
        /// </summary>
        [DataMember(Name = "extensive")]
        public bool Extensive { get; set; }
    }
}
