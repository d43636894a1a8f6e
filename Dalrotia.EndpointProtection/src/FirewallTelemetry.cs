using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct representing the firewall telemetry settings.
    /// </summary>
    [DataContract]
    public struct FirewallTelemetry
    {
        /// <summary>
        ///     Flag indicating if statistics should be reported
        /// </summary>
        [DataMember(Name = "reportStats")]
        public bool ReportStats { get; set; }

        /// <summary>
        ///     Flag indicating if intrusions should be reported.
        /// </summary>
        [DataMember(Name = "reportIds")]
        public bool ReportIds { get; set; }

        /// <summary>
        ///     Flag indicating if incident processes should be reported.
        /// </summary>
        [DataMember(Name = "reportInspects")]
        public bool ReportInspects { get; set; }
    }
}
