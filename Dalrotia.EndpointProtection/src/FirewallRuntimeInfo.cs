using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct representing runtime information of the firewall.
    /// </summary>
    [DataContract]
    public struct FirewallRuntimeInfo
    {
        /// <summary>
        ///     Flag indicating if the firewall is currently running
        /// </summary>
        [DataMember(Name = "isRunning")]
        public bool IsRunning { get; set; }

        /// <summary>
        ///     Flag indicating if sensor component is enabled
        /// </summary>
        [DataMember(Name = "sensorEnabled")]
        public bool SensorEnabled { get; set; }

        /// <summary>
        ///     Flag indicating if inspector component is enabled
        /// </summary>
        [DataMember(Name = "inspectorEnabled")]
        public bool InspectorEnabled { get; set; }

        /// <summary>
        ///     Flag indicating if intrusion detection component is enabled
        /// </summary>
        [DataMember(Name = "intrusionEnabled")]
        public bool IntrusionEnabled { get; set; }

        /// <summary>
        ///     Counter of current count of sensor events of process IDs
        /// </summary>
        [DataMember(Name = "sensorEvents")]
        public ulong SensorEvents { get; set; }

        /// <summary>
        ///     Counter of current count of inspect events of process IDs
        /// </summary>
        [DataMember(Name = "inspectorEvents")]
        public ulong InspectorEvents { get; set; }

        /// <summary>
        ///     Counter of current count of intrusion/network anomaly events of process IDs
        /// </summary>
        [DataMember(Name = "intrusionEvents")]
        public ulong IntrusionEvents { get; set; }
    }
}
