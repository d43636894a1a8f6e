/*
 * Holds the network anomaly detection options as a data contract, with each bool or int read from
 * the JSON key named in its DataMember attribute.
 */
using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct representing network anomaly options.
    /// </summary>
    [DataContract]
    public struct FirewallIdsOptions
    {
        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        [DataMember(Name = "autoBlockIntruders")]
        public bool AutoBlockIntruders { get; set; }

        /// <summary>
        /// An int with no unit given by this struct; missing input leaves it at 0.
        /// </summary>
        [DataMember(Name = "autoBlockPeriod")]
        public int AutoBlockPeriod { get; set; }

        [DataMember(Name = "autoBlockPrivateIntruders")]
        public bool AutoBlockPrivateIntruders { get; set; }

        [DataMember(Name = "enableEchoReplies")]
        public bool EnableEchoReplies { get; set; }

        /// <summary>
        /// Each auto-block flag is a separate bool, so none of them is derived from another.
        /// </summary>
        [DataMember(Name = "autoBlockLocalIntruders")]
        public bool AutoBlockLocalIntruders { get; set; }
    }
}
